/*
 * Reads a SQL dump, optionally GZip-compressed, and turns the bracketed tuples on matching lines
 * into ParseRecord objects added to a ParseResultList. Parse loads all lines and hands each one
 * starting with a fixed prefix to ParseLine, which finds every opening bracket and calls
 * ReadRecord. ReadRecord walks the SqlTableBuilder's columns in order, reading each value with
 * ReadString or ReadNumber. These readers share currentLine and position as a cursor that each
 * read leaves just past the value's separator. Any exception ends parsing, stores its message in
 * Error and makes Parse return false.
 */
namespace SqlDumpParsing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.IO.Compression;

    using SqlTableModel;
    using SqlColumns;
    using ParseResults;
    using ParseRecords;

    class SqlDumpReader
    {
        string filePath;
        string GetFilePath()
        {
            return this.filePath;
        }

        void SetFilePath(string value)
        {
            this.filePath = value;
        }

        SqlTableBuilder table;
        SqlTableBuilder GetTable()
        {
            return this.table;
        }

        void SetTable(SqlTableBuilder value)
        {
            this.table = value;
        }

        /// <summary>
        /// Message of the exception that stopped the last failed Parse; a successful Parse does not
        /// clear it.
        /// </summary>
        internal string Error { get; set; }

        internal SqlDumpReader(string path, SqlTableBuilder tableBuilder)
        {
            this.SetFilePath(path);
            this.SetTable(tableBuilder);
        }

        ParseResultList results;
        string currentLine;
        int position;
        /// <summary>
        /// Records added before a failure stay in target, so a false return can leave a partly
        /// filled list.
        /// </summary>
        internal bool Parse(ParseResultList target)
        {
            results = target;
            try
            {
                IEnumerable<string> lines = null;
                // A path ending in this suffix, compared case-insensitively, is decompressed with
                // GZip; every other path is read as plain text.
                if (GetFilePath().EndsWith(Resources.StringResolver.Get(1348379555 ^ 1348385207),
                    StringComparison.OrdinalIgnoreCase))
                {
                    // All lines are buffered inside the using block, so the stream is closed
                    // before any parsing starts.
                    using (var reader = new StreamReader(
                        new GZipStream(File.OpenRead(GetFilePath()), CompressionMode.Decompress)
                    ))
                    {
                        var buffer = new List<string>(300);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            buffer.Add(line);
                        }
                        lines = buffer;
                    }
                }
                else
                {
                    lines = File.ReadAllLines(GetFilePath());
                }
                foreach (string line in lines)
                {
                    if (line.StartsWith(Resources.StringResolver.Get(-339412935 ^ -339418585)))
                    {
                        this.currentLine = line;
                        // ParseLine searches for '(' only from this index onward, so anything
                        // before it on the line is ignored.
                        this.position =
                            12
                            ;
                        ParseLine();
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
            return true;
        }

        void ParseLine()
        {
            while (true)
            {
                // Searching from position after each record means a '(' inside an already-read
                // quoted value is never taken for a new record.
                var start = this.currentLine.IndexOf('(', this.position);
                if (start < 0)
                {
                    break;
                }

                {
                    this.position = start + 1;
                    var ret = ReadRecord();
                    this.results.Add(ret);
                }
            }
        }

        /// <summary>
        /// Values are read strictly in the order of the table's columns, so that order must match
        /// the field order in the dump.
        /// </summary>
        ParseRecord ReadRecord()
        {
            ParseRecord record = new ParseRecord(this.results,
                GetTable().Items.Count)

            {
            };
            foreach (ColumnSpec column in GetTable().Items)
            {
                {
                    string value = null;
                    if (column.GetIsAscending())
                    {
                        {
                            value = this.ReadString(column.GetPosition(), column.GetIsNullable());
                        }
                    }
                    else if (column.IsDescending())
                    {
                        value = this.ReadNumber(column.GetPosition(), column.GetIsNullable());
                    }

                    // Every column adds one entry, even when its text is not kept, so the record's
                    // values stay aligned with the columns.
                    record.AddLine(value);
                }
            }

            return record;
        }

        /// <summary>
        /// On entry position is at the number's first character. The loop consumes digits, '.', '-'
        /// and '+' plus one more character, normally the following ',' or ')'. For 42 followed by a
        /// comma at index p, position ends at p + 3 and the substring of length 3 - 1 = 2 is 42.
        /// Reading past the line end throws, which Parse catches.
        /// </summary>
        string ReadNumber(int columnIndex, bool keepValue)
        {
            var start = this.position;
            var ch = '\0';
            do
            {
                ch = this.currentLine[this.position++];
            } while (Char.IsDigit(ch) || ch == '.' || ch == '-' ||
                     ch == '+');
            var result = "";
            if (keepValue)
            {
                result = currentLine.Substring(start, this.position - start - 1);
            }

            return result;
        }

        /// <summary>
        /// On entry position is at the opening quote, and start becomes the first character inside
        /// it.
        /// </summary>
        string ReadString(int columnIndex, bool keepValue)
        {
            var start = ++this.position;
            var escaped = false;
            var escapeCount = 0;
            var hasLineSeparator = false;

            // A value starting with N instead of a quote is treated as NULL: skip past the next
            // comma, or the record's closing bracket when it is the last column, and return an
            // empty string.
            if (this.currentLine[this.position - 1] == 'N')
            {
                var separator = currentLine.IndexOfAny(new[] { ',', ')' }, position);
                // The separator is searched from position, so it is always at least position and
                // never zero here.
                if (separator > 0)
                {
                    this.position = separator + 1;
                }
                else
                {
                    // When neither ',' nor ')' follows, IndexOfAny returns -1 and this exception
                    // ends parsing through Parse's catch.
                    throw new Exception(Resources.StringResolver.Get(-1030440893 ^ -1216218651 ^
                                                                             1964333974));
                }

                return "";
            }

            while (true)
            {
                var ch = this.currentLine[this.position++];
                // A backslash escapes the next character; an escaped backslash clears the flag, so
                // two backslashes followed by a quote still close the value.
                if (ch == '\\' && !escaped)
                {
                    escaped = true;
                    escapeCount++;
                }
                else
                {
                    if (ch == '\'' && !escaped)
                    {
                        break;
                    }

                    escaped = false;
                    // Remembers a U+2028 line separator so the replacement below runs only when
                    // needed.
                    if (ch == '\u2028')
                    {
                        hasLineSeparator = true;
                    }
                }
            }

            var output = "";
            if (keepValue)
            {
                // For ab in quotes with the opening quote at p, start is p + 1, the loop leaves
                // position at p + 4, and the length p + 4 - (p + 1) - 1 = 2 yields ab.
                output = currentLine.Substring(start, position - start - 1);
                if (escapeCount > 0)
                {
                    // The four replacements run only when a backslash was seen and apply in
                    // sequence, each on the previous result, so their order matters.
                    output = output.Replace(
                            Resources.StringResolver.Get(-125079035 ^ -125081533),
                            Resources.StringResolver.Get(-328789945 ^ -328791543))
                        .Replace(Resources.StringResolver.Get(-1976469310 << 4 ^ -1558735244),
                            Resources.StringResolver.Get(-1976469310 << 4 ^ -1558735236))
                        .Replace(Resources.StringResolver.Get(524461250 ^ 524467872), "")
                        .Replace(Resources.StringResolver.Get(-906278421 ^ -906275967),
                            Resources.StringResolver.Get(unchecked(410326167 + -292147502) ^
                                                                118178415));
                }

                if (hasLineSeparator)
                {
                    output = output.Replace('\u2028', ' ');
                }
            }

            // Skips the character after the closing quote, normally the ',' or ')' separator,
            // leaving position at the next value as ReadNumber does.
            this.position++;
            return output;
        }
    }
}
