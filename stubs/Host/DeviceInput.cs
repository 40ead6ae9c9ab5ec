// Stand-in for the device's touch screen, Back key and turning. The mouse's left button is the
// finger: DesktopGL's SDL platform never passes the mouse to TouchPanel (EnableMouseTouchPoint only
// filters what a platform reports), so each press, move and release is handed to TouchPanel's own
// (internal) AddEvent as a mouse touch, the way MonoGame's Windows platform does. Escape is the
// Back key (BackButton). F2 turns the device a quarter: the display's rotation steps on and its
// width and height swap, which the game reads on its next update. SDL's events are watched as
// they arrive, rather than polled, so that a short click is not missed. A touch on the window of
// an app in the background brings it back, as reopening the app does, and goes no further.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Android.Util;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace Host
{
    static class DeviceInput
    {
        const uint KeyDown = 0x300;
        const uint KeyUp = 0x301;
        const uint MouseMotion = 0x400;
        const uint MouseButtonDown = 0x401;
        const uint MouseButtonUp = 0x402;
        const byte LeftButton = 1;
        const uint LeftButtonMask = 1;
        const int EscapeKey = 27;
        const int F2Key = 0x4000003B;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int EventFilter(IntPtr userData, IntPtr sdlEvent);

        [DllImport("libSDL2-2.0.so.0", CallingConvention = CallingConvention.Cdecl)]
        static extern void SDL_AddEventWatch(EventFilter filter, IntPtr userData);

        static EventFilter watch;
        static Action<int, TouchLocationState, Vector2, bool> addEvent;
        static Android.App.Activity device;
        static bool resumingTouch;

        public static void Start(Android.App.Activity activity)
        {
            device = activity;
            MethodInfo method = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static, null,
                new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
            addEvent = (Action<int, TouchLocationState, Vector2, bool>)method.CreateDelegate(typeof(Action<int, TouchLocationState, Vector2, bool>));
            BackButton.Attach();
            watch = OnEvent;
            SDL_AddEventWatch(watch, IntPtr.Zero);
        }

        // SDL calls this on the thread that pumps its events, the game's.
        static int OnEvent(IntPtr userData, IntPtr sdlEvent)
        {
            uint type = (uint)Marshal.ReadInt32(sdlEvent, 0);
            if (type == MouseButtonDown && device.PerformResume())
            {
                resumingTouch = true;
            }
            else if (resumingTouch && (type == MouseMotion || type == MouseButtonUp))
            {
                // The rest of the touch that brought the app back stays out of the game.
                resumingTouch = type == MouseMotion;
            }
            else if (type == MouseButtonDown || type == MouseButtonUp)
            {
                // SDL_MouseButtonEvent: type, timestamp, windowID, which, button, state, clicks, padding, x, y.
                if (Marshal.ReadByte(sdlEvent, 16) == LeftButton)
                {
                    Vector2 position = new Vector2(Marshal.ReadInt32(sdlEvent, 20), Marshal.ReadInt32(sdlEvent, 24));
                    addEvent(0, type == MouseButtonDown ? TouchLocationState.Pressed : TouchLocationState.Released, position, true);
                }
            }
            else if (type == MouseMotion)
            {
                // SDL_MouseMotionEvent: type, timestamp, windowID, which, state, x, y, xrel, yrel.
                if (((uint)Marshal.ReadInt32(sdlEvent, 16) & LeftButtonMask) != 0)
                {
                    addEvent(0, TouchLocationState.Moved, new Vector2(Marshal.ReadInt32(sdlEvent, 20), Marshal.ReadInt32(sdlEvent, 24)), true);
                }
            }
            else if (type == KeyDown || type == KeyUp)
            {
                // SDL_KeyboardEvent: type, timestamp, windowID, state, repeat, padding x2, then the
                // key's scancode and keycode.
                int key = Marshal.ReadInt32(sdlEvent, 20);
                if (key == EscapeKey)
                {
                    BackButton.Set(type == KeyDown);
                }
                else if (key == F2Key && type == KeyDown && Marshal.ReadByte(sdlEvent, 13) == 0)
                {
                    DisplayMetrics metrics = device.Resources.DisplayMetrics;
                    int width = metrics.WidthPixels;
                    metrics.WidthPixels = metrics.HeightPixels;
                    metrics.HeightPixels = width;
                    Display display = device.WindowManager.DefaultDisplay;
                    display.Rotation = (SurfaceOrientation)(((int)display.Rotation + 1) % 4);
                }
            }
            return 1;
        }
    }
}
