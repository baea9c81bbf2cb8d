// Stand-in for the AdColony SDK: no network and no real ads. A configured zone fills at once and
// showing the ad gives the reward; Fill = false (a test's own call) makes every request go unfilled.
using System.Collections.Generic;
using Android.App;

namespace Com.Adcolony.Sdk
{
    public static class AdColony
    {
        static readonly HashSet<string> zones = new HashSet<string>();
        static IAdColonyRewardListener rewardListener;

        public static bool Fill { get; set; } = true;

        public static bool Configure(Activity activity, string appId, params string[] zoneIds)
        {
            zones.UnionWith(zoneIds);
            return true;
        }

        public static bool SetRewardListener(IAdColonyRewardListener listener)
        {
            rewardListener = listener;
            return true;
        }

        public static bool RequestInterstitial(string zoneId, AdColonyInterstitialListener listener)
        {
            if (Fill && zones.Contains(zoneId)) Device.Post(() => listener.OnRequestFilled(new AdColonyInterstitial()));
            else Device.Post(() => listener.OnRequestNotFilled(new AdColonyZone()));
            return true;
        }

        internal static void Reward() => rewardListener?.OnReward(new AdColonyReward());
    }

    public interface IAdColonyRewardListener
    {
        void OnReward(AdColonyReward reward);
    }

    public abstract class AdColonyInterstitialListener : Java.Lang.Object
    {
        public abstract void OnRequestFilled(AdColonyInterstitial ad);
        public virtual void OnRequestNotFilled(AdColonyZone zone) { }
    }

    public class AdColonyInterstitial
    {
        public bool Show()
        {
            Device.Out.WriteLine("ad: shown");
            Device.Post(AdColony.Reward);
            return true;
        }
    }

    public class AdColonyReward { }
    public class AdColonyZone { }
}
