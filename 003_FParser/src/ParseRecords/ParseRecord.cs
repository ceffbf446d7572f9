/*
 * Keeps the lines of one parsed record together with the ParseResultList that holds it, so the
 * record can describe itself by its position in that list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ParseRecords
{
	internal class ParseRecord
	{
		public List<string> GetLines()
		{
			return lines;
		}

		public void SetLines(List<string> value)
		{
			lines = value;
		}

		internal ParseRecord(ParseResults.ParseResultList owner, int capacity)
		{
			this.owner = owner;
			SetLines(new List<string>(capacity));
		}

		internal void AddLine(string line)
		{
			GetLines().Add(line);
		}

		public override string ToString()
		{
			// The position is one-based, so the first record shows 1. IndexOf scans the list, so
			// the cost grows with the list's size. An empty line list throws here.
			return (owner.IndexOfEntry(this) + 1).ToString() + Resources.StringResolver.Get(-551057455 ^ -551051817) + GetLines()[0].ToString() + Resources.StringResolver.Get(1234901330 ^ 883253183 ^ 2101239011);
		}

		private ParseResults.ParseResultList owner;

		private List<string> lines;
	}
}
