/*
 * Base for the option classes. It wraps the given XElement in an XmlElementBase once, at
 * construction, and hands that wrapper to subclasses through GetStore. Header is virtual, and
 * every subclass shown overrides it.
 */
using System.Xml.Linq;

namespace NodeSettings
{
    #nullable disable
    internal class SettingsBase : FParser.BaseNotify
    {
        private XmlElementModel.XmlElementBase element;
        public virtual string Header => Resources.StringResolver.Get(1083122843 ^ 1083126081);

        protected XmlElementModel.XmlElementBase GetStore() => this.element;

        /// <summary>
        /// Protected, so subclasses could replace the wrapper; the constructor uses it to set the
        /// first one.
        /// </summary>
        protected void SetStore(XmlElementModel.XmlElementBase value) => this.element = value;

        internal SettingsBase(XElement element) => this.SetStore(new XmlElementModel.XmlElementBase(element));
    }
}
