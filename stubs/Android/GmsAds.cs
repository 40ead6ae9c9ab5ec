// Stand-in for Google Play Services Ads (Android.Gms.Ads, AdMob) as Xamarin.Android binds it.
// There is no ad network here: an interstitial never loads, and its listener hears
// OnAdFailedToLoad after LoadAd returns, on another thread, as AdMob's callbacks arrive on
// Android's UI thread.
using System.Threading.Tasks;
using Android.Content;

namespace Android.Gms.Ads
{
    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(int errorCode)
        {
        }

        public virtual void OnAdClosed()
        {
        }

        public virtual void OnAdLeftApplication()
        {
        }

        public virtual void OnAdOpened()
        {
        }
    }

    public class AdRequest : Java.Lang.Object
    {
        AdRequest()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        // AdRequest.ERROR_CODE_NETWORK_ERROR
        const int ErrorCodeNetworkError = 2;

        public InterstitialAd(Context context)
        {
        }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request)
        {
            Task.Run(() =>
            {
                AdListener listener = AdListener;
                if (listener != null)
                {
                    listener.OnAdFailedToLoad(ErrorCodeNetworkError);
                }
            });
        }

        // Nothing was loaded, so there is nothing to show.
        public void Show()
        {
        }
    }
}
