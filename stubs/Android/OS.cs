// Stand-in for Xamarin.Android's Android.OS: the saved-state Bundle and the platform version.
namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21
    }

    public static class Build
    {
        public static class VERSION
        {
            // The API level of the stand-in device.
            public static BuildVersionCodes SdkInt
            {
                get { return BuildVersionCodes.Lollipop; }
            }
        }
    }
}
