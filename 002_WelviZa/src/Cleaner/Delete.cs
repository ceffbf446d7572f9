using Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelviZa.Cleaner
{
	/// <summary>
	/// Deletes the named entries from one library zip through Base's IonicWrap. A failure throws
	/// with its message; a save stopped through processEvent leaves the zip as it was.
	/// </summary>
	public class Delete : IonicWrap
	{
		readonly List<string> names;

		public Delete(string path, List<string> names) : base(path, null) => this.names = names;

		public void delete()
		{
			string error = null;
			if (init(m => error = m, null))
				RemoveAndSave(names.Select(n => n.CorrectName()));
			if (HasError) throw new Exception(error);
		}
	}
}
