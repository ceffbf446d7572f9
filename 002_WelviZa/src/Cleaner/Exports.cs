/*
 * Keeps a filter profile in an XML file and the UI-bound state around it. ExportBase holds
 * progress and status for one bound entry. Sample's constructor loads or creates the file and adds
 * three ViewSample groups for deletions, languages and genres. load reads the file's sections,
 * marks matching views selected and matching inputs excluded, then calls reCalc, which rebuilds
 * the sets and regroups the selected views on a background task. save rewrites the file, and it
 * reads uniqExcludeList, which only load assigns, so load must run first.
 */
using Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WelviZa.Cleaner
{
	/// <summary>
	/// Only Progress, ProgressMsg, IsIntermediate, IsOk, HasError, IsRunning and IsCompleted raise
	/// PropertyChanged; changing entryname, total, IsBold or Error does not refresh bound views.
	/// </summary>
	public class ExportBase : INotifyPropertyChanged
	{
		public string entryname { get; set; }
		public int total { get; set; }
		public bool IsBold { get; set; }
		public int Progress
		{
			get =>   mprogress;
			set { mprogress = value; OnChanged(); }
		}
		public string ProgressMsg
		{
			get =>   mprogressMsg;
			set { mprogressMsg = value; OnChanged(); }
		}
		public bool IsIntermediate
		{
			get => mIsIntermediate;
			set { mIsIntermediate = value; OnChanged(); }
		}
		public bool IsOk
		{
			get => mIsOk;
			set { mIsOk = value; OnChanged(); }
		}
		public bool HasError
		{
			get => mHasError;
			set { mHasError = value; OnChanged(); }
		}
		public string Error { get; set; }
		public bool IsRunning
		{
			get => mIsRunning;
			set { mIsRunning = value; OnChanged(); }
		}
		public bool IsCompleted
		{
			get => mIsEnd;
			set { mIsEnd = value; OnChanged(); }
		}

		#region mvars =====================================
		int mprogress;
		string mprogressMsg;
		bool mIsIntermediate;
		bool mIsOk;
		bool mHasError;
		bool mIsRunning;
		bool mIsEnd;
		#endregion

		public ExportBase() { }
		public ExportBase(string entryname)  => this.entryname = entryname;

		#region PropertyChanged
		public virtual event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName fills name with the calling property's name, so IsCompleted notifies as
		/// "IsCompleted" even though its field is mIsEnd; exceptions from handlers are swallowed.
		/// </summary>
		public void OnChanged([CallerMemberName]string name = null)
		{
			try{ PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
			catch{ }
		}
		#endregion
	}



	public class Sample : INotifyPropertyChanged
	{

		public List<ViewSample> Items
		{
			get =>   mviews;
			set =>   mviews = value;
		}
		/// <summary>
		/// Holds the original strings of the selected genres, while mIDset holds their IDs; reCalc
		/// rebuilds both, and fitGenre reads only mIDset.
		/// </summary>
		SortedSet<string> mgenresSet = new SortedSet<string>();
		SortedSet<int> mIDset = new SortedSet<int>();
		/// <summary>
		/// Exclude entries from the file that matched no input; it stays null until load runs.
		/// </summary>
		public SortedSet<string> uniqExcludeList;
		public SortedSet<string> langs = new SortedSet<string>();
		public bool iscopy;

		XDocument xml;
		string mfile;
		Task mtaskrc;

		List<ViewSample> mviews = new List<ViewSample>();

		public Sample(string file)
		{
			mfile = file;
			// A missing file gets an empty sample root; if writing or loading fails, an in-memory
			// empty root is used, so xml.Root is never null afterwards.
			if(!File.Exists(file))
			{
				try
				{
					var stream = File.CreateText(file);
					stream.Write("<sample/>");
					stream.Close();
				}
				catch{}
			}
			try{ xml = XDocument.Load(file); }
			catch{ xml = XDocument.Parse("<sample/>"); }

			// reCalc assigns Items[0], Items[1] and Items[2] as copies, languages and genres, so
			// this order must stay.
			Items.Add(new ViewSample("DEL") { kind = RecordProperty.del });
			Items.Add(new ViewSample("Lang") { kind = RecordProperty.lang });
			Items.Add(new ViewSample("Genre") { kind = RecordProperty.genre });
		}


		/// <summary>
		/// Returns true as soon as any ID is in mIDset, and false for an empty array; for example,
		/// IDs {3, 7} with mIDset {7} gives true.
		/// </summary>
		public bool fitGenre(int[] IDs)
		{
			foreach(var id in IDs)
				if(mIDset.Contains(id))
					return true;
			return false;
		}


		/// <summary>
		/// Only selected views count, so iscopy ends true exactly when at least one selected view
		/// is a del entry.
		/// </summary>
		public void reCalc(IEnumerable<ViewItem> views)
		{
			mgenresSet.Clear();
			mIDset.Clear();
			langs.Clear();
			iscopy = false;
			List<ViewItem> copies = new List<ViewItem>();
			List<ViewItem> languages = new List<ViewItem>();
			List<ViewItem> genres = new List<ViewItem>();
			foreach(var view in views)
				if(view.IsSelected)
				{
					switch(view.myDesc)
					{
						case RecordProperty.del:
							iscopy = true;
							copies.Add(view);
							break;
						case RecordProperty.lang:
							langs.Add(view.original);
							languages.Add(view);
							break;
						case RecordProperty.genre:
							mgenresSet.Add(view.original);
							mIDset.Add(view.ID);
							genres.Add(view);
							break;
					}
				}
			// The previous assignment task is awaited first, so two quick calls cannot assign in
			// reverse order; reCalc then returns before the new groups are set, and their change
			// events fire on a thread-pool thread.
			mtaskrc?.Wait();
			mtaskrc = Task.Factory.StartNew(
				() => { Items[0].Items = copies; Items[1].Items = languages; Items[2].Items = genres; }
			);
		}

		// load from xml
		void LoadItems(XElement parent, ref SortedSet<string> localSet)
		{
			// Each non-blank line of the element's text is added untrimmed; a missing element
			// leaves the set unchanged.
			if(parent == null) return;
			var lines = new StringReader(parent.Value);
			string line;
			while((line = lines.ReadLine()) != null)
				if(!string.IsNullOrWhiteSpace(line))
					localSet.Add(line);
		}


		public void load(IEnumerable<ViewItem> views, IEnumerable<InpItem> inplist)
		{
			// Only the presence of a copy element matters, not its content.
			if(xml.Root.Element("copy") != null)
				iscopy = true;
			LoadItems(xml.Root.Element("lang"), ref langs);
			LoadItems(xml.Root.Element("genre"), ref mgenresSet);
			foreach(var view in views)
				switch(view.myDesc)
				{
					case RecordProperty.del:
						if(iscopy)
							view.IsSelected = true;
						break;
					case RecordProperty.lang:
						if(langs.Contains(view.original))
							view.IsSelected = true;
						break;
					case RecordProperty.genre:
						if(mgenresSet.Contains(view.original))
							view.IsSelected = true;
						break;
				}

			var excludeSet = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
			LoadItems(xml.Root.Element("exclude"), ref excludeSet);
			LoadItems(xml.Root.Element("libignore"), ref excludeSet);

			// Starts with every exclude and libignore name, then loses each one that matches an
			// input; for example, file names A and B with an input named a leaves {B}, and that
			// input is marked excluded.
			uniqExcludeList = new SortedSet<string>(excludeSet, StringComparer.OrdinalIgnoreCase);
			if(excludeSet.Count > 0)
				foreach(var inp in inplist)
				{
					var str = inp.fullname;
					if(excludeSet.Contains(str))
					{
						inp.IsExclude = true;
						uniqExcludeList.Remove(str);
					}
				}
			// reCalc replaces langs and mgenresSet with the selected views' values, so file
			// entries that matched no view are dropped.
			reCalc(views);
		}


		// create XML element
		XElement MakeElement(string name, IEnumerable<string> set)
		{
			// An empty set returns null, which XContainer.Add ignores, so empty sections are left
			// out; otherwise the text is a leading newline followed by one item per line.
			if(set != null && set.Count() == 0)
				return null;
			XElement element = new XElement(name);
			StringBuilder sb = new StringBuilder();
			sb.AppendLine();
			foreach(var item in set)
				sb.AppendLine(item);
			element.Value = sb.ToString();
			return element;
		}


		public void save(IEnumerable<InpItem> excludelist)
		{
			// All children are removed before rebuilding, and a failure after that skips writing
			// the file.
			xml.Root.RemoveNodes();
			try
			{
				if(iscopy)
				{
					var el = new XElement("copy");
					xml.Root.Add(el);
				}
				xml.Root.Add(MakeElement("lang", this.langs));
				xml.Root.Add(MakeElement("genre", this.mgenresSet));
				// A libignore section is never written back; its unmatched entries are saved under
				// exclude through uniqExcludeList.
				var excludeCease = new List<string>(excludelist.Select(inp => inp.fullname));
				excludeCease.AddRange(uniqExcludeList);
				xml.Root.Add(MakeElement("exclude", excludeCease));
				xml.Save(mfile);
			}
			catch{}
		}

		#region PropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		void pchanged(string name)
		{
			try{ PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
			catch{}
		}
		#endregion
	}


	public class ViewSample : INotifyPropertyChanged
	{
		public string Caption
		{
			get => mcaption;
			set { mcaption = value; }
		}

		/// <summary>
		/// Derived from Items, so the Items setter raises "count" as well.
		/// </summary>
		public int count => Items.Count;


		public List<ViewItem> Items
		{
			get => mitems;
			set 
			{
				mitems = value;
				pchanged("Items");
				pchanged("count");
			}
		}

		#region mvars =====================================
		string mcaption;
		List<ViewItem> mitems;
		internal RecordProperty kind;
		#endregion

		public ViewSample(string header)
		{
			this.Caption = header;
			this.Items = new List<ViewItem>();
		}

		#region PropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		void pchanged(string name)
		{
			try{ PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
			catch{}
		}
		#endregion
	}
}
