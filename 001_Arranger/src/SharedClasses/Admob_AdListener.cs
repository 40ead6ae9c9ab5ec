using System;
using Android.Content;
using Android.Gms.Ads;

namespace SharedClasses
{
	// This class extends the AdListener  
	public class Admob_AdListener : AdListener  
	{
	    public event EventHandler<EventArgs> AdLoadedEvent;
		public event EventHandler<EventArgs> AdClosedEvent;
		public event EventHandler<EventArgs> AdFailedToLoadEvent;
		
		Context context;

		public Admob_AdListener(Context context)
	    {
	        this.context = context;  
	    }

	    // Called when the ad is loaded.  
	    public override void OnAdLoaded()  
	    {
			base.OnAdLoaded();
			
			if(AdLoadedEvent != null)
				this.AdLoadedEvent(null, null);
	    }  
	
	    // Called when an ad request failed error code designates the reason.  
	    public override void OnAdFailedToLoad(int errorCode)  
	    {
			base.OnAdFailedToLoad(errorCode);

			if(AdFailedToLoadEvent != null)
				this.AdFailedToLoadEvent(errorCode, null);
	    }
	    
	    // Called when an ad closes an overlay that it displayed.  
	    public override void OnAdClosed()  
	    {
			base.OnAdClosed();

			if(AdClosedEvent != null)
				this.AdClosedEvent(null, null);
		}
	    
	    // Called when an ad is clicked and going to start a new Activity that will leave the application.  
	    public override void OnAdLeftApplication()  
	    {
			base.OnAdLeftApplication();
		}
	    
	    public override void OnAdOpened()  
	    {
			base.OnAdOpened();
		}

		/// <summary>
		/// Clears the subscribers on dispose so this Java-bound object keeps no screen reachable.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			AdLoadedEvent = null;
			AdFailedToLoadEvent = null;
			AdClosedEvent = null;
		}
	}
}
