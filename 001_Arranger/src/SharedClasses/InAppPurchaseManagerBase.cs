using System;
using System.Collections.Generic;
using System.Xml.Serialization;

#if ANDROID
using Android.Content;
using Android.Net;
#endif
using Microsoft.Xna.Framework;

namespace SharedClasses
{
    public abstract class InAppPurchaseManagerBase
    {
        /// <summary>
        /// Stores wether we know the user has bought the app or not.
        /// </summary>
        protected Dictionary<int, bool> InAppPurchasesOwned = new Dictionary<int, bool>();

        public virtual void Initialize()
        {
        }

        public void OpenRateGamePage()
        {
#if ANDROID
            string url = "https://play.google.com/store/apps/details?id=" +
            Game.Activity.PackageName;
            Game.Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
#endif
        }

        #region atributes and methods

        public bool OwnsInAppPurchase(InAppPurchaseType _iap)
        {
            return OwnsInAppPurchase((int)_iap);
        }

        public bool OwnsInAppPurchase(int _iap)
        {
            if (!InAppPurchasesOwned.ContainsKey(_iap))
            {
                return false;
            }
            else
            {
                return InAppPurchasesOwned[_iap];
            }
        }

        public bool OwnsAnyInAppPurchase()
        {
            if (InAppPurchasesOwned.Count == 0)
            {
                return false;
            }
            else
            {
                foreach (bool b in GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.Values)
                {
                    if (b)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool UpdateLicenses()
        {
            return true;
        }

        #endregion
    }
}
