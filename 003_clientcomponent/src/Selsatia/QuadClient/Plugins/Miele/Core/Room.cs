/*
 * Read-only record of a room's name, ID and level, set once by the constructor and never changed
 * afterwards.
 */
namespace Selsatia.QuadClient.Plugins.Miele.Core
{
	public sealed class Room
   {
      public string Name
      {
         get;
         private set;
      }

      public string ID
      {
         get;
         private set;
      }

      public string Level
      {
         get;
         private set;
      }
      
      public Room(string name, string id, string level)
      {
         Name = name;
         ID = id;
         Level = level;
      }
   }
}
