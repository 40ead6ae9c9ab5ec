/*
 * Android launch activity that builds the game, marks the device as low-memory when free RAM or
 * screen size is small, then hosts the game's view and starts it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using SharedClasses;

namespace Arranger
{
    /// <summary>
    /// The listed configuration changes, such as rotation or keyboard changes, go to the running
    /// activity instead of recreating it, so the game is not rebuilt.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.Mcc | ConfigChanges.Mnc | ConfigChanges.Locale | ConfigChanges.Touchscreen |
            ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Navigation | ConfigChanges.Orientation |
            ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize |
            ConfigChanges.FontScale,
        ScreenOrientation = ScreenOrientation.Unspecified)]
    public class MainActivity : AndroidGameActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var g = new ArrangerGame();

            ActivityManager.MemoryInfo mi=new ActivityManager.MemoryInfo();
            ActivityManager activityManager = (ActivityManager)GetSystemService("activity");
            activityManager.GetMemoryInfo(mi);
            // AvailMem is in bytes, and integer division by 1048576 gives whole MiB. So 94,371,839
            // bytes becomes 89 and flags the device, as does a 480x320 screen whose longer side is
            // 480.
            if (( mi.AvailMem / 1048576L)<90||
                Math.Max(GameSettings.Global.screenResolution.Y,GameSettings.Global.screenResolution.X)<=480)
            {
                GameSettings.Global.IsLowMemoryDevice = true;
            }
            SetContentView((View)g.Services.GetService(typeof(View)));
            g.Run();
        }
    }
}
