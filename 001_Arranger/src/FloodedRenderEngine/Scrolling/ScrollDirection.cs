// Stands in for the maker's render engine (namespace FloodedRenderEngine.Scrolling): its scroll
// direction, joined with the pivot menu's own enum so that the game can compare the two. It lives
// in the game's assembly because that enum is internal to it.
using SharedClasses.PivotMenuSystem;

namespace FloodedRenderEngine.Scrolling
{
    internal static class ScrollDirection
    {
        public const PivotMenuScreenBase.ScrollDirection Horizontal = PivotMenuScreenBase.ScrollDirection.Horizontal;
    }
}
