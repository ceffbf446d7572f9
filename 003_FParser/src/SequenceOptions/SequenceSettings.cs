/*
 * Stores a sequence mode as an integer in an XML element. State is private, so the mode is exposed
 * only through the exclusive flags All and First. Setting a flag to true stores its mode and calls
 * SetProperty for two resolved names, while setting it false changes nothing.
 */
using System.Xml.Linq;

namespace SequenceOptions
{
    #nullable disable
    internal class SequenceSettings : NodeSettings.SettingsBase
    {
    public override string Header => Resources.StringResolver.Get(unchecked (-(742357183)) ^ -742354555);

    public SequenceSettings(XElement element)
      : base(element)
    {
    }

    private SequenceMode State
    {
      get
      {
        // The integer is cast to SequenceMode unchecked, so a value that is neither mode makes
        // both flags read false.
        return (SequenceMode) this.GetStore().GetInt(Resources.StringResolver.Get(576124733 ^ 576119495), default(int?));
      }
      set
      {
        this.GetStore().Set(Resources.StringResolver.Get(384766514 ^ 384763848), (object) (int) value);
        this.SetProperty(Resources.StringResolver.Get(unchecked (970134272 + 2009123606) ^ -1315714876));
        this.SetProperty(Resources.StringResolver.Get(-1888367993 ^ -1888363429));
      }
    }

    public bool All
    {
      get => this.State == SequenceMode.All;
      set
      {
        // Ignoring false keeps one mode selected, and switching is done only by setting the other
        // flag true.
        if (!value)
          return;
        this.State = SequenceMode.All;
      }
    }

    public bool First
    {
      get => this.State == SequenceMode.First;
      set
      {
        if (!value)
          return;
        this.State = SequenceMode.First;
      }
    }
  }
}
