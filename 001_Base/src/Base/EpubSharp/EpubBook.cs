using System.Collections.Generic;

using Base.EpubSharp.Prototype;

namespace Base.EpubSharp
{
    /// <summary>
    ///     Represents an epub book.
    /// </summary>
    public class EpubBook
    {

        /// <summary>
        /// Every part starts non-null, so a new book exposes empty collections and a zero-length
        /// CoverImage rather than nulls.
        /// </summary>
        public EpubBook()
        {
            Authors = new List<string>();
            CoverImage = new byte[] { };
            Resources = new EpubResources();
            Content = new EpubContent();
            Format = new Format.EpubFormat();
            SpecialResources = new EpubSpecialResources();
            SuggestedFilenames = new SuggestedFilenames();
        }

        /// <summary>
        ///     Metadata containing the book's title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        ///     Metadata containing the list of authors for the book.
        /// </summary>
        public List<string> Authors { get; set; }

        /// <summary>
        ///     Cover image of the book.
        ///     Resides in <see cref="Resources.Images"/> as well as being explicitly referenced here.
        ///     See <a href="http://www.idpf.org/epub/240/spec/oeb1_pkg.html#sec.7.2.10.2">this spec section</a>.
        /// </summary>
        public byte[] CoverImage { get; set; }

        /// <summary>
        ///     Actual physical resources in the epub file. Represents the content in the 'OEBPS/' subfolder.
        /// </summary>
        public EpubResources Resources { get; set; }

        /// <summary>
        ///     Ordered list of the HTML Spine defining the reading order of the book.
        /// </summary>
        public EpubContent Content { get; set; }

        /// <summary>
        ///     See <see cref="Format.EpubFormat" />.
        /// </summary>
        public Format.EpubFormat Format { get; internal set; }

        /// <summary>
        /// The internal setter lets only this assembly replace these parts. Other callers can read
        /// them but cannot swap them.
        /// </summary>
        public EpubSpecialResources SpecialResources { get; internal set; }

        public SuggestedFilenames SuggestedFilenames { get; internal set; }

        /// <summary>
        ///     The chapters of the table of contents, with their sub-chapters.
        /// </summary>
        public List<EpubChapter> TableOfContents { get; set; } = new List<EpubChapter>();
    }
}
