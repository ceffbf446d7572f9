/*
 * Exposes a file option, stored as an integer in an XML element, as one State and three exclusive
 * flags. Each flag reads true only when State equals its value. Setting a flag to true rewrites
 * State, so at most one flag reads true at a time.
 */
using NodeSettings;
using System.Xml.Linq;


namespace FileOptions
{
   #nullable disable
   internal class FileSettings : SettingsBase
   {
    public override string Header => Resources.StringResolver.Get(69633842 >> 5 ^ 2171351);

    internal FileSettings(XElement element)
      : base(element)
    {
    }

    public FileState State
    {
      get
      {
        // The stored integer is cast to FileState without a range check, so an unlisted number
        // yields an unnamed enum value.
        return (FileState) this.GetStore().GetInt(Resources.StringResolver.Get(-1990970975 ^ -1990974373), default(int?));
      }
      set
      {
        this.GetStore().Set(Resources.StringResolver.Get(-1888367993 ^ -1888362627), (object) (int) value);
        // Runs after the new value is stored, passing three resolved names to SetProperty.
        this.SetProperty(Resources.StringResolver.Get(-1832529145 ^ -1832527607), Resources.StringResolver.Get(-463749492 >> 6 ^ -7243534), Resources.StringResolver.Get(unchecked (-1681701091 + -741599224) ^ 1871663345));
      }
    }

    public bool BookId
    {
      get => this.State == FileState.BookId;
      set
      {
        // False is ignored, so a flag cannot be cleared directly. State changes only when another
        // flag is chosen.
        if (!value)
          return;
        this.State = FileState.BookId;
      }
    }

    public bool FileName
    {
      get => this.State == FileState.FileName;
      set
      {
        if (!value)
          return;
        this.State = FileState.FileName;
      }
    }

    public bool Time
    {
      get => this.State == FileState.Time;
      set
      {
        if (!value)
          return;
        this.State = FileState.Time;
      }
    }
  }
}
