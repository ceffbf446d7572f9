// Stand-in for the FB2 object model that FlowFb2 walks (Base.FB2Library). No registry serves it;
// it is written from its callers: it reads an FB2 document (FictionBook 2) into bodies, sections,
// titles, epigraphs, paragraphs with styles and links, images, poems, citations and tables, the
// title info with its cover, and the binary images.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Base.FB2Library.Elements;
using Base.FB2Library.Elements.Poem;
using Base.FB2Library.Elements.Table;
using Base.FB2Library.HeaderItems;

namespace Base.FB2Library
{
    public class FB2File
    {
        public ItemTitleInfo TitleInfo { get; private set; }
        public ItemPublishInfo PublishInfo { get; private set; }
        public List<BodyItem> Bodies { get; } = new();
        /// <summary>The first body, the book's text; the others hold its notes.</summary>
        public BodyItem MainBody => Bodies.FirstOrDefault() ?? new BodyItem();
        public Dictionary<string, BinaryItem> Images { get; } = new();
        public long StreamSize { get; set; }

        /// <summary>Reads the document; with headerOnly, only the description.</summary>
        public void Load(XDocument document, bool headerOnly)
        {
            var root = document.Root;
            var description = root.Child("description");
            TitleInfo = ItemTitleInfo.Read(description?.Child("title-info"));
            PublishInfo = ItemPublishInfo.Read(description?.Child("publish-info"));
            if (headerOnly)
                return;
            foreach (var body in root.Children("body"))
                Bodies.Add(BodyItem.Read(body));
            foreach (var binary in root.Children("binary"))
            {
                string id = (string)binary.Attribute("id");
                if (id == null)
                    continue;
                try { Images["#" + id] = new BinaryItem { BinaryData = Convert.FromBase64String(binary.Value) }; }
                catch (FormatException) { }
            }
        }
    }

    public class BinaryItem
    {
        public byte[] BinaryData { get; set; }
    }

    /// <summary>Reading helpers: FB2 elements are matched by their local names.</summary>
    internal static class Xml
    {
        public static XElement Child(this XElement e, string name) => e?.Elements().FirstOrDefault(c => c.Name.LocalName == name);
        public static IEnumerable<XElement> Children(this XElement e, string name) => e?.Elements().Where(c => c.Name.LocalName == name) ?? Enumerable.Empty<XElement>();
        public static string Text(this XElement e, string name) => e.Child(name)?.Value.Trim();
        public static string Id(this XElement e) => (string)e.Attribute("id");
        /// <summary>An image's reference, "#id", from its xlink:href or l:href.</summary>
        public static string Href(this XElement e) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == "href")?.Value;
    }
}

namespace Base.FB2Library.Elements
{
    public interface IFb2TextItem { }

    public enum TextStyles { Normal, Strong, Emphasis, Code, Sub, Sup, Strikethrough }

    /// <summary>An inline element of a paragraph.</summary>
    public abstract class StyleType
    {
        /// <summary>The inline elements of an element that holds text.</summary>
        internal static List<StyleType> ReadInline(XElement e, TextStyles style)
        {
            var list = new List<StyleType>();
            foreach (var node in e.Nodes())
            {
                if (node is XText text)
                    list.Add(new SimpleText { Text = text.Value, Style = style });
                else if (node is XElement child)
                {
                    switch (child.Name.LocalName)
                    {
                        case "image": list.Add(new InlineImageItem { Ref = child.Href() }); break;
                        case "a": list.Add(new InternalLinkItem { HRef = child.Href(), LinkText = new SimpleText { Style = style, Children = ReadInline(child, style) } }); break;
                        default: list.Add(new SimpleText { Style = StyleOf(child.Name.LocalName, style), Children = ReadInline(child, StyleOf(child.Name.LocalName, style)) }); break;
                    }
                }
            }
            return list;
        }

        static TextStyles StyleOf(string name, TextStyles outer) => name switch
        {
            "strong" => TextStyles.Strong,
            "emphasis" => TextStyles.Emphasis,
            "code" => TextStyles.Code,
            "sub" => TextStyles.Sub,
            "sup" => TextStyles.Sup,
            "strikethrough" => TextStyles.Strikethrough,
            _ => outer,
        };
    }

    public class SimpleText : StyleType
    {
        public string Text { get; set; }
        public TextStyles Style { get; set; }
        public List<StyleType> Children { get; set; } = new();

        public override string ToString() => Text + string.Concat(Children);
    }

    public class InlineImageItem : StyleType
    {
        public string Ref { get; set; }
    }

    /// <summary>A link, to a note of the book ("#id") or outside it.</summary>
    public class InternalLinkItem : StyleType
    {
        public string HRef { get; set; }
        public SimpleText LinkText { get; set; }
        /// <summary>Set once the link was found to point at a note.</summary>
        public bool IsNote { get; set; }

        public override string ToString() => LinkText?.ToString();
    }

    public class ParagraphItem : IFb2TextItem
    {
        public string ID { get; set; }
        public List<StyleType> ParagraphData { get; set; } = new();

        internal static T Read<T>(XElement e) where T : ParagraphItem, new() =>
            new() { ID = e.Id(), ParagraphData = StyleType.ReadInline(e, TextStyles.Normal) };

        public override string ToString() => string.Concat(ParagraphData);
    }

    public class SubTitleItem : ParagraphItem { }

    public class TextAuthorItem : ParagraphItem { }

    public class EmptyLineItem : IFb2TextItem { }

    public class ImageItem : IFb2TextItem
    {
        public string ID { get; set; }
        public string Ref { get; set; }
    }

    public class TitleItem
    {
        public List<IFb2TextItem> TitleData { get; set; } = new();
        /// <summary>What the title is shown as, set by the reader.</summary>
        public object VisualOwner { get; set; }

        public override string ToString() => string.Join(" ", TitleData.OfType<ParagraphItem>());
    }

    public class EpigraphItem
    {
        public string ID { get; set; }
        public List<IFb2TextItem> EpigraphData { get; set; } = new();
        public List<IFb2TextItem> TextAuthors { get; set; } = new();
    }

    public class CiteItem : IFb2TextItem
    {
        public string ID { get; set; }
        public List<IFb2TextItem> CiteData { get; set; } = new();
        public List<ParagraphItem> TextAuthors { get; set; } = new();
    }

    public class SectionItem : IFb2TextItem
    {
        public string ID { get; set; }
        public TitleItem Title { get; set; }
        public List<EpigraphItem> Epigraphs { get; set; } = new();
        public List<IFb2TextItem> Content { get; set; } = new();
        public IEnumerable<SectionItem> SubSections => Content.OfType<SectionItem>();

        /// <summary>A section is listed in the contents by its title.</summary>
        public override string ToString() => Title?.ToString() ?? "";
    }

    public class BodyItem
    {
        public ImageItem ImageName { get; set; }
        public TitleItem Title { get; set; }
        public List<EpigraphItem> Epigraphs { get; set; } = new();
        public List<SectionItem> Sections { get; set; } = new();

        internal static BodyItem Read(XElement e) => new()
        {
            ImageName = e.Child("image") is XElement image ? new ImageItem { ID = image.Id(), Ref = image.Href() } : null,
            Title = Content.Title(e.Child("title")),
            Epigraphs = e.Children("epigraph").Select(Content.Epigraph).ToList(),
            Sections = e.Children("section").Select(Content.Section).ToList(),
        };
    }

    /// <summary>Reads the block elements of sections, titles, epigraphs, poems and cites.</summary>
    internal static class Content
    {
        public static List<IFb2TextItem> Read(XElement e, params string[] skip)
        {
            var list = new List<IFb2TextItem>();
            foreach (var child in e.Elements().Where(c => !skip.Contains(c.Name.LocalName)))
            {
                IFb2TextItem item = child.Name.LocalName switch
                {
                    "p" => ParagraphItem.Read<ParagraphItem>(child),
                    "subtitle" => ParagraphItem.Read<SubTitleItem>(child),
                    "text-author" => ParagraphItem.Read<TextAuthorItem>(child),
                    "empty-line" => new EmptyLineItem(),
                    "image" => new ImageItem { ID = child.Id(), Ref = child.Href() },
                    "section" => Section(child),
                    "poem" => PoemItem.Read(child),
                    "cite" => Cite(child),
                    "table" => TableItem.Read(child),
                    _ => null,
                };
                if (item != null)
                    list.Add(item);
            }
            return list;
        }

        public static TitleItem Title(XElement e) => e == null ? null : new TitleItem { TitleData = Read(e) };

        public static EpigraphItem Epigraph(XElement e) => new()
        {
            ID = e.Id(),
            EpigraphData = Read(e, "text-author"),
            TextAuthors = e.Children("text-author").Select(ParagraphItem.Read<TextAuthorItem>).Cast<IFb2TextItem>().ToList(),
        };

        public static SectionItem Section(XElement e) => new()
        {
            ID = e.Id(),
            Title = Title(e.Child("title")),
            Epigraphs = e.Children("epigraph").Select(Epigraph).ToList(),
            Content = Read(e, "title", "epigraph"),
        };

        static CiteItem Cite(XElement e) => new()
        {
            ID = e.Id(),
            CiteData = Read(e, "text-author"),
            TextAuthors = e.Children("text-author").Select(ParagraphItem.Read<TextAuthorItem>).Cast<ParagraphItem>().ToList(),
        };
    }
}

namespace Base.FB2Library.Elements.Poem
{
    public class VPoemParagraph : ParagraphItem { }

    public class StanzaItem : IFb2TextItem
    {
        public ParagraphItem SubTitle { get; set; }
        public List<VPoemParagraph> Lines { get; set; } = new();
    }

    public class PoemItem : IFb2TextItem
    {
        public string ID { get; set; }
        public TitleItem Title { get; set; }
        public List<EpigraphItem> Epigraphs { get; set; } = new();
        public List<IFb2TextItem> Content { get; set; } = new();
        public List<TextAuthorItem> Authors { get; set; } = new();

        internal static PoemItem Read(XElement e) => new()
        {
            ID = e.Id(),
            Title = Elements.Content.Title(e.Child("title")),
            Epigraphs = e.Children("epigraph").Select(Elements.Content.Epigraph).ToList(),
            Content = e.Children("stanza").Select(s => (IFb2TextItem)new StanzaItem
            {
                SubTitle = s.Child("subtitle") is XElement sub ? ParagraphItem.Read<SubTitleItem>(sub) : null,
                Lines = s.Children("v").Select(ParagraphItem.Read<VPoemParagraph>).ToList(),
            }).ToList(),
            Authors = e.Children("text-author").Select(ParagraphItem.Read<TextAuthorItem>).ToList(),
        };
    }
}

namespace Base.FB2Library.Elements.Table
{
    public enum TableAlignmentsEnum { Left, Center, Right }

    public interface ICellElement
    {
        TableAlignmentsEnum Align { get; }
        int? ColSpan { get; }
        int? RowSpan { get; }
    }

    /// <summary>A data cell (td).</summary>
    public class BaseCellElement : ParagraphItem, ICellElement
    {
        public TableAlignmentsEnum Align { get; set; }
        public int? ColSpan { get; set; }
        public int? RowSpan { get; set; }
    }

    /// <summary>A heading cell (th).</summary>
    public class TableHeadingItem : BaseCellElement { }

    public class TableRowItem
    {
        public List<ICellElement> Cells { get; set; } = new();
    }

    public class TableItem : IFb2TextItem
    {
        public List<TableRowItem> Rows { get; set; } = new();

        internal static TableItem Read(XElement e) => new()
        {
            Rows = e.Children("tr").Select(tr => new TableRowItem
            {
                Cells = tr.Elements().Where(c => c.Name.LocalName is "td" or "th").Select(c =>
                {
                    var cell = c.Name.LocalName == "th" ? ParagraphItem.Read<TableHeadingItem>(c) : ParagraphItem.Read<BaseCellElement>(c);
                    cell.Align = (string)c.Attribute("align") switch { "center" => TableAlignmentsEnum.Center, "right" => TableAlignmentsEnum.Right, _ => TableAlignmentsEnum.Left };
                    cell.ColSpan = int.TryParse((string)c.Attribute("colspan"), out int cs) ? cs : null;
                    cell.RowSpan = int.TryParse((string)c.Attribute("rowspan"), out int rs) ? rs : null;
                    return (ICellElement)cell;
                }).ToList(),
            }).ToList(),
        };
    }
}

namespace Base.FB2Library.HeaderItems
{
    public class AuthorItem
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
    }

    public class SequenceInfoItem
    {
        public string Name { get; set; }
        public int? Number { get; set; }
    }

    public class TextFieldType
    {
        public string Text { get; set; }
    }

    public class AnnotationItem
    {
        public List<IFb2TextItem> Content { get; set; } = new();
    }

    public class CoverPage
    {
        public List<InlineImageItem> CoverpageImages { get; set; } = new();

        public bool HasImages() => CoverpageImages.Count > 0;
    }

    public class ItemTitleInfo
    {
        public List<string> Genres { get; set; } = new();
        public List<AuthorItem> BookAuthors { get; set; } = new();
        public TextFieldType BookTitle { get; set; }
        public AnnotationItem Annotation { get; set; }
        public string BookDate { get; set; }
        public CoverPage Cover { get; set; }
        public string Language { get; set; }
        public List<SequenceInfoItem> Sequences { get; set; } = new();

        internal static ItemTitleInfo Read(XElement e) => e == null ? null : new()
        {
            Genres = e.Children("genre").Select(g => g.Value.Trim()).ToList(),
            BookAuthors = e.Children("author").Select(a => new AuthorItem
            {
                FirstName = a.Text("first-name"),
                MiddleName = a.Text("middle-name"),
                LastName = a.Text("last-name"),
            }).ToList(),
            BookTitle = e.Child("book-title") is XElement title ? new TextFieldType { Text = title.Value.Trim() } : null,
            Annotation = e.Child("annotation") is XElement anno ? new AnnotationItem { Content = Elements.Content.Read(anno) } : null,
            BookDate = e.Child("date") is XElement date ? ((string)date.Attribute("value") ?? date.Value.Trim()) : null,
            Cover = e.Child("coverpage") is XElement cover ? new CoverPage { CoverpageImages = cover.Children("image").Select(i => new InlineImageItem { Ref = i.Href() }).ToList() } : null,
            Language = e.Text("lang"),
            Sequences = e.Children("sequence").Select(s => new SequenceInfoItem
            {
                Name = (string)s.Attribute("name"),
                Number = int.TryParse((string)s.Attribute("number"), out int n) ? n : null,
            }).ToList(),
        };
    }

    public class ItemPublishInfo
    {
        public string Publisher { get; set; }
        public string City { get; set; }
        public string Year { get; set; }

        internal static ItemPublishInfo Read(XElement e) => e == null ? null : new()
        {
            Publisher = e.Text("publisher"),
            City = e.Text("city"),
            Year = e.Text("year"),
        };
    }
}
