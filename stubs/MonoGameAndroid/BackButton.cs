// Stand-in for the way MonoGame's Android build hands the device's Back key to the game: as the
// GamePad's Back button (Buttons.Back). DesktopGL's GamePad reads SDL game controllers, so the
// device's Back key is an SDL virtual game controller whose fifth button is "back", as newer SDL
// maps a virtual controller's buttons by itself (a, b, x, y, back) and as the mapping added here
// tells older SDL. The Host presses it with the keyboard's Escape key; a test may press it too.
// A device's Back press reaches the game however short it is, so a press stays down until SDL has
// taken it into the controller's state, which the game reads on the update that follows.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Xna.Framework
{
    public static class BackButton
    {
        const string Sdl = "libSDL2-2.0.so.0";
        const int GameControllerType = 1;
        const int Back = 4;

        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern JoystickGuid SDL_JoystickGetDeviceGUID(int deviceIndex);

        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern void SDL_JoystickGetGUIDString(JoystickGuid guid, byte[] text, int size);

        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern int SDL_GameControllerAddMapping(byte[] mapping);

        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern byte SDL_JoystickGetButton(IntPtr joystick, int button);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int EventFilter(IntPtr userData, IntPtr sdlEvent);

        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern void SDL_AddEventWatch(EventFilter filter, IntPtr userData);

        const uint JoyButtonDown = 0x603;

        [StructLayout(LayoutKind.Sequential)]
        struct JoystickGuid
        {
            public long Low;
            public long High;
        }

        static IntPtr joystick;
        static EventFilter watch;
        static bool held;

        /// <summary>
        /// Plugs the button in; call on the game's thread once SDL runs (the game is built), so the
        /// game's GamePad finds it as a game controller when it next reads SDL's events.
        /// </summary>
        public static void Attach()
        {
            if (joystick != IntPtr.Zero)
            {
                return;
            }
            int index = SDL_JoystickAttachVirtual(GameControllerType, 0, Back + 1, 0);
            byte[] guid = new byte[33];
            SDL_JoystickGetGUIDString(SDL_JoystickGetDeviceGUID(index), guid, guid.Length);
            SDL_GameControllerAddMapping(Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(guid).TrimEnd('\0') + ",Back key,back:b" + Back + ",\0"));
            joystick = SDL_JoystickOpen(index);
            watch = Taken;
            SDL_AddEventWatch(watch, IntPtr.Zero);
        }

        /// <summary>
        /// Holds the Back key down or lets it go; the game sees it on its next update. A press
        /// that SDL has not taken yet is let go once it has (Taken).
        /// </summary>
        public static void Set(bool down)
        {
            if (joystick != IntPtr.Zero)
            {
                held = down;
                if (down || SDL_JoystickGetButton(joystick, Back) == 1)
                {
                    SDL_JoystickSetVirtualButton(joystick, Back, (byte)(down ? 1 : 0));
                }
            }
        }

        // SDL calls this on the thread that pumps its events, the game's, as it takes the press.
        static int Taken(IntPtr userData, IntPtr sdlEvent)
        {
            // SDL_JoyButtonEvent: type, timestamp, which, button, state.
            if ((uint)Marshal.ReadInt32(sdlEvent, 0) == JoyButtonDown && Marshal.ReadByte(sdlEvent, 12) == Back && !held)
            {
                SDL_JoystickSetVirtualButton(joystick, Back, 0);
            }
            return 1;
        }
    }
}
