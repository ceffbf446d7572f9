/*
 * Builds a text name from folder settings and a time filter, with its settings kept in an XML
 * store under a base path. The constructor opens the store and then wraps three elements from it
 * in file, folder and sequence settings objects. Each element is fetched or created by a resolved
 * name. BuildName reads only the folder settings. Their State chooses an ID-based name or a
 * date-range name drawn from the filter's From and To values, and every other case returns an
 * empty string.
 */
using Timing;

namespace FileNaming
{
    #nullable disable
    internal class FileNamer
    {
        private string basePath;
        private XmlSettingsStore.XmlDocumentStore store;
        private FileOptions.FileSettings fileSettings;
        private FolderOptions.FolderSettings folderSettings;
        private SequenceOptions.SequenceSettings sequenceSettings;

        public FileOptions.FileSettings File
        {
            get => this.fileSettings;
            set => this.fileSettings = value;
        }

        public FolderOptions.FolderSettings folder
        {
            get => this.folderSettings;
            set => this.folderSettings = value;
        }

        public SequenceOptions.SequenceSettings sequence
        {
            get => this.sequenceSettings;
            set => this.sequenceSettings = value;
        }

        internal FileNamer(string basePath)
        {
          this.basePath = basePath;
          // The path is plain concatenation of basePath and a resolved name, so basePath must
          // already end with any separator it needs.
          this.store = new XmlSettingsStore.XmlDocumentStore(this.basePath + Resources.StringResolver.Get(-543106891 ^ -543109687));
          // The store has to exist before these calls, because each settings object holds an
          // element of that one document.
          this.File = new FileOptions.FileSettings(this.store.GetOrCreateElement(Resources.StringResolver.Get(1395720845 ^ 1395726111)));
          this.folder = new FolderOptions.FolderSettings(this.store.GetOrCreateElement(Resources.StringResolver.Get(-1554557313 ^ -1554562087)));
          this.sequence = new SequenceOptions.SequenceSettings(this.store.GetOrCreateElement(Resources.StringResolver.Get(384766514 ^ 384763788)));
        }

        internal string BuildName(TimeFiltering.TimeFilter filter)
        {
          string name = "";
          // ID mode ignores the filter entirely. For example, prefix "P", id1 "12", separator "_"
          // and id2 "3" give "P12_3".
          if (this.folder.State == ClockResolution.NamePageId)
          {
            name = name + this.folder.prefix + this.folder.id1 + this.folder.separator + this.folder.id2;
          }
          else
          {
            int? from = filter.From;
            // The local from is reused to test To as well. Both bounds must have values, otherwise
            // name stays empty even in a time mode.
            if (from.HasValue)
            {
              from = filter.To;
              if (from.HasValue)
              {
                if (this.folder.State == ClockResolution.time)
                {
                    from = filter.From;
                    string fromDate = Converters.DateConverter.IntToDate(from.Value);
                    // The start date gets one resolved substring replaced and resolved text
                    // appended, while the end date gets only the replacement. The result is start
                    // text, joining text, end text.
                    string fromText = fromDate.Replace(Resources.StringResolver.Get(-2067615322 ^ -2067614708), Resources.StringResolver.Get(1713286098 ^ 1713285740)) + Resources.StringResolver.Get(-866168647 >> 6 ^ -13535000);
                    from = filter.To;
                    string toDate = Converters.DateConverter.IntToDate(from.Value);
                    string toText = toDate.Replace(Resources.StringResolver.Get(-906278421 ^ -906277823), Resources.StringResolver.Get(~-387959970 ^ 387960095));
                    name = name + fromText + toText;
                }
                if (this.folder.State == ClockResolution.ShortTime)
                {
                  from = filter.From;
                  // Substring(0, 7) keeps the first seven characters of the converted date, and it
                  // throws ArgumentOutOfRangeException if that text is shorter.
                  string fromText = Converters.DateConverter.IntToDate(from.Value).Substring(0, 7).Replace(Resources.StringResolver.Get(-1186726761 ^ -1186727619), Resources.StringResolver.Get(-1990970975 ^ -1990971361)) + Resources.StringResolver.Get(-1302419857 ^ -1302420539);
                  from = filter.To;
                  string toText = Converters.DateConverter.IntToDate(from.Value).Substring(0, 7).Replace(Resources.StringResolver.Get(unchecked(-(427587050)) ^ -427585604), Resources.StringResolver.Get(-124381837 ^ -124382003));
                  name = name + fromText + toText;
                }
              }
            }
          }
          return name;
        }
    }
}
