// Stand-in for Xamarin.Android's Android.Content.Res: the device's Resources (display metrics)
// and the AssetManager, which reads the app's files from the program's folder.
using System;
using System.IO;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        // One display per device: every context shares these metrics, which the Host sets.
        internal static readonly Resources Device = new Resources();

        readonly DisplayMetrics displayMetrics = new DisplayMetrics();

        public DisplayMetrics DisplayMetrics
        {
            get { return displayMetrics; }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Device = new AssetManager();

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, fileName));
        }
    }
}
