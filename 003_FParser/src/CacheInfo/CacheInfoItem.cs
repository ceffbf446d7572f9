/*
 * Wraps an XML element so that a cached item's Url and LastModified read and write child elements
 * of the same name as text.
 */
using XmlElementModel;
using System.Xml.Linq;

namespace CacheInfo
{
    class CacheInfoItem:XmlElementBase
    {
        internal string Url { get => GetStringElement(nameof(Url)); set => Set(nameof(Url),value); }

        internal string LastModified { get => GetStringElement(nameof(LastModified)); set => Set(nameof(LastModified), value); }

        internal CacheInfoItem(XElement element) : base(element) { }
    }
}
