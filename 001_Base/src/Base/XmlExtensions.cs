/*
 * Extension wrappers over System.Xml that find, create, attach, read and write elements, plus
 * culture-free text for values.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Base
{
    /// <summary>XML helpers of the settings files.</summary>
    public static class XmlExtensions
    {
        /// <summary>The first child element with the name, or null.</summary>
        public static XmlElement GetChild(this XmlElement parent, string name) => parent[name];

        /// <summary>
        /// The new element belongs to doc, but it stays outside the tree until AddChild attaches
        /// it.
        /// </summary>
        public static XmlElement NewElement(this XmlDocument doc, string name) => doc.CreateElement(name);

        public static void AddChild(this XmlElement parent, XmlElement child) => parent.AppendChild(child);

        public static void SetValue(this XmlElement e, string value) => e.InnerText = value;

        public static string GetValue(this XmlElement e) => e.InnerText;

        /// <summary>
        /// Null gives "", and 1.5 gives "1.5" whatever the current culture is.
        /// </summary>
        public static string ToStringInvariantCulture(this object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
