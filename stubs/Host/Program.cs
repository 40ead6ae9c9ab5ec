// Stand-in for the Android device: it sets the display (1280x720 at density 1 unless the
// arguments say otherwise: [WIDTHxHEIGHT [DENSITY]]) and, once the game's window exists, lets the
// mouse act as the touch screen and the keyboard as the Back key and turning (DeviceInput).
// Then, as Android does for the launcher activity, it creates Arranger.MainActivity and calls its
// OnCreate, which builds the game and runs it.
using System.Globalization;
using Android.Util;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int width = 1280;
            int height = 720;
            float density = 1;
            if (args.Length > 0)
            {
                string[] size = args[0].Split('x');
                width = int.Parse(size[0], CultureInfo.InvariantCulture);
                height = int.Parse(size[1], CultureInfo.InvariantCulture);
            }
            if (args.Length > 1)
            {
                density = float.Parse(args[1], CultureInfo.InvariantCulture);
            }

            Arranger.MainActivity activity = new Arranger.MainActivity();
            DisplayMetrics metrics = activity.Resources.DisplayMetrics;
            metrics.WidthPixels = width;
            metrics.HeightPixels = height;
            metrics.Density = density;
            activity.WindowManager.DefaultDisplay.Rotation = SurfaceOrientation.Rotation0;

            // The touch panel belongs to the game's window, which exists once the app sets its view.
            activity.ContentViewSet += (sender, e) =>
            {
                // On Android a full-screen game fills the device's screen. DesktopGL's full screen
                // leaves the sizing to a window manager, and Xvfb has none: the window would keep
                // SDL's first 800x480. A borderless window of the screen's size is the device's screen.
                Game game = Arranger.GameSettings.Global.Game;
                ((GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).IsFullScreen = false;
                game.Window.IsBorderless = true;
                game.Components.Add(new ScreenCorner(game));
                TouchPanel.EnableMouseTouchPoint = true;
                TouchPanel.EnableMouseGestures = true;
                DeviceInput.Start(activity);
            };

            activity.PerformCreate(null);
        }

        // When the device turns, the game gives its window the other size and MonoGame keeps the
        // window's centre where it was, which moves it off the screen's corner. The device's
        // screen stays at the corner, so the window goes back there.
        sealed class ScreenCorner : GameComponent
        {
            public ScreenCorner(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                if (Game.Window.Position != Point.Zero)
                {
                    Game.Window.Position = Point.Zero;
                }
            }
        }
    }
}
