/*
 * Shows every achievement as a slot built from a prefab and lets the player claim finished ones.
 * BeforeEnter reads the achievements from AchievementManager and creates a slot only for ids that
 * have none yet, so reopening the popup reuses slots. It then redraws every slot. Each redraw
 * rebinds the claim button to ClaimAchievement, which marks the achievement claimed, saves, grants
 * the prize, redraws that slot and refreshes the current screen's player stats.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Managers;
using Assets.Scripts.SaveSystem;

public class AchievementsBoard : Popup
{
	#region AchievementsBoardScrollSlot

	class ScrollDataSlot
	{
		public GUIElement slot;
		public AchievementSaveObject data;
		public int id;
	}

	#endregion
	
	#region Achievements Board Scroll Rect

	[Header("Achievements Scroll Rect")]
	public Transform slotPrefab;

	public Transform slotsContent;

	#endregion

	#region GUI Assets

	[Header("GUI Assets")]
	public Sprite imgTrophyBronze;
	public Sprite imgTrophySilver;
	public Sprite imgTrophyGold;

	public Sprite imgProgressBarInProgress;
	public Sprite imgProgressBarDone;

	#endregion

	/// <summary>
	/// Entries are only ever added, so each achievement id keeps one slot across openings of the
	/// popup.
	/// </summary>
	List<ScrollDataSlot> slots = new List<ScrollDataSlot>();

	/// <summary>
	/// Any other quality returns null, which leaves the trophy image with no sprite.
	/// </summary>
	private Sprite GetThrophyImage(AchievementQuality quality)
	{
		switch (quality)
		{
			case AchievementQuality.bronze:
				return imgTrophyBronze;

			case AchievementQuality.silver:
				return imgTrophySilver;

			case AchievementQuality.gold:
				return imgTrophyGold;
		}

		return null;
	}

	public override void BeforeEnter()
	{
		Manager<AchievementManager>.Instance().GetAchievements.ForEach(achievement =>
		{
			GUIElement slot = slots.Find(slot => slot.id.Equals(achievement.id))?.slot;
			if (slot == null)
			{
				slot = Instantiate(slotPrefab, slotsContent).GetComponent<GUIElement>();
				slots.Add(new ScrollDataSlot()
				{
					slot = slot,
					id = achievement.id,
					data = achievement
				});
			}

			// A hidden achievement stays invisible until it is done.
			slot.gameObject.SetActive(!achievement.hidden || achievement.Done);
		});
		
		// Update board
		UpdateAchievementSlots();
	}

	void ClaimAchievement(int id)
	{
		ScrollDataSlot slotData = slots.Find(e => e.id.Equals(id));
		AchievementSaveObject achievement = slotData?.data;
		
		if (achievement == null)
			return;
		
		// The achievement is marked claimed and saved before its prize is given. The redraw then
		// hides its claim button and prize icons.
		achievement.claimed = true;
		Manager<AchievementManager>.Instance().Save();

		Manager<MainManager>.Instance().GivePrize(achievement.prize);
		UpdateAchievementSlot(slotData);

		// Update player stats
		ScreenManager.Instance().GetCurrent().RefreshPlayerStatsUI(); 
	}

	void UpdateAchievementSlots()
	{
		slots.ForEach(scrollSlot =>
		{
			UpdateAchievementSlot(scrollSlot);
		});
	}

	void UpdateAchievementSlot(ScrollDataSlot scrollSlot)
	{
		// Get scroll element
		GUIElement slot = scrollSlot.slot;

		var achievement = scrollSlot.data;
		var prize = achievement.prize;
		int id = achievement.id;
		
		slot.SetText("AchievTitle", achievement.name);
		slot.SetText("AchievDescription", achievement.description);
		slot.GetElemByName<Image>("AchievQuality").sprite = GetThrophyImage(achievement.quality);

		slot.GetElemByName<Slider>("AchievProgress").value =  achievement.CompletionPercentage;
		slot.GetElemByName<Text>("AchievProgress").color = Color.white;
		slot.GetElemByName<Image>("AchievProgress").sprite = imgProgressBarInProgress;
			
		// This runs on every redraw, so the old listeners must be cleared first. Otherwise one
		// click would call ClaimAchievement once for each earlier redraw.
		slot.GetElemByName<Button>("AchievClaim").onClick.RemoveAllListeners();
		slot.GetElemByName<Button>("AchievClaim").onClick.AddListener(() =>
		{
			ClaimAchievement(id);
		});
		
		// Prize icons also hide when that prize amount is zero.
		slot.GetElemByName<Button>("AchievClaim").gameObject.SetActive(achievement.Done && !achievement.claimed);

		slot.GetElemByName<Image>("SoftCurrency").gameObject.SetActive(!achievement.claimed && prize.softCurrency > 0);
		slot.GetElemByName<Image>("HardCurrency").gameObject.SetActive(!achievement.claimed && prize.hardCurrency > 0);
		slot.GetElemByName<Image>("Experience").gameObject.SetActive(!achievement.claimed && prize.experience > 0);
		slot.SetText("SCValue", prize.softCurrency.ToString());
		slot.SetText("HCValue", prize.hardCurrency.ToString());
		slot.SetText("ExpValue", prize.experience.ToString());

		// The lines above reset the text colour and sprite to the in-progress look, so only done
		// and claimed achievements switch to the done look. All others show collected, capped at
		// the target, over a target of at least 1: 12 of 10 reads 10/10, and a target of 0 reads
		// 0/1.
		if (achievement.Done && achievement.claimed)
		{
			slot.SetText("AchievProgress", "Done!");
			slot.GetElemByName<Text>("AchievProgress").color = Color.black;
			slot.GetElemByName<Image>("AchievProgress").sprite = imgProgressBarDone;
		}
		else
		{
			// Set progress
			slot.SetText("AchievProgress", $"{Mathf.Min(achievement.TargetValue, achievement.collected)}/{Mathf.Max(1,achievement.TargetValue)}");
		}

	}
}
