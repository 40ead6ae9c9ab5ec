/*
 * Holds the shared ad settings and state: whether ads show, their height, and which layout slot
 * they use. A static instance is reached through Current. It implements the XNA game component
 * interface. Initialize marks the helper active, and InitializeIfNeeded runs it only once. The
 * activity and input hooks are empty here.
 */
using Microsoft.Xna.Framework;

namespace SharedClasses.Helpers.Ads
{
  class AdHelperBase : IGameComponent
  {
    public bool DisplayAds;
    public int AdHeight;
    public enum adPos { landscapeTopCentered = 0, landscapeTopLeft, landscapeBottom, portrait, smallTop, smallBottom, smallTopLeft, none };
    public adPos activeAdPos = adPos.none;
    protected static AdHelperBase instance;
    public static AdHelperBase Current
    {
      get 
      {
        return instance;
      }
    }
    public bool Active;
    public int DrawOrder;

    /// <summary>
    /// Ads can only be switched off here, never back on: once any in-app purchase is owned,
    /// DisplayAds stays false. Later calls return early.
    /// </summary>
    public virtual void UpdateVisibleAds()
    {
      if (!DisplayAds)
        return;
      if (GameSettings.Global.InAppPurchaseManager.OwnsAnyInAppPurchase())
        DisplayAds = false;
    }
    public void HandleInput(InputState input)
    {
    }
    public virtual void ResolutionChanged()
    {
    }

    public void MainActivity_OnDestroy()
    {
    }

    public void MainActivity_OnPause()
    {
    }

    public void MainActivity_OnResume()
    {
    }
    public void Initialize()
    {
      Active = true;
    }
    public void InitializeIfNeeded()
    {
      if (!Active)
        Initialize();
    }
  }
}
