/*
 * Keeps an XML file on disk in step with its tree in memory. The constructor loads the file, and
 * every change to the document triggers a save that is sent through SettingsStore.UiSyncContext. A
 * file that cannot be read is replaced by an empty root named after the runtime class, such as
 * WindowLayoutItem. WindowLayoutItem stores a window's position and size as double child elements
 * of that root.
 */
using System;
using System.IO;
using System.Xml.Linq;
using FlibustaConfig;
using XmlElementModel;
using XmlSettingsStore;

namespace XmlSettingsStore
{
    class XmlDocumentStore : XmlElementBase
    {
        private XDocument _Xd;
        private string Path;
        internal XmlDocumentStore(string path) : base(null) {
            Path = path;
            Load();
        }

        /// <summary>Reads the file again, dropping what is held in memory.</summary>
        internal void Load()
        {
            try
            {
                _Xd = XDocument.Load(Path);
            }
            catch { 

                // The empty root is made even when the old file cannot be deleted, for example
                // when its folder is missing; saving then fails quietly as it does elsewhere.
                try
                {
                    File.Delete(Path);
                }
                catch { }
                _Xd = XDocument.Parse($"<{GetType().Name}></{GetType().Name}>");
                Save();
            }
            // Element must point at the new root before anything reads or writes through the base
            // getters and Set.
            Element = _Xd.Root;
            // The handler is attached to each newly loaded document, so every edit made through
            // Element is saved at once.
            _Xd.Changed += Changed;
        }

        internal void Save()
        {
            try
            {
                // Send blocks until SaveSetting has run on that context. Any failure, including a
                // null context, is swallowed.
                SettingsStore.UiSyncContext.Send(SaveSetting, null);
            }
            catch (Exception)
            {
            }
        }
        private void Changed(object sender, XObjectChangeEventArgs e)
        {
            Save();
        }

        private void SaveSetting(object state)
        {
            _Xd.Save(Path);
        }
    }
}

namespace WindowLayout
{
    class WindowLayoutItem : XmlDocumentStore
    {
        internal WindowLayoutItem(string path) : base(path) { }

        /// <summary>
        /// A missing or unparseable value reads as NaN.
        /// </summary>
        internal double Left { get => GetDouble(nameof(Left)); set => Set(nameof(Left), value); }

        internal double Top { get => GetDouble(nameof(Top)); set => Set(nameof(Top), value); }

        internal double Width { get => GetDouble(nameof(Width)); set => Set(nameof(Width), value); }

        internal double Height { get => GetDouble(nameof(Height)); set => Set(nameof(Height), value); }
    }
}
