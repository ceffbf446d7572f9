using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Base
{
    /// <summary>
    /// One book of the history: its node in the history file, holding the book's INP line and the
    /// page that reading stopped at.
    /// </summary>
    public class HistoryItem : INotifyPropertyChanged
    {
        bool isExists = true;
        bool isSelected;
        bool suspended;

        public HistoryItem(XmlElement node)
        {
            this.node = node;
            record = new RecordBase(node.InnerText);
            filePath = record.FullFileName;
            IsOk = !string.IsNullOrEmpty(filePath);
        }

        public XmlElement node { get; }

        /// <summary>The book's record, read from its line.</summary>
        public RecordBase record { get; }

        public string filePath { get; }

        /// <summary>Whether the node holds a book's line.</summary>
        public bool IsOk { get; }

        /// <summary>Told when the item moves to a position in the history, which then saves it.</summary>
        public Action<HistoryItem, int> positionChanged;

        /// <summary>Whether the book's file was found at the last check.</summary>
        public bool IsExists { get => isExists; set { isExists = value; OnChanged(); } }

        public bool IsSelected { get => isSelected; set { isSelected = value; OnChanged(); } }

        /// <summary>The page that reading stopped at; while suspended, changes are not kept.</summary>
        public int Page
        {
            get => int.TryParse(node.GetAttribute("page"), out int page) ? page : 0;
            set { if (!suspended) node.SetAttribute("page", value.ToString()); }
        }

        public void Suspend() => suspended = true;

        public void Resume() => suspended = false;

        /// <summary>Reading the book puts it first in the history.</summary>
        public void readBegin()
        {
            var parent = node.ParentNode;
            if (parent != null && parent.FirstChild != node)
                parent.PrependChild(node);
            positionChanged?.Invoke(this, 0);
        }

        /// <summary>Takes the node out of the history file.</summary>
        public void remove() => node.ParentNode?.RemoveChild(node);

        public event PropertyChangedEventHandler PropertyChanged;

        void OnChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
