/*
 * Resolves a path that may point into an archive, or into an archive nested inside an archive
 * entry, to the book and preview data it names. The constructor walks the path up to the deepest
 * part that exists as a disk file and keeps the rest as the entry name. Init then opens that file
 * or entry through ArchiveBase, and Init_entry_asArchive decides whether an entry that is itself
 * an archive holds a single book and an .fbd preview. Results land in the name, size, flag and
 * stream properties, and failures are mostly recorded in ErrorMsg rather than thrown. findFileRec
 * and findAnno search the folders around a path for a record or an annotation zip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Base {
  public class FileRec: IDisposable {
    public String fullName;
    /// <summary>
    /// Deepest prefix of fullName that exists as a file on disk, or null when none was found;
    /// Exists tests exactly this.
    /// </summary>
    string _existsFile;
    public string ExistsFile {
      get {
        return _existsFile;
      }
      set {
        _existsFile=value;
      }
    }
    /// <summary>
    /// Rest of fullName after ExistsFile and its separator, or null when the path names the disk
    /// file itself.
    /// </summary>
    string _entryName;
    public string EntryName { 
      get {
        return _entryName;
      }
      set {
        _entryName=value;
      }
    }
    public bool Exists {
      get {
        return ExistsFile!=null;
      }
    }
    /// <summary>
    /// True when fullName names a disk file directly rather than an entry inside one.
    /// </summary>
    public bool IsSingle {
      get {
        return fullName==ExistsFile;
      }
    }

    //	Существование файла на диске 
    bool _existsOnDisk;
    /// <summary>
    /// Set by Init once the disk file or the archive entry was actually found.
    /// </summary>
    public bool ExistsOnDisk {
      get {
        return _existsOnDisk;
      }
      set {
        _existsOnDisk=value;
      }
    }

    bool _hasFbd;
    public bool HasFbd {
      get {
        return _hasFbd;
      }
      set {
        _hasFbd=value;
      }
    }


    /// <summary>
    /// Set when an archive, or an archive entry, is taken as a container for one book, so bookName
    /// points one level deeper than fullName.
    /// </summary>
    bool _isNested=false;
    public bool IsNested {
      get {
        return _isNested;
      }
      private set {
        _isNested=value;
      }
    }
    bool _isEntryArchive=false;
    public bool IsEntryArchive {
      get {
        return _isEntryArchive;
      }
      set {
        _isEntryArchive=value;
      }
    }
    long _size;
    public long Size {
      get {
        return _size;
      }
      set {
        _size=value;
      }
    }

    /// <summary>
    /// Holds the message when path resolution or Init gives up.
    /// </summary>
    public string ErrorMsg;

    public string previewMessage;

    /// <summary>
    /// Breadth-first search for catalog\local: level 0 tries catalog itself, level 1 its
    /// subfolders, level 2 theirs, and the first record whose path or an ancestor file exists is
    /// returned. Folders listed on the last level are collected but never tried. Returns null for
    /// an empty catalog or when nothing matches.
    /// </summary>
    public static FileRec findFileRec(string catalog,string local) {
      if( string.IsNullOrEmpty( catalog ) ) {
        return null;
      }
      String[] subcats=new string[1]{catalog};
      for( int level = 0; level<3 &&subcats!=null && subcats.Count()>0; level++ ) {
        List<string> nextSubcats=new List<string>();
        foreach( string subcat in subcats ) {
          FileRec rec = new FileRec( subcat + @"\" + local );
          if( rec.Exists ) {
            return rec;
          }

          try {
            var subdirs=Directory.GetDirectories( subcat );
            nextSubcats.AddRange( subdirs );
          } catch {
            // A folder that cannot be listed is passed over, and the later folders on that level
            // are still scanned.
            continue;
          }
        }
        subcats=nextSubcats.ToArray();
      }
      return null;
    }

    /// <summary>
    /// Setting null first removes fullName from the previous cache; any other value just replaces
    /// the handle.
    /// </summary>
    public ArcCacheHandle cache {
      get => _cache;
      set {
        if( value==null ) {
          _cache?.RemoveFromCache( fullName );
        }
        _cache=value;
      }
    }
    ArcCacheHandle _cache;

    /// <summary>
    /// Null cannot be a RecOpt enum value, so this resolves to the cache overload with RecOpt.none:
    /// no cache, and Init returns at once, leaving only the path split and default names.
    /// </summary>
    public FileRec( String fullname ): this( fullname, null ) {
    }

    public FileRec( String fullname, RecOpt opt ): this( fullname, opt, null ) {
    }

    public FileRec( String fullname, ArcCacheHandle cache ): this( fullname, RecOpt.none, cache ) { }


    /// <summary>
    /// Splits fullname into ExistsFile and EntryName by stripping trailing parts until File.Exists
    /// holds. For C:\lib\x.zip\a.fb2 where only x.zip exists, ExistsFile is C:\lib\x.zip and
    /// EntryName is a.fb2. On failure ErrorMsg is set and the constructor returns before cache,
    /// names and Init are set, so Exists stays false.
    /// </summary>
    public FileRec( String fullname,RecOpt opt,ArcCacheHandle cache ) {
      string name=fullName=fullname;
      if( string.IsNullOrEmpty( name ) ) {
        ErrorMsg="пустой путь";
        return;
      }
      try {
        // The loop ends in an error once the name is empty or stops changing when shortened.
        while( !File.Exists( name ) ) {
          if( !string.IsNullOrEmpty( name ) ) {
            string n=AppUtilities.GetDirectoryName( name );
            if( n!=name ) {
              name=n;
              continue;
            }
          }
          // Paths near config.Max_Path get a length message instead of a plain not-found.
          if( fullname.Length>=config.Max_Path-1 ) {
            ErrorMsg=$"длина пути превосходит макс.- {config.Max_Path}";
          } else {
            ErrorMsg="file not found";
          }
          return;
        }
      } catch( Exception x ) {
        ErrorMsg=x.Message;
        return;
      }

      ExistsFile=name;
      if( fullName.Length>ExistsFile.Length ) {
        EntryName=fullName.Substring(ExistsFile.Length+1);
      }

      this.cache=cache;
      // Names default to the full path; Init clears and recomputes them unless opt is none.
      previewName=bookName=fullname;
      Init( opt );


    }
    /// <summary>
    /// Builds a record for an entry of an already opened archive without reopening the outer file.
    /// If the entry opens as an archive, it is probed with exists|trynested only, so names, size
    /// and flags are set but no streams are loaded.
    /// </summary>
    public FileRec( ArchiveBase arc,EntryBase entry ) {
      this.ExistsFile=arc.archiveFileName;
      this.EntryName=entry.Key;
      this.fullName=this.ExistsFile+@"\"+this.EntryName;

      var farc=ArchiveBase.OpenArchive( entry );
      if( farc!=null ) {
        IsEntryArchive=true;
        Init_entry_asArchive( farc, entry.Key,RecOpt.exists|RecOpt.trynested );

        if( !IsNested ) { // если это не просто архив,в котором 1 книга
          bookName=fullName;
          previewName=fullName;
          Size=entry.Size;
        }
        farc.Dispose( true );
        return;
      }

      bookName=previewName=fullName;
      Size=entry.Size;
    }

    /// <summary>
    /// Decides what a container archive holds. The first choice is an entry named like the
    /// container minus its extension (book.fb2.zip gives book.fb2); otherwise, when exactly one
    /// non-.fbd entry exists, that one is the book. An .fbd entry becomes the preview. With several
    /// other entries nothing is set and bookName stays null. Does nothing without RecOpt.trynested.
    /// </summary>
    void Init_entry_asArchive( ArchiveBase a,string entryname,RecOpt option ) {
      if( !option.HasFlag( RecOpt.trynested ) ) {
        return;
      }
      string namewithoutext=AppUtilities.GetFileNameWithoutExtension(entryname);
      var book=a.FindEntry(namewithoutext);
      var localfbd=a.FindEntryByKey(".fbd");

      if( book!=null ) {
        IsNested=true;
        bookName=fullName+@"\"+namewithoutext;
        Size=book.Size; // Размер может совпасть и быть 99% ,если "контейнер" обрезан,поэтому будем перезаписывать этот размер ниже

        if( option.HasFlag( RecOpt.book ) ) {
          if( option.HasFlag( RecOpt.nativestream ) ) {
            nativeBookStream=book.GetNativeStream();
          } else {
            bookStream=book.GetMemStream();
          }
        }
        // Without an .fbd the book doubles as the preview.
        if( localfbd==null ) {
          previewName=bookName;
          if( option.HasFlag( RecOpt.preview ) ) {
            previewStream=book.GetMemStream();
          }
        }
      }
      // An .fbd entry overrides the preview; previewName is then its entry key, not a full path.
      if( localfbd!=null ) {
        HasFbd=true;
        previewName=localfbd.Key;
        if( option.HasFlag( RecOpt.preview ) ) {
          previewStream=localfbd.GetMemStream();
        }
      }
      // Relies on bookName having been null on entry (Init clears it, the entry constructor has
      // not set it yet), so this runs only when no same-named book was found.
      if( bookName==null ) { 
        var entrybooking=a.EnumerateEntriesExcept( ".fbd" );
        // An archive holding only an .fbd counts as nested and its preview also stands in as the
        // book; with neither an .fbd nor a book, both names end up null.
        if( entrybooking==null||entrybooking.Count()==0 ) {
          IsNested=HasFbd;
          bookName=previewName;
          bookStream=previewStream;
          return;
        }
        if( entrybooking.Count()==1 ) {
          IsNested=true;
          Size=entrybooking.First().Size; // Если нет fbd,то размер все равно определить надо,так как в архиве оригинальный размер book может совпасть с бывшим размером книги до обрезания
          if( option.HasFlag( RecOpt.book ) ) {
            if( option.HasFlag( RecOpt.nativestream ) ) {
              nativeBookStream=entrybooking.First().GetNativeStream();
            } else {
              bookStream=entrybooking.First().GetMemStream();
            }
          }
          bookName=fullName+@"\"+entrybooking.First().Key;

          if( !HasFbd ) {
            previewName=bookName; // если нет мини-файла,в crz показывать будет нечего
            if( option.HasFlag( RecOpt.preview ) ) {
              previewStream=entrybooking.First().GetMemStream();
            }
          }
        }
      }
    }

    /// <summary>
    /// Fills names, Size, ExistsOnDisk and the streams that opt asks for. A disk file is first
    /// tried as an archive container, then read as a plain file; a path into an archive opens
    /// ExistsFile, finds EntryName and, with trynested, probes that entry as a nested archive.
    /// </summary>
    public void Init(RecOpt opt) {
      // RecOpt.none keeps the names the constructor set.
      if( opt==RecOpt.none ) {
        return;
      }

      // Cleared so that Init_entry_asArchive can tell whether it found a book.
      bookName=previewName=null;

      if( IsSingle ) {
        var arc=ArchiveBase.OpenArchive( fullName,this.cache );
        if( arc != null ) {
          ExistsOnDisk=true;
          try {
            Init_entry_asArchive( arc,AppUtilities.GetFileName( fullName ),opt );
          } catch( Exception x ) {
            ErrorMsg=x.Message;
            bookName=previewName=fullName;
          }
          arc.Dispose( false );
          // An archive file that is not a one-book container is itself the book.
          if( !IsNested ) {
            previewName=bookName=fullName;
            // Size is read from disk whether the book or only its preview was requested.
            Size=fullSize( fullName );
            if( opt.HasFlag( RecOpt.book ) ) {
              try {
                if( opt.HasFlag( RecOpt.nativestream ) ) {
                  nativeBookStream=File.OpenRead( fullName );
                } else {
                  bookStream=AppUtilities.copyFromStream( File.OpenRead( fullName ) );
                }
              } catch {

              }
              return;
            }

          }
          return;
        } else {
          // Not an archive: the file is read once, and the same MemoryStream serves as both book
          // and preview, which works because both getters rewind it.
          try {
            if( File.Exists( fullName ) ) {
              ExistsOnDisk=true;
              if( opt.HasFlag( RecOpt.book ) || opt.HasFlag( RecOpt.preview ) ) {
                var fileStream=File.OpenRead( fullName );
                if( opt.HasFlag( RecOpt.nativestream ) ) {
                  nativeBookStream=fileStream;
                } else {
                  previewStream=bookStream=AppUtilities.copyFromStream( fileStream );
                }
              }

              bookName=previewName=fullName;
              Size=fullSize( fullName );
            }
          } catch {
          }
        }
      } else {
        // Path into an archive; when ExistsFile does not open as one, no fields change.
        var arc=ArchiveBase.OpenArchive(ExistsFile,this.cache);
        if( arc!=null ) {
          try {
            var entry=arc.FindEntry( EntryName );
            if( entry != null ) {
              ExistsOnDisk = true;

              if( opt.HasFlag( RecOpt.trynested ) ) {
                var farc=ArchiveBase.OpenArchive( entry );
                if( farc!=null ) {
                  Init_entry_asArchive( farc,entry.Key,opt );
                  // The inner archive stays open only when it is nested and native streams were
                  // requested, since nativeBookStream may then read from one of its entries.
                  if( !IsNested ) farc.Dispose( true );
                  else if( !opt.HasFlag( RecOpt.nativestream ) ) {
                    farc.Dispose( true );
                  }
                }
              }
              // Not a one-book container: the entry itself is book and preview.
              if( !IsNested ) {
                
                if( opt.HasFlag( RecOpt.book ) || opt.HasFlag( RecOpt.preview ) ) { 
                  if( opt.HasFlag( RecOpt.nativestream ) ) {
                    nativeBookStream=entry.GetNativeStream();
                  } else {
                    bookStream=previewStream=entry.GetMemStream();
                  }
                }
                bookName=previewName=fullName;
                Size=entry.Size;
              }
            } else {
              ErrorMsg="ERROR:\r\nnot found Entry:\r\n"+EntryName;
            }
          } catch( Exception x ) {
            ErrorMsg=x.Message;
          }
          arc?.Dispose( false );
        }
      }
    }

    /// <summary>
    /// Returns 0 when the file's length cannot be read, for example when it is missing.
    /// </summary>
    long fullSize( string a ) {
      try {
        return new FileInfo(a).Length;
      } catch {

      }
      return 0;
    }

    /// <summary>
    /// Entries inside archives keep the size read at Init.
    /// </summary>
    internal void RefreshSize() {
      if( IsSingle ) {
        Size=fullSize( fullName );
      }
    }

    /// <summary>
    /// Looks for an annotation in config.annoZip files, starting in this record's own folder and
    /// moving upward. At each level the zip is loaded with RecOpt.book and searched by fullName
    /// relative to that folder: for D:\lib\a\b.crz, the level D:\lib\a uses the key b.crz and the
    /// level D:\lib uses a\b.crz. Returns the first match, or null when nothing matches or anything
    /// throws.
    /// </summary>
    public MemoryStream findAnno() {
      try {
        FileRec rec=null;
        MemoryStream stream=null;
        var localcat=AppUtilities.GetDirectoryName( fullName );
        do {
          rec=new FileRec( localcat + config.annoZip,RecOpt.book );
          if( rec.bookStream != null ) {
            try {
              ArchiveZipIonic x=new ArchiveZipIonic( rec.bookStream );
              if( x.IsOk ) {
                string locanno=fullName.Substring(localcat.Length+1);
                var anno=x.FindEntry( locanno );
                if( anno!=null ) {
                  stream=anno.GetMemStream();
                }
                x.Dispose( false );
              }
            } catch {
            }
          }
          // Each level's record is disposed, releasing its in-memory copy of the zip, before
          // moving up.
          rec?.Dispose();
          if( stream != null ) {
            break;
          }
          localcat=AppUtilities.GetDirectoryName( localcat );
        } while( localcat!="" ); //каталог анну не обязавтельно там ,где crz -не вынижай цикл!
        return stream;
      } catch {
      }
      return null;
    }


    public string ExtensionInput {
      get; set;
    }

    public Stream nativeBookStream {
      get; set;
    }
    /// <summary>
    /// Rewinds on every read so callers always start at position 0; a stream that can no longer
    /// seek, such as a disposed one, is dropped and null is returned.
    /// </summary>
    public MemoryStream bookStream {
      get {
        try {
          var x=_bookStream;
          x?.Seek( 0 ,SeekOrigin.Begin);
        } catch {
          _bookStream=null;
        }
        return _bookStream;
      }
      set {
        _bookStream=value;
      }
    }

    MemoryStream _bookStream;

    public string bookName {
      get; set;
    }

    public string bookExt {
      get {
        return AppUtilities.GetExtension(bookName);
      }
    }

    /// <summary>
    /// Same rewind-or-drop behaviour as bookStream.
    /// </summary>
    public MemoryStream previewStream {      
      get {
        try {
          var x=_previewStream;
          x?.Seek( 0 ,SeekOrigin.Begin);
        } catch {
          _previewStream=null;
        }
        return _previewStream;
      }
      set {
        _previewStream=value;
      }
    }

    MemoryStream _previewStream;

    string _previewName;
    /// <summary>
    /// Setting previewName also overwrites previewMessage with the same value.
    /// </summary>
    public string previewName {
      get {
        return _previewName;
      }
      set {
        _previewName=previewMessage=value;
      }
    }



    /// <summary>
    /// Only the in-memory streams are disposed and cleared; nativeBookStream is not touched here.
    /// When book and preview share one MemoryStream, the preview getter's seek fails after the
    /// first Dispose, so it returns null and the stream is not disposed twice.
    /// </summary>
    public void Dispose() {
      try {
        bookStream?.Dispose();
      } catch {

      }
      try {
        previewStream?.Dispose();
      } catch {

      }
      previewStream=bookStream=null;
    }
  }
}
