// Stand-in for Xamarin.Android's Android.Views: View, the window manager and the device's
// display. The display's size comes from the device's DisplayMetrics and its rotation is what
// the Host sets.
using Android.Content.Res;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3
    }

    public class Display : Java.Lang.Object
    {
        internal static readonly Display Device = new Display();

        // Set by the Host, which stands in for the device.
        public SurfaceOrientation Rotation { get; set; }

        public int Width
        {
            get { return Resources.Device.DisplayMetrics.WidthPixels; }
        }

        public int Height
        {
            get { return Resources.Device.DisplayMetrics.HeightPixels; }
        }

        public void GetSize(Android.Graphics.Point outSize)
        {
            outSize.X = Width;
            outSize.Y = Height;
        }
    }
}
