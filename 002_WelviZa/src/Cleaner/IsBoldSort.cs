/*
 * Orders runs so bold runs sort before non-bold ones, and treats runs of equal boldness as equal.
 */
using System.Collections.Generic;

namespace WelviZa.Cleaner
{
	public class IsBoldSort : IComparer<RunBase>
	{
		public int Compare(RunBase x, RunBase y)
		{
			if (x.IsBold && !y.IsBold)
			{
				return -1;
			}
			if (!x.IsBold && y.IsBold)
			{
				return 1;
			}
			return 0;
		}
	}
}
