/*
 * Describes one column of a dumped table for SqlDumpReader. The ascending flag selects reading a
 * quoted string rather than a number, and the nullable flag decides whether the parsed text is
 * kept or replaced by an empty string.
 */
namespace SqlColumns
{
    class ColumnSpec
    {
        bool isAscending;
        internal bool GetIsAscending()
        {
            return this.isAscending;
        }

        internal void SetIsAscending(bool value)
        {
            this.isAscending = value;
        }

        /// <summary>
        /// Always the negation of GetIsAscending, so each column matches exactly one branch in
        /// SqlDumpReader.ReadRecord.
        /// </summary>
        internal bool IsDescending()
        {
            return !this.GetIsAscending();
        }

        string name;
        internal string GetName()
        {
            return this.name;
        }

        internal void SetName(string value)
        {
            this.name = value;
        }

        int position;
        internal int GetPosition()
        {
            return this.position;
        }

        internal void SetPosition(int value)
        {
            this.position = value;
        }

        bool isNullable;
        internal bool GetIsNullable()
        {
            return this.isNullable;
        }

        internal void SetIsNullable(bool value)
        {
            this.isNullable = value;
        }
    }
}
