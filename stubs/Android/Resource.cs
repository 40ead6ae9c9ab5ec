// Stand-in for Xamarin.Android's Android.Resource: the ids of the platform's own resources.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Drawable
        {
            // android.R.drawable.ic_dialog_alert
            public const int IcDialogAlert = 17301543;
        }
    }
}
