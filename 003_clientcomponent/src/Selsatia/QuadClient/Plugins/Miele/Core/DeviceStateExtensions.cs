/*
 * Converts DeviceState values to and from text. AsExpression prefixes the member name with a hash
 * sign, and Parse turns a string into a state, falling back to Unknown.
 */
using System;

namespace Selsatia.QuadClient.Plugins.Miele.Core
{
   public static class DeviceStateExtensions
   {
      #region Constant field(s)

      private const string Prefix = "#";

      #endregion

      
      #region Utility method(s)

      public static string AsExpression(this DeviceState @enum)
      {
         return Prefix + Enum.GetName(typeof(DeviceState), @enum);
      }

      public static DeviceState Parse(this DeviceState @enum, string value)
      {
         DeviceState result = DeviceState.Unknown;

         try
         {
            result = (DeviceState)Enum.Parse(typeof(DeviceState), value);
         }
         catch (ArgumentException)
         {
         }
         catch (OverflowException)
         {
         }

         // Enum.Parse also accepts numeric strings, so a number that names no member would get
         // through here. IsDefined maps it to Unknown.
         return !Enum.IsDefined(typeof(DeviceState), result) ? DeviceState.Unknown : result;
      }

      #endregion
   }
}
