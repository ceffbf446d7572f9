/*
 * Reads and writes values in an XML settings file, where each value sits in a nested element under
 * the config root and is addressed by a backslash-separated path. Every lookup reloads the file
 * from disk and walks the path, creating and saving any elements that are missing, so reading a
 * new path also adds it to the file. The typed getters all go through GetString and fall back to a
 * default when the text does not parse.
 */
using System;
using System.Xml;
using System.Windows;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

namespace Base
{
    /// <summary>
    /// Access .xml-File data
    /// </summary>
    public class ConfigFile
    {
        /// <summary>
        /// Holds the document from the most recent load; each lookup replaces its contents from
        /// disk.
        /// </summary>
        private XmlDocument xml = new XmlDocument();
        private XmlElement main;
        private string file;
        private XmlElement Main
        {
            get
            {
                return main;
            }

            set
            {
                main = value;
            }
        }

        public bool IsOk
        {
            get
            {
                // False until a lookup has loaded a file with a config root, because Main is only
                // assigned in getMainTag.
                return Main != null;
            }
        }
        private string File
        {
            get
            {
                return file;
            }

            set
            {
                file = value;
            }
        }

        public ConfigFile(string file)
        {
            // Only the path is kept here; the XML is not loaded until the first lookup.
            this.File = file;

            if (!IO.Exists(file))
            {
                try { IO.WriteText(file, "<config></config>"); }
                catch { }
            }
        }

        /// <summary>
        /// Save Document
        /// </summary>
        public void Save()
        {
            try
            {
                this.xml.Save(File);
            }
            catch { }
        }

        /// <summary>
        /// Get Main Tag
        /// </summary>
        private XmlElement getMainTag(string path)
        {
            try
            {
                // Reloading on every lookup means edits made to the file by others are picked up,
                // but in-memory changes not yet saved are discarded.
                this.xml.Load(File);
                Main = this.xml.SelectSingleNode("/config") as XmlElement;
            }
            catch (Exception)
            {
                return null;
            }

            if (path.IsEmpty())
            {
                return null;
            }

            // Empty segments are dropped, so "a\\\\b\\" gives ["a", "b"]; a path of only
            // separators yields no parts and the method returns null.
            List<string> parts = path.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            XmlElement parent = Main;

            XmlElement targetElement = null;
            bool hasChanged = false;
            // Each segment is taken as a child of the previous element, and any missing segment is
            // created, so the element is always found or made.
            foreach (string part in parts)
            {
                targetElement = parent.GetChild(part);

                if (targetElement == null)
                {
                    targetElement = this.xml.NewElement(part);

                    parent.AddChild(targetElement);
                    hasChanged = true;
                }

                parent = targetElement;
            }

            // The file is written only when elements were added, so plain reads of existing paths
            // leave it untouched.
            if (hasChanged)
            {
                Save();
            }

            return targetElement;
        }

        /// <summary>
        /// Set Data
        /// </summary>
        public void SetData(string path, object value)
        {
            XmlElement target = this.getMainTag(path);

            if (target != null)
            {
                target.SetValue(value == null ? null : value.ToStringInvariantCulture());
            }

            // Runs even when no target was found, writing back the document as last loaded.
            Save();
        }

        /// <summary>
        /// Get String
        /// </summary>
        public string GetString(string path)
        {
            XmlElement target = this.getMainTag(path);

            if (target == null)
            {
                return null;
            }

            return target.GetValue();
        }

        /// <summary>
        /// Get double
        /// </summary>
        public double GetDouble(string path, double def = double.NaN)
        {
            string value = this.GetString(path);

            double val;
            // NumberStyles.Any with invariant culture accepts thousands separators and signs, so
            // "1,234.5" parses as 1234.5; missing or invalid text returns def.
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out val))
            {
                return val;
            }

            return def;
        }

        /// <summary>
        /// Get Int
        /// </summary>
        public int GetInt(string path, int def = 0)
        {
            string value = this.GetString(path);

            int val;
            // Parsed with the current culture and default style, unlike GetDouble; a missing value
            // or text such as "1.5" returns def.
            if (int.TryParse(value, out val))
            {
                return val;
            }

            return def;
        }

        /// <summary>
        /// Get Boolean
        /// </summary>
        public bool? GetBool(string path, bool? def = null)
        {
            string value = this.GetString(path);

            bool val;
            // Accepts "True" or "false" in any letter case; anything else, including a missing
            // value, returns def.
            if (bool.TryParse(value, out val))
            {
                return val;
            }

            return def;
        }

        /// <summary>
        /// Get Point
        /// </summary>
        public Point GetPoint(string path)
        {
            string value = this.GetString(path);

            Point val = new Point();
            // If conversion throws, the default Point at (0, 0) is returned.
            try
            {
                val = value.GetPoint();
            }
            catch { }

            return val;
        }
    }
}
