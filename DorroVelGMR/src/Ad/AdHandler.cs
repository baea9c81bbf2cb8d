using System;
using Com.Adcolony.Sdk;

namespace DorroVel.GMR.Ad
{
    /// <summary>
    /// Requests an AdColony interstitial, shows it as soon as it loads, and raises events when a
    /// reward comes or no ad fills.
    /// </summary>
    internal class AdHandler : AdColonyInterstitialListener, IAdColonyRewardListener
    {
        public event EventHandler AdPrinted;
        public event EventHandler NoAdAvailable;

        public AdHandler()
        {
            // Registers this instance as the single global reward listener, so a handler created
            // later replaces this one.
            AdColony.SetRewardListener(this);
        }

        public void OnReward(AdColonyReward reward)
        {
            // Raising the event with no subscribers throws NullReferenceException, so subscribe
            // before any ad is requested.
            AdPrinted(this, EventArgs.Empty);
        }

        #region Administration methods

        /// <summary>
        /// Requests an interstitial ad
        /// </summary>
        internal void InitAd()
        {
            AdColony.RequestInterstitial("YOUR_ADCOLONY_ZONE_ID", this);
        }

        #endregion

        #region AdColony event handling

        /// <summary>
        /// Fires when a new ad was loaded
        /// </summary>
        /// <param name="ad">Loaded ad</param>
        public override void OnRequestFilled(AdColonyInterstitial ad)
        {
            // The ad is shown the moment it loads, so call InitAd only when showing it is
            // appropriate.
            ad.Show();
        }

        public override void OnRequestNotFilled(AdColonyZone zone)
        {
            // Like AdPrinted, this throws when no handler is attached.
            NoAdAvailable(this, EventArgs.Empty);
        }

        #endregion
    }
}
