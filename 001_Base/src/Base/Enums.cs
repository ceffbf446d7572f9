using System;

namespace Base
{
    /// <summary>
    /// The fields of an INP line, in their order: a record keeps them in one string separated by
    /// '\u0004', and a field's slot is its value. Author is always the first slot and publisher the
    /// last one.
    /// </summary>
    public enum RecordProperty { author, genre, title, seria, serianum, file, size, libid, del, ext, date, insno, folder, lang, rating, keywords, filesize, type, publisher }

    /// <summary>Where a record's book line came from.</summary>
    public enum recordStatus { empty, recordBook, recordInpx }

    /// <summary>How RecordBase.TryInpx uses a catalogue line.</summary>
    public enum initMode { restore, clearBook, clearEdit, inpx, inpxDP, book, edit }

    public enum MenuItemShowStyle { text }

    /// <summary>What a FileRec resolves: flags, combined with |.</summary>
    [Flags]
    public enum RecOpt { none = 0, exists = 1, trynested = 2, book = 4, preview = 8, nativestream = 16 }

    public enum BookType { none, fb2, fbd, rtf, txt, image, epub }

    /// <summary>
    /// The result of opening a file, an entry or an archive. A status left at its start value counts
    /// as ok; the names stand in the order of their values, as EpubPreview2 reads them by index.
    /// </summary>
    public enum LOADSTATUS { undef, ok = undef, file_not_found = 2, load_error }
}
