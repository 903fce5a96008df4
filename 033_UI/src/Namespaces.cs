// Namespaces the files import that hold no type of their own (yet). A namespace only reaches other assemblies
// through a type in it, so those imported outside the framework hold an internal marker.
namespace dalnetix.Category.Device { }
namespace dalnetix.Category.Link { }
namespace dalnetix.Category.System { }
namespace dalnetix.Category.Time { }
namespace dalnetix.Category.Utility { }
namespace dalnetix.Category.Weather { }
namespace dalnetix.Core.Logging { }
namespace dalnetix.DataStorage { }
namespace dalnetix.Event { }
namespace dalnetix.Service { }
namespace dalnetix.Translation { }
namespace dalnetix.UI.Canvases { }
namespace dalnetix.UI.Panel { }
namespace dalnetix.UI.Widget { }
namespace dalnetix.UI.Widget.Util { }
namespace dalnetix.CSC._05_systemTypes { internal static class Marker { } }
namespace Selsatia.Common.Lang { internal static class Marker { } }
namespace Selsatia.Common.Core.Extension { internal static class Marker { } }
namespace Selsatia.HomeServer.Quad.Lib.UserData { internal static class Marker { } }
