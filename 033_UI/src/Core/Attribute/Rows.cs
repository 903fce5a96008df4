/*
 * Marks a type or member with a row count, stored as an integer through Number.
 */
namespace dalnetix.Core.Attribute
{
  using System;

  public sealed class Rows : Number
  {
    public Rows(int value)
      : base(value)
    {
    }
  }
}
