/*
 * Marks a type or member with a column count, stored as an integer through Number.
 */
namespace dalnetix.Core.Attribute
{
  using System;

  public sealed class Columns : Number
  {
    public Columns(int value)
      : base(value)
    {
    }
  }
}
