using System;
using UnityEngine.StandIn.Ads;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Rewarded video ads through the ad service.
    /// </summary>
    public class AdsManager : Manager<AdsManager>
    {
        public static bool RewardedAdReady()
        {
            return AdService.IsRewardedAdReady();
        }

        /// <summary>
        /// The callback gets true only when the ad was watched to the end.
        /// </summary>
        public void ShowRewardedAd(Action<bool> callback)
        {
            if (!RewardedAdReady())
            {
                callback(false);
                return;
            }
            AdService.ShowRewardedAd(callback);
        }
    }
}
