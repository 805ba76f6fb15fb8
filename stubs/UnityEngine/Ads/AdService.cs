// Stand-in for a mobile ad service's rewarded video ads: no ad is ready, and a shown ad reports
// that it was not watched to the end. Only a test's own call (SetRewardedAdForTest) changes that.
using System;

namespace UnityEngine.StandIn.Ads
{
    public static class AdService
    {
        private static bool rewardedAdReady;
        private static bool rewardedAdCompleted;

        public static bool IsRewardedAdReady()
        {
            return rewardedAdReady;
        }

        /// <summary>
        /// Calls back at once with whether the ad was watched to the end.
        /// </summary>
        public static void ShowRewardedAd(Action<bool> onFinished)
        {
            onFinished(rewardedAdReady && rewardedAdCompleted);
        }

        /// <summary>
        /// For tests only.
        /// </summary>
        public static void SetRewardedAdForTest(bool ready, bool completed)
        {
            rewardedAdReady = ready;
            rewardedAdCompleted = completed;
        }
    }
}
