using System.Collections.Generic;

namespace Base.EpubSharp
{
    /// <summary>A file of the epub, with its path inside the book.</summary>
    public class EpubByteFile
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
    }

    /// <summary>A chapter of the table of contents.</summary>
    public class EpubChapter
    {
        public string Title { get; set; }
        public List<EpubChapter> SubChapters { get; set; } = new List<EpubChapter>();
    }
}

namespace Base.EpubSharp.Prototype
{
    /// <summary>The book's files by kind.</summary>
    public class EpubResources
    {
        public List<EpubByteFile> Images { get; set; } = new List<EpubByteFile>();
    }

    /// <summary>The spine: the paths of the book's documents inside the zip, in reading order.</summary>
    public class EpubContent : List<string> { }

    public class EpubSpecialResources { }

    public class SuggestedFilenames { }
}

namespace Base.EpubSharp.Format
{
    public class EpubFormat
    {
        public OpfDocument Opf { get; set; } = new OpfDocument();
    }

    /// <summary>The package document: the book's metadata and the path of its cover.</summary>
    public class OpfDocument
    {
        internal string CoverPath;

        public OpfMetadata Metadata { get; set; } = new OpfMetadata();

        public string GetCoverPath() => CoverPath;
    }

    public class OpfMetadata
    {
        public List<string> Publishers { get; set; } = new List<string>();
        public List<OpfMetadataDate> Dates { get; set; } = new List<OpfMetadataDate>();
        public List<string> Languages { get; set; } = new List<string>();
        public List<string> Types { get; set; } = new List<string>();
        public List<string> Subjects { get; set; } = new List<string>();
        public List<string> Descriptions { get; set; } = new List<string>();
    }

    public class OpfMetadataDate
    {
        public string Text { get; set; }
    }
}
