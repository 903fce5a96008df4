/*
 * Converts a string to a DeviceClass value, and falls back to DeviceClass.Unknown when the text
 * cannot be parsed or names no defined member.
 */
using System;
using System.Runtime.CompilerServices;

namespace Selsatia.QuadClient.Plugins.Miele.Core
{
    public static class DeviceClassExtensions
    {
        public static DeviceClass Parse(this DeviceClass @enum, string value)
        {
            DeviceClass result = DeviceClass.Unknown;
            try
            {
                result = (DeviceClass)Enum.Parse(typeof(DeviceClass), value);
            }
            catch (ArgumentException) { /* Suppressed. */ }
            catch (OverflowException) { /* Suppressed. */ }
            // Enum.Parse also accepts numeric text such as "999" that matches no member; IsDefined
            // maps those to Unknown. The @enum argument itself is never read.
            return (!Enum.IsDefined(typeof(DeviceClass), result)) ? DeviceClass.Unknown : result;
        }
    }
}
