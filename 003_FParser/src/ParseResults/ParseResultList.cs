/*
 * A list of ParseRecords, created with room for 700000 entries, that remembers its owner and
 * reports each record's position.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ParseResults
{
	internal class ParseResultList : List<ParseRecords.ParseRecord>
	{
		internal ParseResultList(object owner) : base(700000)
		{
			this.owner = owner;
		}

		internal int IndexOfEntry(ParseRecords.ParseRecord record)
		{
			return IndexOf(record);
		}

		private object owner;
	}
}
