/*
 * Reads an epub zip into an EpubBook. Read finds the OPF through container.xml, fills the title,
 * authors and Dublin Core metadata, picks the cover, and builds the spine by joining the spine's
 * itemrefs to the manifest items. ReadBookMeta stops there. ReadForPreview goes on to load the
 * cover bytes, the image files and a table of contents, taken from the NCX when there is one and
 * from the nav document otherwise. Every manifest href passes through Resolve, and Xml and Bytes
 * read entries from the one open archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Base.EpubSharp.Readers
{
    /// <summary>
    /// Reads an epub, a zip holding META-INF/container.xml, which names the package document (OPF)
    /// with the metadata, the manifest of files and the table of contents (NCX or nav).
    /// </summary>
    public static class EpubReader
    {
        /// <summary>The title, authors, OPF metadata and spine.</summary>
        public static EpubBook ReadBookMeta(Stream stream)
        {
            // The true leaves the caller's stream open, so it can be rewound and read again after
            // the metadata, as Epub.Load does to unpack the book.
            using var zip = new ZipArchive(stream, ZipArchiveMode.Read, true);
            return Read(zip, false);
        }

        /// <summary>
        /// Adds the cover, the images and the table of contents. Without a stream the file at path
        /// is read. On failure it gives null, and path holds the LOADSTATUS name or the error.
        /// </summary>
        public static EpubBook ReadForPreview(ref string path, Stream stream)
        {
            try
            {
                // A missing file with no stream is the only case reported by its LOADSTATUS name.
                // A bad zip, a missing container.xml or a malformed OPF ends in the catch with the
                // exception's message.
                if (stream == null && !File.Exists(path))
                {
                    path = nameof(LOADSTATUS.file_not_found);
                    return null;
                }
                using var source = stream ?? File.OpenRead(path);
                // leaveOpen is true only when the caller gave the stream.
                using var zip = new ZipArchive(source, ZipArchiveMode.Read, stream != null);
                return Read(zip, true);
            }
            catch (Exception e)
            {
                path = e.Message;
                return null;
            }
        }

        static XNamespace dc = "http://purl.org/dc/elements/1.1/";

        static XDocument Xml(ZipArchive zip, string path)
        {
            // A missing entry throws a FileNotFoundException naming the path. ReadForPreview turns
            // it into path's text, and ReadBookMeta lets it through.
            var entry = zip.GetEntry(path) ?? throw new FileNotFoundException(path);
            using var s = entry.Open();
            return XDocument.Load(s);
        }

        static byte[] Bytes(ZipArchive zip, string path)
        {
            // A missing entry gives null rather than throwing, so callers can skip it or put
            // something in its place.
            var entry = zip.GetEntry(path);
            if (entry == null) return null;
            using var s = entry.Open();
            var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>A manifest href made a path inside the zip, relative to the folder of the OPF.</summary>
        static string Resolve(string folder, string href)
        {
            // Example: folder "OEBPS/text" and href "../img/a%20b.png#x" give parts [OEBPS, text].
            // The ".." drops "text", and the result is "OEBPS/img/a b.png". The fragment is cut
            // before unescaping, and a ".." at the root is ignored.
            var parts = new List<string>(folder.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (var part in Uri.UnescapeDataString(href.Split('#')[0]).Split('/'))
            {
                if (part == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); }
                else if (part != "." && part != "") parts.Add(part);
            }
            return string.Join("/", parts);
        }

        static EpubBook Read(ZipArchive zip, bool preview)
        {
            var container = Xml(zip, "META-INF/container.xml");
            // First throws when no rootfile exists, and only the first rootfile is used.
            string opfPath = container.Descendants().First(e => e.Name.LocalName == "rootfile").Attribute("full-path").Value;
            // An OPF at the zip's root gives an empty folder, so hrefs resolve from the root.
            string folder = opfPath.Contains("/") ? opfPath.Substring(0, opfPath.LastIndexOf('/')) : "";
            var opf = Xml(zip, opfPath).Root;
            var metadata = opf.Elements().First(e => e.Name.LocalName == "metadata");
            // Only dc elements directly under metadata count, trimmed and in document order, with
            // blank ones dropped.
            List<string> Values(string name) => metadata.Elements(dc + name).Select(e => e.Value.Trim()).Where(v => v != "").ToList();

            var book = new EpubBook
            {
                Title = Values("title").FirstOrDefault(),
                Authors = Values("creator"),
            };
            var meta = book.Format.Opf.Metadata;
            meta.Publishers = Values("publisher");
            meta.Dates = Values("date").Select(d => new Format.OpfMetadataDate { Text = d }).ToList();
            meta.Languages = Values("language");
            meta.Types = Values("type");
            meta.Subjects = Values("subject");
            meta.Descriptions = Values("description");

            var items = opf.Descendants().Where(e => e.Name.LocalName == "item").ToList();
            string coverId = metadata.Elements().FirstOrDefault(e => e.Name.LocalName == "meta" && (string)e.Attribute("name") == "cover")?.Attribute("content")?.Value;
            // An EPUB 3 item marked cover-image wins over the item named by the EPUB 2 meta
            // name="cover".
            var cover = items.FirstOrDefault(i => ((string)i.Attribute("properties"))?.Split(' ').Contains("cover-image") == true)
                        ?? items.FirstOrDefault(i => (string)i.Attribute("id") == coverId);
            if (cover != null)
                book.Format.Opf.CoverPath = Resolve(folder, (string)cover.Attribute("href"));
            // Join keeps the itemrefs' reading order. An idref that matches no item is dropped.
            book.Content.AddRange(opf.Descendants().Where(e => e.Name.LocalName == "itemref")
                .Join(items, r => (string)r.Attribute("idref"), i => (string)i.Attribute("id"), (r, i) => Resolve(folder, (string)i.Attribute("href"))));
            if (!preview)
                return book;

            // A cover listed in the manifest but absent from the zip gives an empty array, not
            // null.
            if (cover != null)
                book.CoverImage = Bytes(zip, book.Format.Opf.CoverPath) ?? new byte[0];
            foreach (var item in items.Where(i => ((string)i.Attribute("media-type"))?.StartsWith("image/") == true))
            {
                string path = Resolve(folder, (string)item.Attribute("href"));
                var content = Bytes(zip, path);
                if (content != null)
                    book.Resources.Images.Add(new EpubByteFile { FileName = path, Content = content });
            }

            // The NCX is found through the spine's toc attribute, then by its media type. A nav
            // document is read only when there is no NCX.
            string tocId = (string)opf.Descendants().FirstOrDefault(e => e.Name.LocalName == "spine")?.Attribute("toc");
            var ncx = items.FirstOrDefault(i => (string)i.Attribute("id") == tocId) ?? items.FirstOrDefault(i => (string)i.Attribute("media-type") == "application/x-dtbncx+xml");
            var nav = items.FirstOrDefault(i => ((string)i.Attribute("properties"))?.Split(' ').Contains("nav") == true);
            if (ncx != null)
            {
                var map = Xml(zip, Resolve(folder, (string)ncx.Attribute("href"))).Descendants().FirstOrDefault(e => e.Name.LocalName == "navMap");
                if (map != null)
                    book.TableOfContents = NcxChapters(map);
            }
            else if (nav != null)
            {
                var toc = Xml(zip, Resolve(folder, (string)nav.Attribute("href"))).Descendants().FirstOrDefault(e => e.Name.LocalName == "nav");
                var list = toc?.Elements().FirstOrDefault(e => e.Name.LocalName == "ol");
                if (list != null)
                    book.TableOfContents = NavChapters(list);
            }
            return book;
        }

        /// <summary>
        /// Each navPoint nested in another becomes one of its SubChapters, and its title is the
        /// navLabel's text.
        /// </summary>
        static List<EpubChapter> NcxChapters(XElement parent) =>
            parent.Elements().Where(e => e.Name.LocalName == "navPoint").Select(p => new EpubChapter
            {
                Title = p.Elements().FirstOrDefault(e => e.Name.LocalName == "navLabel")?.Value.Trim(),
                SubChapters = NcxChapters(p),
            }).ToList();

        /// <summary>
        /// The title comes from the li's first a or span, and an ol inside the li gives its
        /// subchapters.
        /// </summary>
        static List<EpubChapter> NavChapters(XElement list) =>
            list.Elements().Where(e => e.Name.LocalName == "li").Select(li => new EpubChapter
            {
                Title = li.Elements().FirstOrDefault(e => e.Name.LocalName == "a" || e.Name.LocalName == "span")?.Value.Trim(),
                SubChapters = li.Elements().FirstOrDefault(e => e.Name.LocalName == "ol") is XElement sub ? NavChapters(sub) : new List<EpubChapter>(),
            }).ToList();
    }
}
