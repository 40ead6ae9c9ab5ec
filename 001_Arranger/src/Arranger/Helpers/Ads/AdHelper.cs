/*
 * Creates the shared AdHelper instance the first time Initialize runs; any later call keeps the
 * instance that already exists.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;

namespace Arranger.Helpers.Ads
{
    class AdHelper : SharedClasses.Helpers.Ads.AdHelperBase
    {
        public static void Initialize(Game _game)
        {
            if (instance == null)
            {
                instance = new AdHelper();
            }
        }
    }
}
