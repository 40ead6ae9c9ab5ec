// Stand-in for Xamarin.Android's Android.Content.PM enums, used only as ActivityAttribute arguments.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1,
        Mnc = 0x2,
        Locale = 0x4,
        Touchscreen = 0x8,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Navigation = 0x40,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        FontScale = 0x40000000
    }

    public enum ScreenOrientation
    {
        Unspecified = -1
    }
}
