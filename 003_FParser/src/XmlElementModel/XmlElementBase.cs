/*
 * Backs typed properties with child elements of a wrapped XElement. Getters read a child's text by
 * name and parse it, and setters create the child when it is missing and write the value's
 * ToString text. Missing or unparseable text falls back by type: null for strings, 0 or a given
 * default for ints, false for bools, and 0 or NaN for doubles.
 */
using System.Xml.Linq;

namespace XmlElementModel
{
    class XmlElementBase
    {
        internal XElement Element { get; set; }

        internal XmlElementBase(XElement element)
        {
            Element = element;
        }

        internal XElement GetOrCreateElement(string name)
        {
            var element = Element.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                Element.Add(element);
            }
            return element;
        }

        private string GetValue(string name)
        {
            // Element may be null here, for example while a subclass has passed null to the
            // constructor and not yet set it. In that case every getter sees a missing value.
            var element = Element?.Element(name);
            if (element == null) return null;
            return element.Value;
        }

        internal string GetStringElement(string name)
        {
            return GetValue(name);
        }

        internal int GetInt(string name, int? defaultValue = null)
        {
            if (int.TryParse(GetValue(name), out int result)) return result;
            // For example, the text "abc" with a default of 5 returns 5, and with no default it
            // returns 0.
            if (!defaultValue.HasValue) return 0;
            return defaultValue.Value;
        }

        internal bool GetBool(string name)
        {
            if (bool.TryParse(GetValue(name), out bool result)) return result;
            return false;
        }

        private double? GetNullableDouble(string name)
        {
            if (double.TryParse(GetValue(name), out double result)) return result;
            return null;
        }

        internal double GetDoubleOrZero(string name)
        {
            var result = GetNullableDouble(name);
            if (result.HasValue) return result.Value;
            return 0d;
        }

        internal double GetDouble(string name)
        {
            var result = GetNullableDouble(name);
            if (result.HasValue) return result.Value;
            // Returning NaN instead of 0 lets callers tell a missing stored value from a real
            // zero.
            return double.NaN;
        }

        internal void Set(string name, object value)
        {
            // Blank names are ignored. Element itself must be set, because it is dereferenced
            // without a null check.
            if (string.IsNullOrWhiteSpace(name)) return;
            var element = Element.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                Element.Add(element);
            }
            // Null is stored as an empty element, which the numeric getters then read as missing.
            element.Value = value == null ? "" : value.ToString();
        }
    }
}
