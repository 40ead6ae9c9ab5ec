// Stand-in for MonoGame's Android AndroidGameWindow, which DesktopGL lacks. Game.Window is
// DesktopGL's own window, so this is no GameWindow: an explicit conversion wraps it, and the cast
// (AndroidGameWindow)Window works at run time.
namespace Microsoft.Xna.Framework
{
    public class AndroidGameWindow
    {
        AndroidGameWindow()
        {
        }

        public static explicit operator AndroidGameWindow(GameWindow window)
        {
            return new AndroidGameWindow();
        }

        // The resumer shows a loading screen while Android reloads GPU resources after the app
        // loses its GL context. A desktop window keeps its context, so it is never needed.
        public void SetResumer(IResumeManager resumer)
        {
        }
    }
}
