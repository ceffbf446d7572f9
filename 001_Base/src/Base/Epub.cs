using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Xml.Linq;
using Base.EpubSharp;
using Base.EpubSharp.Prototype;
using Base.EpubSharp.Readers;

namespace Base
{
    /// <summary>
    /// EPUB books: their record, their preview and their reader, which shows the book unpacked as
    /// one page in a Windows Forms web browser, with the colour and font schemes in its menu. The
    /// position read is kept in the book's history item, and reading resumes there.
    /// </summary>
    public class Epub : UserControl, IReader
    {
        System.Windows.Forms.WebBrowser browser;
        readonly WebEvents events = new();
        ColorShemes colors;
        FontShemes fonts;

        public Epub() => events.ExtOnScroll = () => { if (readerInfo?.history != null) readerInfo.history.Page = browser.Document.Body.ScrollTop; };

        public ReaderInfo readerInfo { get; private set; }

        /// <summary>The page that the browser shows: the book's spine made one HTML file.</summary>
        public string page { get; private set; }

        /// <summary>
        /// Fills the record from the EPUB's metadata: authors, title, genres, language, date,
        /// publisher and size.
        /// </summary>
        public static RecordInfo setRecord(RecordInfo info) =>
            info.Fill(RecOpt.book | RecOpt.trynested, (frec, record) =>
            {
                using Stream stream = frec.bookStream;
                var meta = new EpubMeta(stream, frec.bookName);
                // "First Middle Last" is kept as "Last,First Middle,:".
                record.bookWriter(RecordProperty.author, string.Concat(meta.book.Authors.ConvertAll(a =>
                {
                    int space = a.LastIndexOf(' ');
                    return space < 0 ? a + ",,:" : a.Substring(space + 1) + "," + a.Substring(0, space) + ",:";
                })));
                record.bookWriter(RecordProperty.title, meta.title);
                record.bookWriter(RecordProperty.genre, meta.genre);
                record.bookWriter(RecordProperty.lang, meta.language);
                record.bookWriter(RecordProperty.date, meta.date);
                record.bookWriter(RecordProperty.publisher, meta.publisher);
            });

        public static PreviewBase getPreview(ref string file, Stream stream) => new EpubPreview.EpubPreview2(file, stream);

        /// <summary>
        /// Unpacks the book, as FileRec finds it, into a folder of its own under the temporary
        /// folder, and makes its page there.
        /// </summary>
        public bool Load(ReaderInfo info)
        {
            readerInfo = info;
            try
            {
                var frec = new FileRec(info.file, RecOpt.book | RecOpt.trynested);
                if (frec.bookStream == null)
                {
                    info.error = "не удалось открыть файл:\r\n" + frec.fullName;
                    return false;
                }
                string folder = Path.Combine(config.TempDir, Path.GetRandomFileName());
                using Stream stream = frec.bookStream;
                var book = EpubReader.ReadBookMeta(stream);
                stream.Position = 0;
                using (var zip = new ZipArchive(stream))
                    zip.ExtractToDirectory(folder);
                string file = Path.Combine(folder, "book.html");
                File.WriteAllText(file, Page(folder, book.Content).ToString(), Encoding.UTF8);
                page = file;
            }
            catch (Exception ex)
            {
                info.error = ex.Message;
                return false;
            }
            info.history?.readBegin();
            show();
            return true;
        }

        /// <summary>The HTML elements that have no end tag.</summary>
        static readonly string[] voidElements = { "area", "base", "br", "col", "hr", "img", "input", "link", "meta", "param" };

        /// <summary>
        /// The spine's documents one after another as one page: their styles in its head and their
        /// bodies in its body, their paths made relative to the book's folder. The page tells
        /// WebEvents when it scrolls.
        /// </summary>
        static XElement Page(string folder, EpubContent spine)
        {
            XNamespace xhtml = "http://www.w3.org/1999/xhtml";
            var head = new XElement(xhtml + "head", new XElement(xhtml + "script", "window.onscroll = function () { window.external.OnScroll(); };"));
            var body = new XElement(xhtml + "body");
            foreach (string path in spine)
            {
                var html = XDocument.Load(Path.Combine(folder, path)).Root;
                string dir = path.Substring(0, path.LastIndexOf('/') + 1);
                foreach (var link in html.Descendants().Attributes().Where(a => a.Name.LocalName is "src" or "href" && !a.Value.StartsWith("#") && !a.Value.Contains(":")))
                    link.Value = dir + link.Value;
                foreach (var style in html.Elements().Where(e => e.Name.LocalName == "head").Elements().Where(e => e.Name.LocalName is "link" or "style"))
                    if (!head.Elements().Any(e => XNode.DeepEquals(e, style)))
                        head.Add(style);
                var chapter = html.Elements().FirstOrDefault(e => e.Name.LocalName == "body");
                body.Add(new XElement(xhtml + "div", chapter?.Attributes(), chapter?.Nodes()));
            }
            var document = new XElement(xhtml + "html", head, body);
            // An HTML parser reads <div/> as an open tag: only void elements stay empty.
            foreach (var empty in document.Descendants().Where(e => e.IsEmpty && !voidElements.Contains(e.Name.LocalName)).ToList())
                empty.Value = "";
            return document;
        }

        /// <summary>The browser is made when the control is put in the book window.</summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            browser = new System.Windows.Forms.WebBrowser { ObjectForScripting = events, ScriptErrorsSuppressed = true };
            browser.DocumentCompleted += DocumentCompleted;
            Content = new WindowsFormsHost { Child = browser };
            show();
        }

        /// <summary>The browser shows the page once both are there, whichever comes first.</summary>
        void show()
        {
            if (browser != null && page != null)
                browser.Navigate(page);
        }

        /// <summary>
        /// Once the page is shown, the menu offers the colour and font schemes, the current ones are
        /// applied, and reading goes back to where it stopped.
        /// </summary>
        void DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            if (colors == null)
            {
                colors = new ColorShemes(browser.Document.DomDocument as mshtml.HTMLDocument, readerInfo.config) { shemaChanged = setColors };
                fonts = new FontShemes(readerInfo.config) { shemaChanged = setFont };
                ContextMenu = new ContextMenu { ItemsSource = new[] { ShemeMenu("Colours", colors), ShemeMenu("Font", fonts) } };
            }
            browser.Document.ContextMenuShowing += (s, a) => { a.ReturnValue = false; ContextMenu.IsOpen = true; };
            setColors(colors.current);
            setFont(fonts.current);
            browser.Document.Window.ScrollTo(0, readerInfo.history?.Page ?? 0);
        }

        void setColors(ColorShema shema)
        {
            browser.Document.BackColor = System.Drawing.ColorTranslator.FromHtml(shema.bkgColor);
            browser.Document.ForeColor = System.Drawing.ColorTranslator.FromHtml(shema.foreColor);
        }

        /// <summary>"default" leaves the book's own font.</summary>
        void setFont(FontShema shema) => browser.Document.Body.Style = shema.fontName == "default" ? "" : "font-family:" + shema.fontName;

        /// <summary>A menu of schemes by their names, the chosen one checked.</summary>
        static MenuItem ShemeMenu(string header, System.Collections.IEnumerable shemes)
        {
            var style = new Style(typeof(MenuItem));
            style.Setters.Add(new Setter(MenuItem.HeaderProperty, new Binding("DisplayName")));
            style.Setters.Add(new Setter(MenuItem.IsCheckableProperty, true));
            style.Setters.Add(new Setter(MenuItem.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
            return new MenuItem { Header = header, ItemsSource = shemes, ItemContainerStyle = style };
        }
    }
}
