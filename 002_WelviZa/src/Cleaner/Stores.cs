/*
 * Keeps four filter stores, each in its own XML file under one directory: copy, language, genre
 * and exclude. Each StoreBase loads its file's root text, one entry per line, through its virtual
 * add, so subclasses rebuild their ID sets while the file loads. Saver sends views to the first
 * matching store in slist and tests inputs against copy, language and genre. The exclude store
 * sits outside slist and is handled through ClickExclude, MarkExcluded and save.
 */
using Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;


namespace WelviZa.Cleaner
{
	public class Saver
	{

		#region props =====================================
		public StoreCopy copy { get => moncopy; set => moncopy = value; }
		public StoreLang lang { get => monlang; set => monlang = value; }
		public StoreGenre genre { get => mongenre; set => mongenre = value; }
		public StoreExclude exclude { get => monexclude; set => monexclude = value; }
		#endregion

		#region mvars =====================================
		StoreCopy moncopy;
		StoreLang monlang;
		StoreGenre mongenre;
		StoreExclude monexclude;
		List<StoreBase> slist = new List<StoreBase>();
		#endregion

		public Saver(string dir)
		{
			copy = new StoreCopy(Path.Combine(dir, "copy.xml"), RecordProperty.del);
			lang = new StoreLang(Path.Combine(dir, "lang.xml"), RecordProperty.lang);
			genre = new StoreGenre(Path.Combine(dir, "genre.xml"), RecordProperty.genre);
			exclude = new StoreExclude(Path.Combine(dir, "exclude.xml"), RecordProperty.libid);
			// exclude is left out so click and initViews never route views to it.
			slist.AddRange(new StoreBase[] { copy, lang, genre });
		}


		public void save()
		{
			foreach(var store in slist)
				store.save();
			exclude.save();
		}


		public void click(ViewItem view)
		{
			foreach(var store in slist)
			{
				if(store.click(view))
					return;
			}
		}


		internal void ClickExclude(InpItem inp)  => exclude.click(inp);

		/// <summary>
		/// Short-circuits in copy, language, genre order; an input matches if any one store accepts
		/// it.
		/// </summary>
		public bool fititem(InpItem inp)
		{
			if(copy.fititem(inp.iscopy)) return true;
			if(lang.fititem(inp.langID)) return true;
			if(genre.fititem(inp.genresIDs)) return true;
			return false;
		}

		public void initViews(IEnumerable<ViewItem> views)
		{
			foreach(var view in views)
				foreach(var store in slist)
					if(store.init(view))
						break;
		}

		internal void MarkExcluded(List<InpItem> zlst)
		{
			foreach(var item in zlst)
			{
				// sortList ignores case, so names that differ only in case count as excluded.
				if(exclude.sortList.Contains(item.fullname))
					item.IsExclude = true;
			}
		}
	}




	public class StoreBase
	{
		public SortedSet<string> sortList { get; set; }
			= new SortedSet<string>(StringComparer.InvariantCultureIgnoreCase);

		#region vars ======================================
		RecordProperty myDesc;
		XDocument xml;
		string fileName;
		#endregion

		/// <summary>
		/// The dir parameter is used as the full file path.
		/// </summary>
		public StoreBase(string dir, RecordProperty dsc)
		{
			fileName = dir;
			myDesc = dsc;
			if(!File.Exists(fileName))
			{
				try
				{
					xml = XDocument.Parse("<sample/>");
					xml.Save(fileName);
				}
				catch{}
			}
			try
			{
				xml = XDocument.Load(fileName);
			}
			catch{ xml = XDocument.Parse("<sample/>"); }

			var root = xml.Root;
			if(root == null) return;
			// add is virtual and runs during construction; C# runs derived field initializers
			// before the base constructor, so subclass ID sets already exist here.
			var lines = new StringReader(root.Value);
			string line;
			while((line = lines.ReadLine()) != null)
			{
				if(!string.IsNullOrWhiteSpace(line))
					add(line);
			}
		}


		#region create list
		// create list store
		public bool init(ViewItem view)
		{
			if(view.myDesc == myDesc)
			{
				// Sets IsSelected both ways and returns true so Saver stops at this store.
				view.IsSelected = sortList.Contains(view.original);
				return true;
			}
			return false;
		}
		#endregion

		public void save()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine();
			foreach(var item in sortList)
				sb.AppendLine(item);
			// Replaces the whole root text with a leading newline and then one sorted entry per
			// line; a failed save is ignored.
			xml.Root.Value = sb.ToString();
			try{ xml.Save(fileName); }
			catch{}
		}


		public bool click(ViewItem view)
		{
			if(view.myDesc == myDesc)
			{
				if(view.IsSelected) add(view.original);
				else remove(view.original);
				return true;
			}
			return false;
		}

		protected virtual void add(string original)  => sortList.Add(original);
		protected virtual void remove(string original)  => sortList.Remove(original);
	}


	public class StoreCopy: StoreBase
	{
		/// <summary>
		/// Any add sets it true and any remove sets it false, even if entries remain.
		/// </summary>
		public bool iscopy;

		public StoreCopy(string dir, RecordProperty dsc) : base(dir, dsc)
		{
		}

		protected override void add(string original)
		{
			base.add(original);
			iscopy = true;
		}

		protected override void remove(string original)
		{
			base.remove(original);
			iscopy = false;
		}

		public bool fititem(bool copy)  => (iscopy && copy);
	}


	public class StoreLang: StoreBase
	{
		SortedSet<int> set = new SortedSet<int>();

		public StoreLang(string dir, RecordProperty dsc) : base(dir, dsc)
		{ 
		}

		public bool fititem(int id)  => set.Contains(id);

		protected override void add(string original)
		{
			base.add(original);
			// Keeps a language ID for each stored name, obtained through sGenres.getIDlang, so
			// fititem can test the numeric ID.
			set.Add(sGenres.getIDlang(original));
		}

		protected override void remove(string original)
		{
			base.remove(original);
			set.Remove(sGenres.getIDlang(original));
		}
	}


	public class StoreGenre: StoreBase
	{
		SortedSet<int> set { set; get; } = new SortedSet<int>();

		public StoreGenre(string dir, RecordProperty dsc) : base(dir, dsc)
		{ 
		}

		protected override void add(string original)
		{
			base.add(original);
			set.Add(sGenres.getIDgenre(original));
		}

		protected override void remove(string original)
		{
			base.remove(original);
			set.Remove(sGenres.getIDgenre(original));
		}

		/// <summary>
		/// Returns false for an empty array.
		/// </summary>
		public bool fititem(int[] IDs)
		{
			foreach(int id in IDs)
				if(set.Contains(id)) return true;
			return false;
		}
	}



	public class StoreExclude: StoreBase
	{
		public StoreExclude(string dir, RecordProperty dsc) : base(dir, dsc)
		{ 
		}

		/// <summary>
		/// Adds or removes the input's fullname according to its IsExclude.
		/// </summary>
		public void click(InpItem inp)
		{
			if(inp.IsExclude) sortList.Add(inp.fullname);
			else sortList.Remove(inp.fullname);
		}
	}
}
