// Stands in for the maker's render engine: the engine namespaces the game imports but takes no
// type from by name, and the menu type of MinetixGames.FloodedRenderEngine.Drawing. A namespace
// exists for a using only if it holds a type, so each holds an internal marker.
namespace FloodedRenderEngine.Containers { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Content { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Contents.Animation { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Contents.Texture { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.G2D { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.GameplayServices { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.GameScreens.UI { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.General { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Graphics2D { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Helpers.PerPixelCollision { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.IO { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Localization { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Managers { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Providers { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Sounds { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Sprites { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.TileEngine { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Tiles { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.UI { internal static class NamespaceMarker { } }
namespace FloodedRenderEngine.Windows { internal static class NamespaceMarker { } }
namespace MinetixGames.FloodedRenderEngine { internal static class NamespaceMarker { } }

namespace MinetixGames.FloodedRenderEngine.Drawing
{
    /// <summary>
    /// Menu kinds; their values are layer numbers (GameHUD draws on the HUD layer).
    /// </summary>
    public enum MenuType : uint
    {
        GameHUD = 1
    }
}
