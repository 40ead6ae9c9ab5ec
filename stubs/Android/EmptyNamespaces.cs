// Stand-in for Xamarin.Android namespaces the code imports but takes nothing from
// (Android.Telecom, Android.Provider, Android.Views.InputMethods). A namespace only exists in an
// assembly that holds a type, so each gets one internal marker.
namespace Android.Telecom
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Provider
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Views.InputMethods
{
    internal static class NamespaceMarker
    {
    }
}
