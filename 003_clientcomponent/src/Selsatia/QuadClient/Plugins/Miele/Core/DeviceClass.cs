/*
 * Numeric device-type codes. CDeviceData casts parsed class numbers to this enum and puts the
 * member name, or the bare number when no member matches, into bubble keys.
 */
namespace Selsatia.QuadClient.Plugins.Miele.Core
{
    public enum DeviceClass : short
    {
        Unknown = 0,
        Dishwasher = 22017,
        TumbleDryer = 22018,
        WashingMachine = 22020,
        Hob = 24067,
        Hood = 24068,
        Oven = 24070,
        SteamOven = 24072,
        HobInduction = 24073,
        CoffeeSystem = 24074,
        FridgeFreezer = 26113,
        Freezer = 26114,
        Refrigerator = 26115,
        WineStorage = 26116,
    }
}
