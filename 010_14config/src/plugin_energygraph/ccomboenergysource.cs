using de.welvavia.config_framework;

namespace plugin_energygraph
{
  /// <summary>
  /// Für Dropdown-Werte: ID ist vom string.
  /// ToString gibt den Anzeigewert für Tipps oder das Elment im Combo-Feld zurück. 
  /// </summary>
  public class CComboEnergySource
  {
    /// <summary> Ist die ID= eine Sprach-ID </summary>
    private string Name = "";

    public CComboEnergySource(string _val)
    {
      Name = _val;
    }

    public string GetID()
    {
      return Name;
    }

    /// <summary> Darstellungstext im Combo-Feld .. und ToolTipp </summary>
    public override string ToString()
    {
      // The stored value is a language ID, translated only for display; GetID returns the raw key
      // for saving.
      return CQConfig.FW.Translate(Name);
    }
  }
}
