// Stand-in for MonoGame's Android AndroidGameActivity and its static Game.Activity, which
// DesktopGL lacks. Game belongs to MonoGame, so Game.Activity is a C# 14 static extension
// property: callers keep writing Game.Activity. Pausing the activity deactivates the game, and
// resuming it activates the game again.
using System;
using System.Runtime.InteropServices;
using Android.OS;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
        internal static AndroidGameActivity Current;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Current = this;
        }

        // MonoGame's Android game is deactivated while its activity is paused and activated when
        // it resumes. DesktopGL's game follows its window's focus, so the window loses the focus
        // and gains it back, as SDL reports it: an SDL_WindowEvent (type 0x200, event 13 focus
        // lost, 12 gained) that the game reads with its next events.
        protected override void OnPause()
        {
            base.OnPause();
            SendFocus(13);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SendFocus(12);
        }

        [DllImport("libSDL2-2.0.so.0", CallingConvention = CallingConvention.Cdecl)]
        static extern int SDL_PushEvent(byte[] sdlEvent);

        [DllImport("libSDL2-2.0.so.0", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr SDL_GL_GetCurrentWindow();

        [DllImport("libSDL2-2.0.so.0", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SDL_GetWindowID(IntPtr window);

        // Called on the game's thread, where the game's window has the current GL context.
        static void SendFocus(byte windowEvent)
        {
            byte[] sdlEvent = new byte[56];
            BitConverter.GetBytes(0x200u).CopyTo(sdlEvent, 0);
            BitConverter.GetBytes(SDL_GetWindowID(SDL_GL_GetCurrentWindow())).CopyTo(sdlEvent, 8);
            sdlEvent[12] = windowEvent;
            SDL_PushEvent(sdlEvent);
        }
    }
}

public static class AndroidGameActivityExtensions
{
    extension(Game)
    {
        public static AndroidGameActivity Activity
        {
            get { return AndroidGameActivity.Current; }
        }
    }
}
