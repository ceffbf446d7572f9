/*
 * Holds process-wide settings as static members. The static constructor finds the executable's
 * folder, creates the config folder beneath it and deletes the temp folder. It then fixes the
 * genre and preview file paths and the path length limit. Settings live in the XML file named by
 * configFile and are addressed by backslash-separated element paths. Each read or write reloads
 * that file, creates any missing elements along the path and saves, but saving happens only when
 * the file already exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;

namespace Base
{
	public static class config
	{
		static config()
		{
			// If the folder can't be derived, ExeDir stays null and the paths built from it below
			// start with an empty prefix.
			ExeFile = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
			try
			{
				ExeDir = Path.GetDirectoryName(ExeFile);
			}
			catch { }

			ConfigDir = ExeDir + "\\config\\base";
			try { if (!Directory.Exists(ConfigDir)) Directory.CreateDirectory(ConfigDir); } catch { }

			try
			{
				// Reading TempDir creates the folder if it is missing, so this call removes the
				// folder together with any files left in it. A later read of TempDir creates it
				// again.
				Directory.Delete(TempDir, true);
			}
			catch { }

			previewBody = ExeDir + "\\config\\preview.body";

			genresListPath = System.IO.Path.Combine(ConfigDir, "genresList.txt");
			genresListCool = System.IO.Path.Combine(ConfigDir, "genresListCool.txt");
			genresExtra = System.IO.Path.Combine(ConfigDir, "genresExtra.txt");

			// Reads a non-public field of Path by reflection. Where the field is absent, as under
			// Mono, the value it holds on Windows is taken.
			Max_Path = (int?)typeof(Path).GetField("MaxPath", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField)?.GetValue(null) ?? 260;
		}

		public static Action DoEvents { get; set; }
		public static string IndexDirName { get; set; } = "_indexes";

		public static string UnknownTitle { get; set; } = "без названия";
		public static string UnknownAuthor { get; set; } = "неизвестный автор";

		public static int Max_Path { get; set; }

		public static string ExeDir;
		public static string annoZip { get { return "\\" + IndexDirName + "\\" + "anno.zip"; } }

		public static string exeConfigDir;
		public static string configFile;
		public static string ExeFile;

		public static string TempDir
		{
			get
			{
				// Null is returned when the folder can't be created, so callers must handle a null
				// path.
				string res = ConfigDir + "\\Temp";
				if (!Directory.Exists(res))
				{
					try { Directory.CreateDirectory(res); }
					catch { return null; }
				}
				return res;
			}
		}

		public static string ConfigDir { get; set; }
		public static string genresListPath;
		public static string genresListCool;
		public static string genresExtra;

		public static string historyFile;
		public static string previewBody;

		static XmlDocument doc = new XmlDocument();
		static XmlElement Root { get; set; }

		public static bool IsRuntimeMode { get; internal set; }

		public static void Save()
		{
			if (!String.IsNullOrWhiteSpace(configFile))
			{
				if (File.Exists(configFile))
				{
					try
					{
						doc.Save(configFile);
					}
					catch { }
				}
			}
		}

		static XmlElement findPathItem(string path)
		{
			try
			{
				// The document is reloaded from disk on every lookup, which drops any edits held
				// only in memory. A missing or unparsable file yields null.
				doc.Load(configFile);
				Root = doc.DocumentElement as XmlElement;
				if (Root == null)
					return null;
			}
			catch (Exception)
			{
				return null;
			}

			if (String.IsNullOrWhiteSpace(path)) return null;

			// For example, "Window\Left" walks Root, then Window, then Left. Empty segments from
			// doubled backslashes are dropped.
			var arr = path.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

			XmlElement x = Root, found = null;
			bool save = false;
			foreach (string aa in arr)
			{
				// The indexer returns the first child element with that name. A missing one is
				// created, so a non-empty path always resolves to an element.
				found = x[aa];
				if (found == null)
				{
					found = doc.CreateElement(aa);
					x.AppendChild(found);
					save = true;
				}
				x = found;
			}
			if (save) Save();
			return found;
		}

		public static void SetData(string path, object value)
		{
			var xe = findPathItem(path);
			if (xe != null)
				xe.InnerText = value != null ? value.ToString() : null;
			Save();
		}

		public static string GetString(string path)
		{
			var xe = findPathItem(path);
			if (xe == null) return null;
			return xe.InnerText;
		}

		public static double GetDouble(string path, double def = Double.NaN)
		{
			double res;
			// Parsing follows the current culture. A missing element gives a null string, TryParse
			// fails and def is returned.
			if (Double.TryParse(GetString(path), out res)) return res;
			return def;
		}

		public static int GetInt(string path, int def = 0)
		{
			int res;
			if (Int32.TryParse(GetString(path), out res)) return res;
			return def;
		}

		public static bool? GetBool(string path, bool? def = null)
		{
			bool res;
			if (Boolean.TryParse(GetString(path), out res)) return res;
			return def;
		}

		public static Point GetPoint(string path)
		{
			var pt = GetString(path);
			Point res = new Point();
			try
			{
				// A missing or malformed value leaves the default Point at (0,0).
				res = Point.Parse(pt);
			}
			catch { }
			return res;
		}

		public static string DecodeFullName(string fname)
		{
			if (!String.IsNullOrEmpty(fname) && fname.StartsWith("?"))
			{
				var p = ExeDir + "\\";
				// For example, with ExeDir set to C:\App, "?books\a.zip" becomes
				// "C:\App\books\a.zip".
				fname = fname.Replace("?", p);
			}
			return fname;
		}

		public static string CodeFullName(string fname)
		{
			if (!String.IsNullOrEmpty(fname) && fname.StartsWith(ExeDir))
			{
				var p = ExeDir + "\\";
				// This is the inverse of DecodeFullName, so "C:\App\books\a.zip" becomes
				// "?books\a.zip".
				fname = fname.Replace(p, "?");
			}
			return fname;
		}

	}
}
