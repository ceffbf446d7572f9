/*
 * Keeps program settings in one XML file whose root element holds nested elements addressed by
 * slash-separated paths, next to static folder fields and flags. Initialize must run first: it
 * finds the program folder, prepares the data folders and loads the file, or builds an empty
 * config root in memory. Every read or write goes through XmlSeek, which reloads the file, creates
 * missing elements on the path and saves if it added any. The typed getters parse the returned
 * text and fall back to defaults, and ResolvePath and ToRelativePath swap the program folder for
 * the %root% marker.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.Remoting;
using System.Windows.Media.Effects;
using System.Threading;
using System.Windows.Interop;

namespace FlibustaConfig
{
    static class SettingsStore
    {
        internal static string AppDirectory;
        internal static string ExecutablePath;

        internal static string LastWarning;
        internal static string ProfileName;
        internal static string LastError;
        static string directoryOverride;
        static string settingsFilePath;
        static string dataDirectory;
        static string flibustaDir;
        internal static bool SaveEnabled;
        internal static bool initialized;
        static bool debugMode;
        static bool verboseLogging;
        static string activeProfile;
        static XmlDocument document;
        static XmlElement configRoot;
        internal static SynchronizationContext UiSyncContext;

        internal static string GetDirectoryOverride() => directoryOverride;
        internal static string GetSettingsFilePath() => settingsFilePath;
        internal static void SetSettingsFilePath(string value) => settingsFilePath = value;
        internal static string GetDataDirectory() => dataDirectory;
        internal static void SetDataDirectory(string value) => dataDirectory = value;
        public static string FlibustaDir { get => flibustaDir; private set => flibustaDir = value; }
        internal static string GetRootElementName() => "schema\\";
        internal static string GetLogFileName() => "font.ini";
        internal static string GetDataFileName() => "foto";
        internal static bool IsDebugMode() => debugMode;
        internal static void SetDebugMode(bool value) => debugMode = value;
        internal static bool IsVerboseLogging() => verboseLogging;
        internal static void SetVerboseLogging(bool value) => verboseLogging = value;
        internal static string GetActiveProfile() => activeProfile;
        internal static void SetActiveProfile(string value) => activeProfile = value;
        internal static string GetProfileStatus() => GetActiveProfile() == "дата:" ? "СКОРО!" : "ПОДОЖДИ!";

        private static XmlDocument doc { get => document; set => document = value; }
        private static XmlElement cfgRoot { get => configRoot; set => configRoot = value; }

        /// <summary>
        /// This runs once, before any member is used. At that point initialized is still false, so
        /// SaveEnabled starts out true, and the first construction of the view model and its tabs
        /// sets up the data folder, the settings, the cache info and the watcher.
        /// </summary>
        static SettingsStore()
        {
            // SetValue and GetValue return at once while SaveEnabled is false, so this starting
            // value is what lets reads and writes reach the file.
            SaveEnabled = !initialized;
            doc = new XmlDocument();
        }

        internal static void Initialize()
        {
            // Three sources for the program folder are tried in turn: the assembly location, the
            // first command-line argument, then the assembly code base; Initialize throws only
            // when all three fail.
            ExecutablePath = Assembly.GetExecutingAssembly().Location.Trim();

            try { AppDirectory = Path.GetDirectoryName(ExecutablePath); }
            catch
            {
                try { AppDirectory = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0].Trim()); }
                catch
                {
                    try { AppDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase); }
                    catch { throw new Exception("Ошибка получения пути установки программы!"); }
                }
            }

            if (!Directory.Exists(AppDirectory))
            {
                MessageBox.Show(AppDirectory + "\r\nНеверный путь установки программы!", "Критическая ошибка!");
                throw new Exception("Неверный путь установки программы!");
            }

            SetDataDirectory(AppDirectory + @"\Errors\");
            FlibustaDir = Path.Combine(AppDirectory, "pFastSettings");
            // A folder that cannot be created is ignored, so code using FlibustaDir must cope with
            // it being absent.
            try { if (!Directory.Exists(FlibustaDir)) Directory.CreateDirectory(FlibustaDir); }
            catch { }

            // The path must be set through SetSettingsFilePath before this call; a missing path or
            // unreadable file gives an empty config element instead, and because SaveSettings
            // writes only over an existing file, that element is not put on disk here.
            try { doc.Load(GetSettingsFilePath()); }
            catch (Exception)
            {
                doc.AppendChild(doc.CreateElement("config"));
                if (SaveEnabled) SaveSettings();
            }

            cfgRoot = doc.FirstChild as XmlElement;
        }

        internal static void SaveSettings()
        {
            // Writes only over a file that already exists, and write errors are swallowed, so
            // callers never see a failed save.
            if (!string.IsNullOrEmpty(GetSettingsFilePath()) && File.Exists(GetSettingsFilePath()))
            {
                try { doc.Save(GetSettingsFilePath()); }
                catch { }
            }
        }

        /// <summary>
        /// Reloads the file on every call, so anything changed in memory but not saved is dropped
        /// and reads follow the file on disk.
        /// </summary>
        private static XmlElement XmlSeek(string s)
        {
            try { doc.Load(GetSettingsFilePath()); }
            catch (Exception) { return null; }
            // The first node must be the root element; if something else comes first, such as an
            // XML declaration, cfgRoot is null and every lookup returns null.
            cfgRoot = doc.FirstChild as XmlElement;
            if (cfgRoot == null) return null;

            if (string.IsNullOrEmpty(s)) return null;
            // Empty segments are dropped, so "a//b/" and "a/b" both walk root, a, b; each missing
            // element is created under its parent, and the last one is returned, which is never
            // null when the path holds at least one name.
            List<string> xpath = s.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            XmlElement parent = cfgRoot;
            XmlElement child = null;
            bool isChanged = false;
            foreach (string elem in xpath)
            {
                // The indexer gives the first child element with that name, so later duplicates
                // are never reached.
                child = parent[elem];
                if (child == null)
                {
                    child = doc.CreateElement(elem);
                    parent.AppendChild(child);
                    isChanged = true;
                }
                parent = child;
            }
            if (isChanged) SaveSettings();
            return child;
        }

        internal static void SetValue(string XPath, object val)
        {
            if (!SaveEnabled) return;
            XmlElement setting = XmlSeek(XPath);
            if (setting == null) return;
            // The value is stored as its ToString text, and a null value leaves the element empty.
            setting.InnerText = val != null ? val.ToString() : null;
            SaveSettings();
        }

        internal static string GetValue(string XPath)
        {
            if (!SaveEnabled) return null;
            XmlElement setting = XmlSeek(XPath);
            // Returns null when SaveEnabled is false, the file cannot be loaded or the path has no
            // names; a newly created element gives an empty string.
            return setting?.InnerText;
        }

        internal static double GetDouble(string XPath, double def = double.NaN)
        {
            string tmp = GetValue(XPath);
            double val;
            if (double.TryParse(tmp, out val)) return val;
            else return def;
        }

        internal static GridLength GetGridLength(string XPath)
        {
            string tmp = GetValue(XPath);
            double val;
            // A stored number becomes a star length, so 2 gives 2*, and missing or unparsable text
            // gives 0.12*.
            if (double.TryParse(tmp, out val)) return new GridLength(val, GridUnitType.Star);
            else return new GridLength(0.12, GridUnitType.Star);
        }

        internal static int GetInt(string XPath, int def = 0)
        {
            string tmp = GetValue(XPath);
            int val;
            if (int.TryParse(tmp, out val)) return val;
            else return def;
        }

        internal static bool? GetBool(string XPath, bool? def = null)
        {
            string tmp = GetValue(XPath);
            bool val;
            if (bool.TryParse(tmp, out val)) return val;
            else return def;
        }

        internal static Point GetPoint(string XPath)
        {
            string tmp = GetValue(XPath);
            Point p = new Point();
            // Any parse failure, including a missing value, leaves the default point (0,0).
            try { p = Point.Parse(tmp); }
            catch { }
            return p;
        }

        internal static string ResolvePath(string path)
        {
            // Only a path starting with the marker is expanded, and the marker becomes the folder
            // plus a backslash: with AppDirectory D:\App, "%root%books" becomes "D:\App\books".
            if (!string.IsNullOrWhiteSpace(path) && path.StartsWith(@"%root%"))
                path = path.Replace(@"%root%", AppDirectory + @"\");
            return path;
        }

        internal static string ToRelativePath(string path)
        {
            // The reverse of ResolvePath: "D:\App\books" becomes "%root%books", and paths outside
            // the folder come back unchanged.
            if (!string.IsNullOrWhiteSpace(path) && path.StartsWith(AppDirectory))
                path = path.Replace(AppDirectory + @"\", @"%root%");
            return path;
        }
    }
}
