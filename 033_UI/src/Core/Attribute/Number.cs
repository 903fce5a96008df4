/*
 * Attribute that carries a single integer, readable as AsInteger or as text through ToString; Rows
 * and Columns build on it.
 */
namespace dalnetix.Core.Attribute
{
  using System;

  public class Number : System.Attribute, INumericAttribute
  {
    private int number;

    public Number(int value)
    {
      number = value;
    }

    public int AsInteger
    {
      get { return number; }
    }

    public override String ToString()
    {
      return number.ToString();
    }
  }
}
