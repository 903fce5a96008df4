/*
 * Carries one gateway event as event arguments, stamped with its UTC creation time and filled
 * through internal setters. Equality follows a fixed chain of type, ID, action, property with
 * value, group, then attribute. The first null field on this side ends the check by requiring that
 * field to be null on the other side too. Ordering uses only the timestamp. NotificationHashCode
 * combines type, ID, property, group and attribute, leaving out action and value.
 */
using System;

namespace Selsatia.QuadClient.Plugins.Miele.Net
{
   public sealed class MieleMessage : EventArgs, IComparable<MieleMessage>, IEquatable<MieleMessage>
   {
      #region Constant field(s)

      /// <summary>
      /// Slot 0 takes the timestamp converted to local time. Text and NotificationHashCode are not
      /// printed.
      /// </summary>
      private const string toStringPattern = "{0}\n" +
                                             "ID: [{1}], Type: [{2}], Action: [{3}], Property: [{4}], Value: [{5}], Group: [{6}], Atribute: [{7}], " +
                                             "RequiresNotification: [{8}], RequiresRefresh: [{9}]";
      /// <summary>
      /// Round-trip date format, which includes the time zone offset.
      /// </summary>
      private static readonly string timestampPattern = "o";

      #endregion


      #region Initialization

      /// <summary>
      /// Initializes a new instance of the <see cref="MieleMessage"/> class.
      /// </summary>
      internal MieleMessage()
      {
         // Stored in UTC and converted to local time only by ToString.
         this.Timestamp = DateTime.UtcNow;
      }

      #endregion


      #region Public instance method(s)

      /// <summary>
      /// Returns a <see cref="System.String"/> that represents the current <see cref="MieleMessage"/>.
      /// </summary>
      /// <returns>A <see cref="System.String"/> that represents the current <see cref="MieleMessage"/>.</returns>
      public override string ToString()
      {
         return string.Format(toStringPattern, this.Timestamp.ToLocalTime().ToString(timestampPattern), 
                                               this.ID,
                                               this.Type, 
                                               this.Action, 
                                               this.Property, 
                                               this.Value, 
                                               this.Group, 
                                               this.Attribute, 
                                               this.RequiresNotification,
                                               this.RequiresRefresh);
      }

      #endregion
      #region IEquatable<MieleMessage> member(s)

      /// <summary>
      /// Fields after a null one are never compared. Two messages whose Property is null are equal
      /// even if their Value, Group and Attribute differ. Text, Timestamp and the two flags never
      /// take part.
      /// </summary>
      public bool Equals(MieleMessage other)
      {
         if (other == null)
            return false;

         // With a null Type, ID is skipped. For example, two messages with null Type and IDs 3 and
         // 7 are equal.
         if (this.Type == null)
            return other.Type == null;

         if (this.Type != other.Type || this.ID != other.ID)
            return false;

         if (this.Type == other.Type && this.ID == other.ID && this.Action == null)
            return other.Action == null;

         if (this.Action != other.Action)
            return false;

         if (this.Action == other.Action && this.Property == null)
            return other.Property == null;

         // Value is compared together with Property, once Property is known to be non-null.
         if (this.Property != other.Property || this.Value != other.Value)
            return false;

         if (this.Property == other.Property && this.Value == other.Value && this.Group == null)
            return other.Group == null;

         if (this.Group != other.Group)
            return false;

         if (this.Group == other.Group && this.Attribute == null)
            return other.Attribute == null;

         return this.Attribute == other.Attribute;
      }

      public override bool Equals(object obj)
      {
         MieleMessage other = obj as MieleMessage;

         return !(other == null) && this.Equals(other);
      }

      /// <summary>
      /// Uses only type and ID, which equal messages with a non-null Type always share, so the hash
      /// stays consistent with Equals. Every message with a null Type hashes to 0.
      /// </summary>
      public override int GetHashCode()
      {
         return this.Type != null ? this.Type.GetHashCode() ^ this.ID : 0;
      }

      #endregion
      #region IComparable<MieleMessage> member(s)

      /// <summary>
      /// Orders by creation time alone, so the result can be 0 for messages that Equals treats as
      /// different. The other message must not be null.
      /// </summary>
      public int CompareTo(MieleMessage other)
      {
         return Timestamp.CompareTo(other.Timestamp);
      }

      #endregion


      #region Private instance method(s)

      /// <summary>
      /// XOR of the field hashes. Messages differing only in Action, Value, Text, Timestamp or
      /// flags get the same code.
      /// </summary>
      private int CalculateNotificationHashCode()
      {
         return (this.Type != null    ? this.Type.GetHashCode()    : 0) ^
                (this.ID)             ^
                (this.Property != null ? this.Property.GetHashCode() : 0) ^
                (this.Group != null    ? this.Group.GetHashCode()    : 0) ^
                (this.Attribute != null ? this.Attribute.GetHashCode(): 0);
      }

      #endregion


      #region Public instance propert(y/ies)

      public string Type
      {
         get;
         internal set;
      }

      public int ID
      {
         get;
         internal set;
      }

      public string Action
      {
         get;
         internal set;
      }

      public string Property
      {
         get;
         internal set;
      }

      public long Value
      {
         get;
         internal set;
      }

      public string Group
      {
         get;
         internal set;
      }

      public string Attribute
      {
         get;
         internal set;
      }

      /// <summary>
      /// Recomputed from the current field values on every read.
      /// </summary>
      public int NotificationHashCode
      {
         get { return this.CalculateNotificationHashCode(); }
      }

      public string Text
      {
         get;
         internal set;
      }

      public DateTime Timestamp
      {
         get;
         private set;
      }

      public bool RequiresNotification
      {
         get;
         internal set;
      }

      public bool RequiresRefresh
      {
         get;
         internal set;
      }

      #endregion
   }
}
