/*
 * Read-only record of one piece of device information, holding key, value, type and group. Only
 * code in the same assembly can create it, and its values never change after construction.
 */
namespace Selsatia.QuadClient.Plugins.Miele.Core
{
	public sealed class DeviceInformation
   {
      public string Key
      {
         get;
         private set;
      }

      public string Value
      {
         get;
         private set;
      }

      public string Type
      {
         get;
         private set;
      }

      public string Group
      {
         get;
         private set;
      }
      
      internal DeviceInformation(string key, string value, string type, string group)
      {
         Key = key;
         Value = value;
         Type = type;
         Group = group;
      }
   }
}
