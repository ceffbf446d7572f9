/*
 * Holds folder naming options in one XML element. These are a ClockResolution State with three
 * exclusive flags, plus string parts: suffixes, prefix, two ids and a separator.
 * FileNamer.BuildName reads State, prefix, id1, separator and id2. Strings are read through
 * GetStringElement and written through Set on the element wrapper. Only the State, id1 and id2
 * setters also call SetProperty.
 */
using Timing;
using NodeSettings;
using System.Xml.Linq;

namespace FolderOptions
{
    #nullable disable
    internal class FolderSettings : SettingsBase
    {
    public override string Header => Resources.StringResolver.Get(-137980168 << 1 ^ -275956756);

    internal FolderSettings(XElement element)
      : base(element)
    {
    }

    public ClockResolution State
    {
      get
      {
        // The stored integer is cast to ClockResolution unchecked, and BuildName compares it
        // against NamePageId, time and ShortTime.
        return (ClockResolution) this.GetStore().GetInt(Resources.StringResolver.Get(~-128664016 ^ 128668725), default(int?));
      }
      set
      {
        this.GetStore().Set(Resources.StringResolver.Get(-137980168 << 1 ^ -275957750), (object) (int) value);
        // Runs after the store write, with three resolved names.
        this.SetProperty(Resources.StringResolver.Get(149045815 ^ 149047353), Resources.StringResolver.Get(764799174 ^ 764798738), Resources.StringResolver.Get(-115834844 ^ -115829234));
      }
    }

    public bool BookId
    {
            get => State == ClockResolution.NamePageId;
      set
      {
        // Setting false does nothing, so exactly one mode stays selected once any has been set.
        if (!value)
          return;
            State = ClockResolution.NamePageId;
      }
    }

    public bool Time
    {
      get => State == ClockResolution.time ;
      set
      {
        if (!value)
          return;
                State = ClockResolution.time ;
      }
    }

    public bool ShortTime
    {
      get => State == ClockResolution.ShortTime;
      set
      {
        if (!value)
          return;
        State = ClockResolution.ShortTime;
      }
    }

    public string suffixTime
    {
      get => (string) GetStore().GetStringElement(Resources.StringResolver.Get(-305131421 ^ -305134045));
      set => GetStore().Set(Resources.StringResolver.Get(220941554 ^ 220945074), (object) value);
    }

    public string suffixShortTime
    {
      get => (string) GetStore().GetStringElement(Resources.StringResolver.Get(-2147061187 ^ -2147064731));
      set => GetStore().Set(Resources.StringResolver.Get(1234901330 ^ 883253183 ^ 2101235893), (object) value);
    }

    public string prefix
    {
      // BuildName concatenates this directly, and C# string concatenation treats a null result as
      // empty text.
      get => (string) GetStore().GetStringElement(Resources.StringResolver.Get(1124753578 ^ 1124759248));
      set => GetStore().Set(Resources.StringResolver.Get(unchecked (-(698228239)) ^ -698222709), (object) value);
    }

    public string id1
    {
      get => (string) GetStore().GetStringElement(Resources.StringResolver.Get(637799538 ^ 637803256));
      set
      {
        GetStore().Set(Resources.StringResolver.Get(-1925731827 ^ -1925727097), (object) value);
        // After storing, this setter calls SetProperty with one resolved name. The prefix,
        // separator and suffix setters make no such call.
        this.SetProperty(Resources.StringResolver.Get(-339412935 ^ -339415373));
      }
    }

    public string id2
    {
      get => (string) GetStore().GetStringElement(Resources.StringResolver.Get(1395720845 ^ 1395725337));
      set
      {
        GetStore().Set(Resources.StringResolver.Get(unchecked (-(427587050)) ^ -427582334), (object) value);
        // Same pattern as id1: store the value, then call SetProperty with one resolved name.
        this.SetProperty(Resources.StringResolver.Get(-887788436 ^ -887784712));
      }
    }

    public string separator
    {
      get => (string) GetStore().GetStringElement(Resources.StringResolver.Get(1644458604 << 1 ^ -1006046650));
      set => GetStore().Set(Resources.StringResolver.Get(-543106891 ^ -543109589), (object) value);
    }

    public string suffix
    {
      get => (string) GetStore().GetStringElement(Resources.StringResolver.Get(-124381837 ^ -124386361));
      set => GetStore().Set(Resources.StringResolver.Get(-803207601 >> 1 ^ -401599085), (object) value);
    }
  }
}
