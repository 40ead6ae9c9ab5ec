// Stand-in for Xamarin.Android's Android.Util.DisplayMetrics: the size and density of the display.
// The Host, which stands in for the device, sets them before the activity is created.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}
