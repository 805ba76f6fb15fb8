/*
 * Failure popup offering a rewarded ad. A completed ad adds one checkpoint start to the save data
 * and then calls HandleCheckpoints.
 */
using Assets.Scripts.Managers;

public class YouFailedPopup : Popup
{
	#region GUI initial method

	public override void BeforeEnter()
	{
		UpdateShowAdButtonState();
	}

	#endregion

	public void ShowRewardedVideo()
	{
		Manager<AdsManager>.Instance().ShowRewardedAd(RewardedVideoCallback);
	}

	private void RewardedVideoCallback(bool result)
	{
		// A skipped or failed ad grants nothing.
		if (!result)
			return;

		GameSaveSystem().Data().GameSaveObject.CheckpointStarts.AddValue(1);
		HandleCheckpoints();
	}

	private void UpdateShowAdButtonState()
	{
		GetElemByName<UnityEngine.UI.Button>("WatchAd").interactable = AdsManager.RewardedAdReady();
	}
}
