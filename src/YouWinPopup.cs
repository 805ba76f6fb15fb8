/*
 * Win popup that works out the level prize from difficulty, stars earned and level number, grants
 * it and animates the results. BeforeEnter binds the points, stars and soft currency APIs to this
 * popup using level values. RefreshStatesAndValues prepares them at 0 and grants the prize.
 * AfterEnter plays points, stars, level coins, global coins and experience in that order, each
 * step started by the previous one's callback. On the last story-mode level, NextStage calls
 * AfterFinishStoryMode instead.
 */
using UnityEngine;
using System;
using Assets.Scripts.Enums;
using Assets.Scripts.Managers;

[RequireComponent(typeof(SoftCurrencyGUIAPI), typeof(StarsGUIAPI), typeof(PointsGUIAPI))]
public class YouWinPopup : Popup
{
	Prize levelAccomplishmentPrize;
	
	public override void BeforeEnter()
	{
		context.ActivateElement<RectTransform>("UserLevelAndExp", true);

		GetComponent<PointsGUIAPI>().SetContext(this);
		GetComponent<PointsGUIAPI>().UseLevelValues = true;

		GetComponent<StarsGUIAPI>().SetContext(this);
		
		GetComponent<SoftCurrencyGUIAPI>().SetContext(this);
		GetComponent<SoftCurrencyGUIAPI>().UseLevelValues = true;
	}

	public override void RefreshStatesAndValues()
	{
		base.RefreshStatesAndValues();

		// The stars GUI is prepared before its Stars value is read for the prize.
		GetComponent<StarsGUIAPI>().PrepareGUI(0);

		GameManager gameManager = GameObjects.GetGameManager();
		levelAccomplishmentPrize = MainManager.CalculateLevelPrize(gameManager.CurrentDifficulty,
			GetComponent<StarsGUIAPI>().Stars,
			Manager<MainManager>.Instance().GetLevelNumber(gameManager.CurrentLevelName));
		
		GetComponent<SoftCurrencyGUIAPI>().Value = levelAccomplishmentPrize.softCurrency;
		GetComponent<SoftCurrencyGUIAPI>().PrepareGUI(0);
		
		GetComponent<PointsGUIAPI>().PrepareGUI(0);
		
		GivePrize(levelAccomplishmentPrize);

		SetText("NextStage", MainManager.StoryMode ? "{Next Stage}" : "{GoToLevelSelect}");
	}

	public override void NextStage()
	{
		if (MainManager.StoryMode &&
		    Manager<MainManager>.Instance().IsLastStoryModeLevel(GameObjects.GetGameManager().CurrentLevelName))
		{
			AfterFinishStoryMode();
		}
		else
		{
			base.NextStage();
		}
	}

	public override void AfterEnter()
	{
		Action UpdateExperience = () =>
		{
			// Experience is the last step, so its callback does nothing.
			context.GetComponent<LevelAndExpGUIAPI>().ShowProgress(levelAccomplishmentPrize.experience, () => { });
		};
		
		Action UpdateGlobalCoins = () =>
		{
			context.GetComponent<SoftCurrencyGUIAPI>().ShowProgress(levelAccomplishmentPrize.softCurrency, UpdateExperience);
		};
		
		Action UpdateLevelCoins = () =>
		{
			GetComponent<SoftCurrencyGUIAPI>().ShowProgressFromZeroToCurrent(UpdateGlobalCoins);
		};
		
		Action UpdateLevelStars = () =>
		{
			GetComponent<StarsGUIAPI>().ShowProgressFromZeroToCurrent(UpdateLevelCoins);
		};
		
		GetComponent<PointsGUIAPI>().ShowProgressFromZeroToCurrent(UpdateLevelStars);
	}

	/// <summary>
	/// Hiding the shared level panel and resetting all three APIs undoes what BeforeEnter and
	/// RefreshStatesAndValues set up.
	/// </summary>
	public override void AfterLeave()
	{
		context.ActivateElement<RectTransform>("UserLevelAndExp", false);
		GetComponent<SoftCurrencyGUIAPI>().Reset();
		GetComponent<PointsGUIAPI>().Reset();
		GetComponent<StarsGUIAPI>().Reset();
	}
}
