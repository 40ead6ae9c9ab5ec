// Stand-in for MonoGame's Android AndroidGameActivity and its static Game.Activity, which
// DesktopGL lacks. Game belongs to MonoGame, so Game.Activity is a C# 14 static extension
// property: callers keep writing Game.Activity.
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
