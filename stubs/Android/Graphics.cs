// Stand-in for Xamarin.Android's Android.Graphics.Point, which Display.GetSize fills.
namespace Android.Graphics
{
    public class Point : Java.Lang.Object
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point()
        {
        }
    }
}
