/*
 * Attribute that names an SI unit by its symbol and an optional abbreviation; ToString returns the
 * symbol.
 */
namespace dalnetix.Core.Attribute
{
  using System;

  public sealed class SIUnit : System.Attribute
  {
    private String symbol;
    private String abbreviation;

    public SIUnit(String symbol)
      : this(symbol, null)
    {
    }

    public SIUnit(String symbol, String abbreviation)
    {
      this.symbol = symbol;
      this.abbreviation = abbreviation;
    }

    public String Symbol
    {
      get { return symbol; }
    }

    public String Abbreviation
    {
      // Falls back to the symbol when no abbreviation was given, so this never returns null unless
      // the symbol is null.
      get { return (abbreviation == null) ? symbol : abbreviation; }
    }

    public override String ToString()
    {
      return symbol;
    }
  }
}
