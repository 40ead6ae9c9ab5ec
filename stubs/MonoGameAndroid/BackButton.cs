// Stand-in for the way MonoGame's Android build hands the device's Back key to the game: as the
// GamePad's Back button (Buttons.Back). DesktopGL's GamePad reads SDL game controllers, so the
// device's Back key is an SDL virtual game controller whose fifth button is "back", as newer SDL
// maps a virtual controller's buttons by itself (a, b, x, y, back) and as the mapping added here
// tells older SDL. The Host presses it with the keyboard's Escape key; a test may press it too.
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

        [StructLayout(LayoutKind.Sequential)]
        struct JoystickGuid
        {
            public long Low;
            public long High;
        }

        static IntPtr joystick;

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
        }

        /// <summary>Holds the Back key down or lets it go; the game sees it on its next update.</summary>
        public static void Set(bool down)
        {
            if (joystick != IntPtr.Zero)
            {
                SDL_JoystickSetVirtualButton(joystick, Back, (byte)(down ? 1 : 0));
            }
        }
    }
}
