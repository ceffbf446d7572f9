/*
 * Collects ColumnSpec entries in call order, which is the order SqlDumpReader reads values in;
 * both add methods return the builder so calls can be chained.
 */
namespace SqlTableModel
{
    using System.Collections.Generic;

    using SqlColumns;

    class SqlTableBuilder
    {
        /// <summary>
        /// Adds a column read as a quoted string; nullable defaults to true, which keeps the parsed
        /// text in the record.
        /// </summary>
        internal SqlTableBuilder AddAscending(string name, int position,
            bool nullable =
                true)
        {
            ColumnSpec spec = new ColumnSpec();
            spec.SetIsAscending(true);
            spec.SetName(name);
            spec.SetPosition(position);
            spec.SetIsNullable(nullable);
            var column = spec
                ;
            this.Items.Add(column);
            return this;
        }

        /// <summary>
        /// Adds a column read as a number, with the same default for nullable.
        /// </summary>
        internal SqlTableBuilder AddDescending(string name, int position,
            bool nullable =
                true)
        {
            ColumnSpec spec = new ColumnSpec();
            spec.SetIsAscending(false);
            spec.SetName(name);
            spec.SetPosition(position);
            spec.SetIsNullable(nullable);
            var column = spec
                ;
            this.Items.Add(column);
            return this;
        }

        internal List<ColumnSpec> Items = new List<ColumnSpec>();
    }
}
