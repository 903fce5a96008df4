namespace dalnetix.Core.Attribute
{
  using System;

  // Translation key (CTranslate) of an enum field, e.g. [Localization("#unit.Celsius")].
  public sealed class Localization : System.Attribute
  {
    private String key;

    /// <summary>
    /// The key is kept as given. ToString returns it, so printing the attribute shows the
    /// translation key.
    /// </summary>
    public Localization(String key)
    {
      this.key = key;
    }

    public String Key
    {
      get { return key; }
    }

    public override String ToString()
    {
      return key;
    }
  }

  // Label of an enum field as written in a protocol, e.g. [LabelAttribute("exact")]; read by AsString().
  public sealed class LabelAttribute : System.Attribute
  {
    private String label;

    public LabelAttribute(String label)
    {
      this.label = label;
    }

    /// <summary>
    /// Returns the label exactly as passed to the constructor.
    /// </summary>
    public override String ToString()
    {
      return label;
    }
  }
}
