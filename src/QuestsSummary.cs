/*
 * Runs the quest summary shown after a session. QuestsGUIAPI walks the quests and reports each one
 * back here; completed quests play their prize animations before the API moves on. Five seconds
 * after the last quest it calls Next. Leaving hides the level panel, resets the quest GUI and
 * prepares quests for a new session.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(QuestsGUIAPI))]
public class QuestsSummary : Popup
{
	public override void BeforeEnter()
	{
		context.ActivateElement<RectTransform>("UserLevelAndExp", true);
		GetComponent<QuestsGUIAPI>().SetContext(this);
		GetComponent<QuestsGUIAPI>().PrepareGUI(false);
	}

	public override void AfterEnter()
	{
		GetComponent<QuestsGUIAPI>().ActivateQuestsProgressAnimations();
	}

	public override void AfterLeave()
	{
		context.ActivateElement<RectTransform>("UserLevelAndExp", false);
		GetComponent<QuestsGUIAPI>().Reset();
		
		Assets.Scripts.Managers.Manager<MainManager>.Instance().QuestManager.PrepareQuestsForNewSession();
	}

	public override void APIProcessedEntity(GUIAPI guiAPIInstance, object processedEntity, Action nextAPIAction)
	{
		if (guiAPIInstance is QuestsGUIAPI)
		{
			var quest = processedEntity as Assets.Scripts.Quests.Quest;
			if (quest.IsCompleted)
			{
				// The animations run as a chain: soft currency, then hard currency, then
				// experience. nextAPIAction runs only after experience finishes, so quests animate
				// one at a time.
				Action UpdateExperienceWithQuestPrize = () =>
				{
					context.GetComponent<LevelAndExpGUIAPI>().ShowProgress(quest.Prize.experience, nextAPIAction);
				};
				Action UpdateHardCurrencyWithQuestPrize = () =>
				{
					context.GetComponent<HardCurrencyGUIAPI>().ShowProgress(quest.Prize.hardCurrency, UpdateExperienceWithQuestPrize);
				};
				context.GetComponent<SoftCurrencyGUIAPI>().ShowProgress(quest.Prize.softCurrency, UpdateHardCurrencyWithQuestPrize);
			}
			else
				nextAPIAction();
		}
	}

	public override void APIAllProcessingEnded(GUIAPI guiAPIInstance)
	{
		if (guiAPIInstance is QuestsGUIAPI)
		{
			TryStartCoroutine("QuestSummaryNext", WaitingActionCoroutine(() =>
			{
				print("APIAllProcessingEnded -> Execute NEXT action!!!");
				Next();
			}, 5f));
		}
	}
}
