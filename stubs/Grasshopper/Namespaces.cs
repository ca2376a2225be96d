// Stand-in for the host: namespaces that the plug-in's files import. A namespace reaches another
// assembly only through a type, so those with nothing the joined files call hold an internal one.
namespace Grasshopper.Getters { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Expressions { internal static class NamespaceMarker { } }
namespace Rhino.FileIO { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Types.Transforms { internal static class NamespaceMarker { } }
namespace Rhino.UI { internal static class NamespaceMarker { } }
namespace Rhino.Commands { internal static class NamespaceMarker { } }
namespace Rhino.Geometry.Morphs { internal static class NamespaceMarker { } }
namespace Rhino.Input { internal static class NamespaceMarker { } }
namespace Rhino.Render { internal static class NamespaceMarker { } }
namespace Rhino.Collections { internal static class NamespaceMarker { } }
namespace Rhino.Geometry.Collections { internal static class NamespaceMarker { } }
namespace Rhino.Input.Custom { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Parameters.Hints { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Components { internal static class NamespaceMarker { } }
namespace Grasshopper.GUI.Ethereal { internal static class NamespaceMarker { } }
namespace Grasshopper.Special { internal static class NamespaceMarker { } }
namespace Rhino.PlugIns { internal static class NamespaceMarker { } }
