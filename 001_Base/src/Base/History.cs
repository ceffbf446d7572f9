/*
 * Keeps a list of history entries backed by an XML file, plus a case-insensitive lookup keyed by
 * normalized file path that stays in step with the list through its change event. The constructor
 * loads the file. The getItem overloads look an entry up by path and, on a miss, append a new node
 * and insert the entry at the front. Verify runs a background pass that marks whether each entry
 * still exists, and Save and SortSave write the XML back.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.Xml;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Base
{
    public class History:INotifyPropertyChanged
    {
        ObservableCollection<HistoryItem> _Items = new ObservableCollection<HistoryItem>();
        /// <summary>
        /// Lookup keyed by CorrectSlash plus lowercase of each item's filePath; when two items
        /// share a path, the first one added keeps the key.
        /// </summary>
        SortedDictionary<string, HistoryItem> hashTable = new SortedDictionary<string, HistoryItem>(StringComparer.InvariantCultureIgnoreCase);

        public InpXml xml { get; set; }
        public ObservableCollection<HistoryItem> Items
        {
            get { return _Items; }
            set
            {
                _Items = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Items"));
            }
        }
        private string hfile { get; set; }
        public int Capacity { get; set; }
        public bool IsOk { get; set; }

        private Task checkTask;
        private Task loadTask;
        private string _LastError;
        public string LastError
        {
            get => _LastError;
            set => _LastError = value;
        }

        public History(string hf)
        {
            hfile = hf;
            // The handler is attached before loadItems runs so that the items it adds also fill
            // hashTable.
            Items = new ObservableCollection<HistoryItem>();
            Items.CollectionChanged += Items_CollectionChanged;
            loadItems();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first changed element is looked at, and a Reset from Clear is not handled
            // here, which is why loadItems clears hashTable itself.
            HistoryItem newItem = e.NewItems?.Count > 0 ? e.NewItems[0] as HistoryItem : null;
            HistoryItem oldItem = e.OldItems?.Count > 0 ? e.OldItems[0] as HistoryItem : null;

            if (e.Action == NotifyCollectionChangedAction.Add && newItem != null)
            {
                string key = newItem.filePath.CorrectSlash().ToLower();
                if (!this.hashTable.ContainsKey(key))
                {
                    this.hashTable.Add(key, newItem);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove && oldItem != null)
            {
                string key = oldItem.filePath.CorrectSlash().ToLower();
                this.hashTable.Remove(key);
            }
        }

        public bool CloseProgramm { get; set; }
        bool LoadThread;
        public Action DoEvents { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<HistoryItem> loadItems()
        {
            var newitems = new List<HistoryItem>();
            Items.Clear();
            hashTable.Clear();
            // If the file can't be read, it is deleted, reopened with the flag set to true and
            // saved; a failure in that path returns an empty list.
            xml = new InpXml(hfile, false);
            if (!xml.IsOk)
            {
                try
                {
                    File.Delete(hfile);
                    xml = new InpXml(hfile, true);
                    if (!xml.IsOk)
                        return newitems;
                    xml.Save();
                }
                catch
                {
                    IsOk = false;
                    loadTask = null;
                    return newitems;
                }
            }

            IsOk = true;
            var delitems = new List<XmlElement>();
            // Nodes that don't parse into a valid item are collected and removed from the XML
            // after the loop, and the file is saved only when at least one was removed.
            foreach (XmlElement node in xml.getNodes())
            {
                var item = new HistoryItem(node);
                if(item.IsOk)
                {
                    newitems.Add(item);
                }
                else
                {
                    delitems.Add(node);
                }
                item.positionChanged = addItemWithSave;
            }

            xml.removeNodes(delitems);
            if (delitems.Count > 0)
            {
                Save();
            }
 
            // Items are added only after the XML cleanup; each Add raises CollectionChanged, which
            // fills hashTable.
            foreach (var item in newitems)
            {
                Items.Add(item);
            }
            return newitems;
        }

        public HistoryItem getItem(string file)
        {
            loadTask?.Wait();

            HistoryItem item = findByPath(file, false);
            if (item == null)
            {
                // On a miss the record is read through Adapter. Its error goes to LastError and
                // null is returned, and the record is disposed on every path out.
                RecordInfo rec = Adapter.getRecord(file);
                if (!rec.IsOk)
                {
                    LastError = rec.error;
                    rec.Dispose();
                    return null;
                }
                XmlElement newnode = xml.addInp(rec.record.bookLine, false);
                if (newnode == null)
                {
                    rec.Dispose();
                    return null;
                }
                item = new HistoryItem(newnode);
                item.IsExists = rec.FileRecord.ExistsOnDisk;
                // New entries go to index 0, so the newest is listed first.
                Items.Insert(0, item);
                rec.Dispose();
            }
            // The hook is set on both found and new items, so a position change re-inserts the
            // item if needed and saves.
            item.positionChanged = addItemWithSave;
            return item;
        }

        /// <summary>
        /// With store false this only looks the record up and returns null if it is missing. Unlike
        /// getItem(string), it neither sets positionChanged nor saves.
        /// </summary>
        public HistoryItem getItem(RecordBase record, bool store)
        {
            if (record == null)
                return null;

            loadTask?.Wait();

            HistoryItem historyItem = findByPath(record.FullFileName, false);
            if (historyItem == null && store)
            {
                XmlElement newItemNode = xml.addInp(record.bookLine, false);
                if (newItemNode == null)
                {
                    return null;
                }
                historyItem = new HistoryItem(newItemNode);
                historyItem.IsExists = true;
                Items.Insert(0, historyItem);
            }
            return historyItem;
        }

        /// <summary>
        /// The item is inserted at pos, index 0 by default, only if it is not already listed, but
        /// the file is saved in every case. DoEvents gives the host a chance to run pending work.
        /// </summary>
        private void addItemWithSave(HistoryItem item, int pos = 0)
        {
            if(!Items.Contains(item))
            {
                Items.Insert(pos, item);
                DoEvents?.Invoke();
            }
            Save();
        }

        /// <summary>
        /// Setting LoadThread makes a running verify loop stop early. Once that task finishes, the
        /// flag is cleared and a new pass starts unless the program is closing, in which case the
        /// old task is returned.
        /// </summary>
        public Task Verify()
        {
            LoadThread = true;
            checkTask?.Wait();
            LoadThread = false;
            if (CloseProgramm)
                return checkTask;

            checkTask = Task.Factory.StartNew(verify);
      
            return checkTask;
        }

        public HistoryItem findByPath(string path, bool store = false)
        {
            if (String.IsNullOrEmpty(path))
                return null;

            loadTask?.Wait();
            // The path is normalized the same way as the hashTable keys.
            path = path.CorrectSlash().ToLower();

            HistoryItem item;
            if (hashTable.TryGetValue(path, out item))
            return item;

            return null;
        }

        public void removeItems(IEnumerable items, bool cansave)
        {
            // Removing each item from Items also drops its key from hashTable through the change
            // handler. With cansave false, callers can batch removals and save once.
            foreach (HistoryItem item in items)
            {
                item.remove();
                Items.Remove(item);
            }
            if (cansave)
            {
                Save();
            }
        }

        public void remove(HistoryItem item, bool cansave)
        {
            removeItems(new object[] { item }, cansave);
        }

        public void Save()
        {
            xml.Save();
        }


        public void SortSave(IEnumerable<HistoryItem> vieworder)
        {
            // The order of vieworder becomes the node order in the file; items missing from it are
            // dropped from it.
            List<XmlElement> items = new List<XmlElement>(vieworder.Select(it => it.node));
            xml.replaceXml(items);
        }

        public void unselectAll()
        {
            foreach (HistoryItem item in Items)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Works on a copy of Items, so changes made elsewhere during the pass don't break the
        /// loop. Any exception ends the pass silently, and the cache is disposed afterwards.
        /// </summary>
        private void verify()
        {
            ZipSimpleCache cache = new ZipSimpleCache();

            Stopwatch sw1 = Stopwatch.StartNew();
            try
            {
                List<HistoryItem> newItems = new List<HistoryItem>(Items);
                foreach (HistoryItem item in newItems)
                {
                    if (CloseProgramm || LoadThread)
                        break;
                    item.IsExists = cache.CheckExists(item.filePath);
                }
            }
            catch (Exception) {}
            cache.Dispose();
            sw1.Stop();
        }
    }
}
