// Stand-in for namespaces the code imports but takes nothing from: XNA's GamerServices, Storage and
// Net (MonoGame DesktopGL has none of them), and the gkit and MediaLibraryAccess libraries. A
// namespace exists for a using only if it holds a type, so each holds an internal marker.
namespace Microsoft.Xna.Framework.GamerServices { internal static class NamespaceMarker { } }
namespace Microsoft.Xna.Framework.Storage { internal static class NamespaceMarker { } }
namespace Microsoft.Xna.Framework.Net { internal static class NamespaceMarker { } }
namespace gkit { internal static class NamespaceMarker { } }
namespace MediaLibraryAccess { internal static class NamespaceMarker { } }
