/*
 * Two static, process-wide stores share this file. AppSettings finds the executable's directory
 * and picks a settings directory: the folder next to the executable if a probe file can be written
 * there, otherwise the user's roaming application data. It keeps string values in an XML document,
 * where each value sits in nested elements named by a slash-separated path. Call Initialize first;
 * SetValue and GetValue do nothing until IsPersistenceEnabled is set, and every path lookup
 * reloads the file from disk. sGenres fills genre lookup tables from an embedded resource in init,
 * adds aliases from a file in syncReset, and gives out stable integer indexes for genre and
 * language codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Xml;

namespace AppConfigStore {

  internal static class AppSettings { // globals

    private static Action exitHandler;
    private static Window mainWindow;

    public static string ExeDirectory; // c:\\1
    public static string ProgramDataDirectory;
    public static string ExecutablePath; // c:\\1\\mask.exe
    public static string ShadowDirectory;
    public static string ServicesDirectory;

    private static string settingsFilePath;
    private static string settingsDirectory;
    public static bool IsPersistenceEnabled;
    private static string storageMode;

    /// <summary>
    /// Holds the whole settings document; getElementByPath reloads it from disk, so any change not
    /// yet saved is lost at the next lookup.
    /// </summary>
    static XmlDocument options;
    /// <summary>
    /// Cached first child of options, which is the "options" element when Initialize builds the
    /// document itself.
    /// </summary>
    static XmlElement proot;
    public static SynchronizationContext UiContext;

    private static string _name;
    private static bool __init;

    public static Action GetExitHandler() {
      return exitHandler;
    }

    public static void SetExitHandler( Action handler ) {
      exitHandler = handler;
    }

    public static Window GetMainWindow() {
      return mainWindow;
    }

    public static void SetMainWindow( Window wnd ) {
      mainWindow = wnd;
    }

    /// <summary>
    /// Gives the settings directory plus "\\storage", creating it if needed, or null if creation
    /// fails; before Initialize the settings directory is null, so the result would be just
    /// "\\storage".
    /// </summary>
    public static string GetOrCreateStorageDirectory() {
      string p = GetSettingsDirectory() + "\\storage";

      if ( ! Directory.Exists( p ) ) {
        try {
          Directory.CreateDirectory( p );
        }
        catch {
          return null;
        }

      }

      return  p;
    }

    public static string GetSettingsFilePath() {
      return settingsFilePath;
    }

    public static void SetSettingsFilePath( string value ) {
      settingsFilePath = value;
    }

    public static string GetSettingsDirectory() {
      return settingsDirectory;
    }

    public static void SetSettingsDirectory( string value ) {
      settingsDirectory = value;
    }

    public static string GetStorageMode() {
      return storageMode;
    }

    public static void SetStorageMode( string value ) {
      storageMode = value;
    }

    // get root of XML object
    static XmlElement GetRoot() {
      return proot;
    }

    static void SetRoot( XmlElement value ) {
      proot = value;
    }

    public static string Name {
      get {
        return _name;
      }
      set {
        _name = value;
      }
    }

    public static bool IsSettingsLoaded() {
      return __init;
    }

    public static void SetSettingsLoaded( bool value ) {
      __init = value;
    }

    // common things
    static AppSettings() {
      // Persistence starts off, so GetValue returns null and SetValue returns without writing
      // until a caller turns it on; the default Name "mask" becomes the settings file name.
      IsPersistenceEnabled = false;
      options = new XmlDocument();
      _name = "mask";
    }


    public static void Initialize() {
      // A second call returns at once; only SetSettingsLoaded(false) lets initialization run
      // again.
      if ( IsSettingsLoaded() ) return;

      ExecutablePath = Assembly.GetExecutingAssembly().Location.Trim();

      // Three fallbacks in turn: the assembly location, then the first command-line argument, then
      // the assembly CodeBase; if all three throw, the application cannot continue.
      try {
        ExeDirectory = Path.GetDirectoryName( ExecutablePath );
      }
      catch {
        try {
          ExeDirectory = Path.GetDirectoryName( Environment.GetCommandLineArgs()[0].Trim() );

        } catch {
          try {
            ExeDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
          } catch {
            throw new Exception("You should specify application directory manually");
          }
        }
      }

      if ( ! Directory.Exists( ExeDirectory ) ) {
        MessageBox.Show( ExeDirectory + "\r\nprogram directory does not exist, may rise problems", "stgGlobal initialization failed");
        throw new Exception("cant find program path");
      }

      ProgramDataDirectory = ExeDirectory + "\\userdata";
      ShadowDirectory = ExeDirectory + "\\logs";

      // try local settings directory
      try {
        // Writes and deletes a throwaway file to test whether the executable folder is writable;
        // FileMode.CreateNew also fails if the file is already there, which sends control to
        // roaming mode as well.
        string testfile = ExeDirectory + "\\te7f8st.dll";
        FileStream fs = new FileStream( testfile, FileMode.CreateNew);
        fs.WriteByte(55);
        fs.Close();
        File.Delete( testfile );
        SetStorageMode( "local" );
        SetSettingsDirectory( ExeDirectory + "\\userdata" );
        if (! Directory.Exists(GetSettingsDirectory())) Directory.CreateDirectory(GetSettingsDirectory());
      } catch { // we don't have access to folder - use roaming
        // Roaming mode keeps settings in a fixed subfolder of the user's application data folder.
        SetSettingsDirectory( Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\mask_Ixletro\\userdata" );
        if (! Directory.Exists(GetSettingsDirectory())) Directory.CreateDirectory(GetSettingsDirectory());
        SetStorageMode( "roaming" );
      }

      SetSettingsFilePath( GetSettingsDirectory() + "\\" + Name );
      ServicesDirectory = GetSettingsDirectory() + "\\bin";


      // load XML opts storage
      // open XML file
      if ( GetStorageMode() == "roaming" && !File.Exists( GetSettingsFilePath() ) ) {
        try {
          File.Copy( ProgramDataDirectory + "\\" + Name , GetSettingsFilePath() );
        } catch {
        }
      }
      if ( IsPersistenceEnabled ) {
        try {
          if (!Directory.Exists(GetSettingsDirectory())) Directory.CreateDirectory(GetSettingsDirectory());
        } catch {
        }
        try {
          // An empty file is created so that SaveSettings, which writes only to existing files,
          // can write it; an empty file does not load, so the catch below builds the root element.
          if ( ! File.Exists(GetSettingsFilePath()) ) File.Create( GetSettingsFilePath() ).Close();
        }
        catch {
        }

      }

      try {
        options.Load( GetSettingsFilePath() );
      } catch ( Exception ) {
        // The load failed (no file, an empty file or bad XML), so a single "options" root is built
        // in memory.
        options.AppendChild( (XmlNode) options.CreateElement( "options" ) );


        if ( IsPersistenceEnabled ) SaveSettings();
      }

      SetRoot( options?.FirstChild as XmlElement );
      SetSettingsLoaded( true );

    }

    public static void SaveSettings() {
      // Writes only when a path is set and the file already exists; write errors are swallowed, so
      // a failed save goes unreported.
      if ( ! string.IsNullOrEmpty( GetSettingsFilePath() ) && File.Exists( GetSettingsFilePath() ) ) {
        try {
          options.Save( GetSettingsFilePath() );
        }  catch {
          ; // do nothing
        }

      }
    }


    /// <summary>
    /// Reloads the file, then walks the path one element name at a time below the root, creating
    /// each missing child. For example, "window/main/left" gives root/window/main/left. The file is
    /// saved only if something was added. An empty path, one made only of slashes, or a missing
    /// root gives null.
    /// </summary>
    static XmlElement getElementByPath( string path ) {

      try {
          options.Load( GetSettingsFilePath() );
          SetRoot( options.FirstChild as XmlElement );
          if ( GetRoot() == null ) return null;
      } catch ( Exception ) {
          return null;
      }
      if ( string.IsNullOrEmpty( path ) ) return null;


      List<string> items = path.Split( new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries  ).ToList();
      XmlElement node = GetRoot();
      XmlElement elem = null;
      bool is_changed = false;

      foreach ( string item in items )
      {
        // The XmlElement indexer returns the first child element with this name, so duplicate
        // names are read through the first one only.
        elem = (node)[item];
        if ( elem == null ) {
          elem = options.CreateElement( item );
          node.AppendChild( elem );
          is_changed = true;
        }
        node = elem;

      }

      if ( is_changed == true ) {
        SaveSettings();
      }


      return elem;
    }



    public static void SetValue( string path, object val ) {
      if ( ! IsPersistenceEnabled ) return;
      var e = getElementByPath( path );
      if ( e == null ) return;

      // Values are stored as ToString text and read back by the typed getters below, which parse
      // them again.
      e.InnerText = val != null ? val.ToString() : null;

      SaveSettings();
    }


    public static string GetValue( string path ) {
      if ( ! IsPersistenceEnabled ) return null;

      var e = getElementByPath( path );
      return ( e == null ? null : e.InnerText );
    }

    public static double GetDouble( string path, double defvalue = Double.NaN ) {
      double val;
      // A missing element, persistence being off or text that does not parse all give defvalue,
      // NaN unless the caller passes one.
      return ( double.TryParse( GetValue( path ), out val )  ? val : defvalue );
    }

    public static int GetInt( string path, int defvalue = 0 ) {
      int val;
      return ( int.TryParse( GetValue( path ), out val )  ? val : defvalue );
    }

    public static bool? GetBool( string path, bool? defvalue = null ) {
      bool val;
      // The default of null lets callers tell "never set" apart from a stored false; bool.TryParse
      // accepts "True"/"false" in any case.
      return ( bool.TryParse( GetValue( path ), out val ) ? val : defvalue );
    }

    public static Point GetPoint( string path ) {
      string val = GetValue( path );
      Point  result = new Point();
      try {
        // Point.Parse expects text such as "10,20"; null or bad text leaves the default (0,0).
        result = Point.Parse( val );
      }
      catch {
        ; // just return default
      }
      return result;
    }

    public static string ResolvePath( string s ) {
      // Expands a leading token, e.g. "%apppath%logs\\a.txt" with ExeDirectory c:\1 becomes
      // c:\1\logs\a.txt.
      if ( ! string.IsNullOrWhiteSpace( s ) && s.StartsWith( "%apppath%" ) ) s = s.Replace( "%apppath%", ExeDirectory + "\\" );
      return s;
    }

    public static string MakeRelativePath( string s ) {
      // The inverse of ResolvePath: c:\1\logs\a.txt becomes "%apppath%logs\\a.txt"; a path equal
      // to ExeDirectory with no trailing backslash is returned unchanged.
      if ( ! string.IsNullOrWhiteSpace( s ) && s.StartsWith( ExeDirectory ) ) s = s.Replace( ExeDirectory + "\\", "%apppath%" );
      return s;
    }

  } // class AppSettings
}

// global storage for genres

namespace WelviZa.Cleaner {
  public static class sGenres {

    public static string favoriteGenre { get; set; } = null;


    static List<Genre>                    _list       = new List<Genre>();
    static List<TitleGenre>               _titleList  = new List<TitleGenre>();
    /// <summary>
    /// Maps each catalogue code to its genre; it is filled in init only for genres whose parent
    /// matches a title.
    /// </summary>
    public  static Dictionary<string,Genre>  codeDict    { get; set; } = new Dictionary<string, Genre>();
    /// <summary>
    /// Maps alias names from syncReset to copies of catalogue genres marked as sync.
    /// </summary>
    public  static Dictionary<string,Genre>  syncDict    { get; set; } = new Dictionary<string, Genre>();
    /// <summary>
    /// Holds placeholder genres made by GetGenre for codes found in neither of the dictionaries
    /// above.
    /// </summary>
    public  static Dictionary<string,Genre>  unknownDict { get; set; } = new Dictionary<string, Genre>();


    /// <summary>
    /// Maps genre codes to indexes given in first-seen order; langIDs does the same for language
    /// codes.
    /// </summary>
    static Dictionary<string,int> genreIDs = new Dictionary<string, int>();
    static Dictionary<string,int> langIDs  = new Dictionary<string, int>();

    static bool isInit     = false;
    static bool isSyncInit = false;


    // full list of all known genres
    static List<Genre> list {
      get {
        return _list;
      }
      set {
        _list = value;
      }
    }

    // full list of titles with known genres
    public static List<TitleGenre> titleList {
      get {
        return _titleList;
      }
      set {
        _titleList = value;
      }
    }

    static sGenres () {} // constructor

    // load all genres in a global list
    public static void init(){

      if ( isInit )
        return;

      // The flag is set before parsing, so a failure partway through is never retried.
      isInit = true;

      // load all genres in a dictionary (word=>desc)
      string s = global::cleaner.Properties.Resources.genres;
      string[] ss = null;
      try {
        ss = s.Split(new string[] { "\r\n" }, StringSplitOptions.None);
      } catch ( System.Exception ) {
        return;
      }

      int p = 0;
      string descr;
      foreach ( string item  in ss ) {
        // Each resource line has the form "key: description"; only the text after the first colon
        // goes to Genre.Parse, and lines with no colon are skipped.
        p = item.IndexOf(":");
        if ( p < 0 ) {
          p--;
          continue;
        }
        descr = item.Substring(p + 1).Trim();
        try {
          Genre g = Genre.Parse(descr);
          // Title entries are kept apart; every other genre goes into the full list and gets its
          // index now, so catalogue order fixes the first indexes.
          if ( g is TitleGenre ) titleList.Add( g as TitleGenre );
          else if ( g != null ) {
            list.Add(g);
            getIDgenre( g.code );
          }
        } catch ( System.Exception ) {
          continue;
        };
        p--;
      }
      foreach ( TitleGenre t in titleList ) {
        // Children are linked to a title by ParentId matching GenreId; for a code under several
        // titles, codeDict and the title link keep the first title only.
        t.genresList.AddRange(
            from g in list
              where g.ParentId == t.GenreId
              select g
         );
        foreach ( Genre g in t.genresList ) {
          if ( !codeDict.ContainsKey(g.code) ) {
            codeDict.Add( g.code, g );
            g.title = t;
          }
        }
      }
      // The catalogue's codes were registered above before codeDict held them; they are not unknown.
      foreach ( string code in codeDict.Keys ) unknownDict.Remove( code );
    }


    /// <summary>
    /// Reads lines of the form "alias = code", skipping lines that start with '#' or NUL. Only
    /// codes already in codeDict are kept, so init must run first. isSyncInit turns true after the
    /// first well-formed line, even if its code was unknown, and later calls then do nothing; a
    /// file with no usable lines allows a retry.
    /// </summary>
    public static void syncReset( string filepath ) {
      if ( isSyncInit )
        return;

      syncDict = new Dictionary<string, Genre>();

      try {
        string[] ss = File.ReadAllLines( filepath );
        foreach( string item in  ss ) {
          if ( item.StartsWith( "#" ) || item.StartsWith("\0") )
            continue;
          int i = item.IndexOf( '=' );
          if ( i == -1 || i == item.Length - 1 )
            continue;
          string n = item.Substring( 0, i ).Trim();
          string s = item.Substring( i + 1 ).Trim();
          if ( string.IsNullOrEmpty( n ) || string.IsNullOrEmpty( s ) )
            continue;
          Genre g;
          if (codeDict.TryGetValue(s, out g)) {
            syncDict[n] = new Genre() {
              code = g.code, NameRu = g.NameRu, status = genreStatus.sync
            };
          }
          isSyncInit = true;
        }
      } catch {
      }

    }

    // get genre by code (add code to unknownDict if not in codeDict or syncDict
    public static Genre  GetGenre (string code) {
      Genre r;

      // Looks in codeDict, then syncDict, then unknownDict; a code found nowhere gets a
      // placeholder whose display name is the code itself.
      if (!codeDict.TryGetValue(code, out r))
        if (!syncDict.TryGetValue(code, out r))
          if (!unknownDict.TryGetValue(code, out r)) {
            try {
              r = new Genre { code = code, NameRu = code, status = genreStatus.unknown };
              unknownDict[code] = r;
            }
            catch { }
          }
      return r;
    }

    // get all genres which actually used together
    public static int[] getIDList (string dirtygenres) {
      // Codes are separated by colons, with empty parts dropped; for example, "Drama::Comedy"
      // gives two indexes, while an empty string maps to the single code "Other".
      var codes = dirtygenres.Split(new char[] { ':' },StringSplitOptions.RemoveEmptyEntries);
      int count = codes.Count();
      if ( count == 0 ) {
        codes = new string[] { "Other" };
        count = 1;
      }
      var ids = new int[count];

      for ( int i = 0; i < count; i++ )
        ids[i] = getIDgenre( codes[i] );

      return ids;
    }
    // get index of genre code
    static  Dictionary<string,int> genreIDs_ {
      get {
        return genreIDs;
      }
      set {
        genreIDs = value;
      }
    }

    public static int getIDgenre (string genre) {
      // Called for its side effect: every indexed code also gets a Genre record, a placeholder if
      // needed.
      GetGenre(genre);
      int r;
      if (!genreIDs_.TryGetValue(genre,out r)) {
        // The new index equals the count before insertion, so indexes run 0, 1, 2… and never
        // change once given.
        r = genreIDs_.Count;
        genreIDs_.Add(genre,r);
      }
      return r;
    }

    // get index of lang code
    static  Dictionary<string,int> langIDs_{
      get {
        return langIDs;
      }
      set {
        langIDs = value;
      }
    }
    public static int getIDlang (string lang) {
      // Works the same way as getIDgenre but keeps its own numbering and does no genre lookup.
      int r;
      if (!langIDs_.TryGetValue(lang,out r)) {
        r = langIDs_.Count;
        langIDs_.Add(lang,r);
      }
      return r;
    }
  }
}
