using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Base.FB2Library.HeaderItems;

namespace Base
{
    /// <summary>What Adapter.getReader gives for a book that has a reader, which the book window shows.</summary>
    public interface IReader
    {
        ReaderInfo readerInfo { get; }

        /// <summary>Opens the book; on failure it gives false with info.error set.</summary>
        bool Load(ReaderInfo info);
    }

    /// <summary>
    /// The reader of FB2, RTF and TXT books, shown in BookInWindow: a FlowDocumentReader over the
    /// book's FlowDocument, with a busy notice while it loads. The page read is kept in the book's
    /// history item, and reading resumes there.
    /// </summary>
    public class FlowBase : UserControl, IReader
    {
        public readonly FlowDocumentReader reader = new();
        protected readonly TextBlock busyFlash = new() { Text = "...", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
        /// <summary>Where a note is shown when its link's pop-up opens.</summary>
        protected readonly FlowDocument noteViewer = new();
        protected readonly FlowDocumentScrollViewer noteScrollViewer;

        public FlowBase()
        {
            reader.Document = Flow;
            noteScrollViewer = new FlowDocumentScrollViewer { Document = noteViewer, MaxWidth = 500, MaxHeight = 300, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            var grid = new Grid();
            grid.Children.Add(reader);
            grid.Children.Add(busyFlash);
            Content = grid;
        }

        public ReaderInfo readerInfo { get; private set; }
        public FlowDocument Flow { get; } = new();
        public ObservableCollection<object> SectionList { get; protected set; } = new();
        protected Section mainTitle;
        /// <summary>The elements of the book by their FB2 ids, which links point at.</summary>
        protected Dictionary<string, object> IDs { get; } = new();
        /// <summary>The book's images by their references.</summary>
        public Dictionary<string, object> ImagesDict { get; } = new();
        public bool IsParsing { get; protected set; }
        /// <summary>Whether a tool of the reader is open, which keeps Escape and Ctrl+Enter for it.</summary>
        public bool IsToolOpen { get; set; }
        /// <summary>The page to go to once the book is loaded.</summary>
        protected int taskSetPage;
        public double FlowFontSize => Flow.FontSize;
        protected Brush schemeBkg => Flow.Background;
        protected Brush schemeFrg => Flow.Foreground;

        public virtual bool Load(ReaderInfo info) => false;

        /// <summary>Takes the reader's settings and history item; a reader is loaded once.</summary>
        protected bool preLoad(ReaderInfo info)
        {
            readerInfo = info;
            return info != null;
        }

        /// <summary>Goes to the page that reading stopped at and keeps the pages read from then on.</summary>
        protected void LoadCompleted()
        {
            busyFlash.Visibility = Visibility.Collapsed;
            if (taskSetPage > 0)
                NavigationCommands.GoToPage.Execute(taskSetPage, reader);
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(FlowDocumentReader.PageNumberProperty, typeof(FlowDocumentReader))
                .AddValueChanged(reader, (s, e) => pageNumberChanged(reader.PageNumber));
        }

        protected void pageNumberChanged(int page)
        {
            if (readerInfo?.history != null)
                readerInfo.history.Page = page;
        }

        public void Clear()
        {
            Flow.Blocks.Clear();
            IDs.Clear();
            ImagesDict.Clear();
            SectionList.Clear();
        }

        protected void focus() => reader.Focus();

        /// <summary>Shows the link's target, which was brought into view, on its page.</summary>
        protected void Navigate(Hyperlink link) => link.BringIntoView();

        /// <summary>An image is shown alone in a window on a double click.</summary>
        protected virtual void imageDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && (sender as Viewbox)?.Child is Border { Child: Image { Source: System.Windows.Media.Imaging.BitmapSource bmp } })
                AppUtilities.showImage(bmp);
        }

        /// <summary>The first author as "First Middle Last".</summary>
        protected string FirstAuthorToString(IEnumerable<AuthorItem> authors)
        {
            var a = authors?.FirstOrDefault();
            return a == null ? null : string.Join(" ", new[] { a.FirstName, a.MiddleName, a.LastName }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }
}
