/*
 * Drives the quest panel of the context screen, filling each slot with quest texts and playing
 * progress and cooldown animations. PrepareGUI writes the texts and hides overlays.
 * ActivateQuestsProgressAnimations then queues changed quests and animates them one at a time.
 * Each UpdateQuestProgress reports to context with ProcessQuestSlotsChain as its continuation,
 * until the queue is empty and APIAllProcessingEnded is sent. Completed quests run a per-slot
 * countdown coroutine that rebuilds the panel once the wait has elapsed. Coroutines are keyed by
 * slot number, so a slot's progress and countdown coroutines share one key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Quests;
using Language;

public class QuestsGUIAPI : GUIAPI
{
    I18n i18n = I18n.Instance;
    /// <summary>
    /// Slots whose changed quests still await their progress animation, processed first in, first
    /// out.
    /// </summary>
    Queue<int> questSlotsUnprocessed = new Queue<int>();

    /// <summary>
    /// Fetched anew from QuestManager on each access, so a slot index refers to whatever list is
    /// current at that moment.
    /// </summary>
    List<Quest> Quests
    {
        get
        {
            return Manager<MainManager>.Instance().QuestManager.GetActiveQuests();
        }
    }

    // different scripts might handle the quests on different ways
    // however they should share quest slots to not conflict with their animations
    protected void TryStartCoroutine(int slotId, IEnumerator coroutine)
    {
        TryStartCoroutine(slotId.ToString(), coroutine);
    }

    public void PrepareGUI(bool refreshActiveQuestList)
    {
        if (refreshActiveQuestList)
        {
            Manager<MainManager>.Instance().QuestManager.RefreshActiveQuestsList();
        }
        // slotId is incremented inside the lambda, so slots are numbered 0, 1, 2 in list order.
        int slotId = 0;
        Quests.ForEach((quest) => PrepareQuestSlot(quest, slotId++));
    }

    // needs to be run after the scene's visible
    public void ActivateQuestsProgressAnimations()
    {
        for (int slotId = 0; slotId < Quests.Count; slotId++)
        {
            Quest quest = Quests[slotId];

            if (quest.HasChanged)
            {
                // The bar is reset to the remembered value so the animation starts where the
                // player last saw it.
                PrepareQuestProgressGUI(quest, quest.RememberedCollected, slotId);
                questSlotsUnprocessed.Enqueue(slotId);
            }
            else if (quest.IsCompleted)
            {
                context.ActivateElement<RectTransform>("QuestCompletionInfo." + slotId, true);
                context.ActivateElement<Image>("CompletedQuestMask." + slotId, true);
                context.ActivateElement<Text>("QuestIsCompletedLabel." + slotId, true);

                // Completed quests skip the chain and go straight to their countdown.
                TryStartCoroutine(slotId, UpdateQuestWaitingTimerVisualization(slotId));
            }
        }

        // Starts the chain. With nothing queued, it reports at once that all processing ended.
        ProcessQuestSlotsChain();
    }

    public void ActivateQuestsWaitingTimerVisualizations()
    {
        for (int slotId = 0; slotId < Quests.Count; slotId++)
        {
            Quest quest = Quests[slotId];

            context.ActivateElement<RectTransform>("TimeToNewQuest." + slotId, quest.IsCompleted);
            context.ActivateElement<Image>("CompletedQuestMask." + slotId, quest.IsCompleted);
            context.ActivateElement<RectTransform>("QuestCompletionInfo." + slotId, quest.IsCompleted);
            context.ActivateElement<Text>("QuestIsCompletedLabel." + slotId, quest.IsCompleted);
            context.ActivateElement<Button>("SkipWaitingQuest." + slotId, quest.IsCompleted);

            // The exchange button shows only for quests that are neither done nor completed.
            context.ActivateElement<Button>("ExchangeUnfinishedQuest." + slotId, !quest.IsDone && !quest.IsCompleted);

            if (quest.IsCompleted)
            {
                TryStartCoroutine(slotId, UpdateQuestWaitingTimerVisualization(slotId));
                context.EnableButton("SkipWaitingQuest." + slotId, Manager<MainManager>.Instance().QuestManager.CanExchangeQuestOnDemand());
            }
            else if (!quest.IsDone)
            {
                // Stops any countdown left over from when this slot held a completed quest.
                TryStopCoroutine(slotId.ToString());
                context.EnableButton("ExchangeUnfinishedQuest." + slotId, Manager<MainManager>.Instance().QuestManager.CanExchangeUnfinishedQuest());
            }
        }
    }

    IEnumerator UpdateQuestProgress(Quest quest, int slotId)
    {
        // set up the initial state
        float currentProgress = quest.RememberedCollected;
        PrepareQuestProgressGUI(quest, currentProgress, slotId);

        // If 2 were remembered and 7 are collected, 5 values remain. The step size and pause
        // between steps are derived from that count.
        int valuesToProcess = (int)(quest.Collected() - currentProgress);
        float tick = GetEntityProcessingTimebreak(valuesToProcess);
        int step = GetEntityProcessingStep(valuesToProcess);

        // animate the progress
        while (currentProgress < quest.Collected())
        {
            // Min caps the last step: from 6 with a step of 3 the bar goes to 7, not 9.
            currentProgress = Mathf.Min(currentProgress + step, quest.Collected());
            PrepareQuestProgressGUI(quest, currentProgress, slotId);

            yield return new WaitForSecondsRealtime(tick);
        }

        // A quest that reached its target reveals the completion overlay and then the coin and exp
        // prizes, 0.2 and 0.3 s apart, before the prize is granted.
        if (quest.IsDone)
        {
            context.ActivateElement<RectTransform>("QuestCompletionInfo." + slotId, true);
            context.ActivateElement<Image>("CompletedQuestMask." + slotId, true);
            context.ActivateElement<Text>("QuestIsCompletedLabel." + slotId, true);

            yield return new WaitForSecondsRealtime(0.2f);
            context.ActivateElement<RectTransform>("QuestCoinsPrize." + slotId, true);
            yield return new WaitForSecondsRealtime(0.3f);
            context.ActivateElement<Text>("QuestExpPrize." + slotId, true);

            // award prize for completing this quest and mark the quest as completed
            // this method will set that we received and saved it
            // so if we somehow crash and re-enter this function - funds will not be dublicated
            quest.TryGivePrizeAndSetAsCompleted();
        }

        TryStopCoroutine(slotId.ToString());

        // let others know we're done
        context.APIProcessedEntity(this, quest, ProcessQuestSlotsChain);
    }

    void ProcessQuestSlotsChain()
    {
        // if there are no pending tasks left
        // let everyone know we're done
        if (questSlotsUnprocessed.Count == 0)
        {
            // No pending slots remain, so context is told the whole quest panel has finished
            // processing.
            context.APIAllProcessingEnded(this);
        }
        else // chain up and proceed to the next pending task
        {
            int slotId = questSlotsUnprocessed.Dequeue();
            // The next slot starts only when the previous animation hands control back, so
            // animations run one after another.
            TryStartCoroutine(slotId, UpdateQuestProgress(Quests[slotId], slotId));
        }
    }

    void PrepareQuestProgressGUI(Quest quest, float questCollectedAsProgress, int slotId)
    {
        Slider slider = context.GetSlider("QuestProgress." + slotId, false);
        slider.minValue = 0;
        slider.maxValue = quest.DesiredCount();
        slider.value = questCollectedAsProgress;
        slider.wholeNumbers = false;

        context.SetText("CompletionStatus." + slotId, questCollectedAsProgress.ToString() + " / " + quest.DesiredCount().ToString(), false);
    }

    // just prepares the texts out of the model
    // without any special visual modificators
    void PrepareQuestSlot(Quest quest, int slotId)
    {
        context.SetText("Description." + slotId, quest.Name, false);

        // progress bar, current progress, quest completion time left
        PrepareQuestProgressGUI(quest, quest.Collected(), slotId);

        // EXCHANGE UNDONE QUEST
        context.SetText("NeededCoins." + slotId, QuestManager.SkipQuestCostInSoftCurrency.ToString(), false);

        // SKIP
        context.SetText("NeededHC." + slotId, QuestManager.SkipWaitingCostInHardCurrency.ToString(), false);

        // on completion
        context.SetText("QuestCoinsPrize." + slotId, quest.Prize.softCurrency.ToString(), false);
        // Prize texts are filled now but stay hidden until UpdateQuestProgress reveals them.
        context.SetText("QuestExpPrize." + slotId, "+ " + quest.Prize.experience.ToString() + " exp", false);

        // show and hide appropriate game objects
        context.GetElemByName<Text>("Header." + slotId).text = i18n.__("{QuestNo{0}}", (slotId + 1).ToString());
        // All overlays start hidden; the activation methods reveal only those matching each
        // quest's state.
        context.ActivateElement<RectTransform>("TimeToNewQuest." + slotId, false);
        context.ActivateElement<Image>("CompletedQuestMask." + slotId, false);
        context.ActivateElement<Button>("SkipWaitingQuest." + slotId, false);
        context.ActivateElement<Button>("ExchangeUnfinishedQuest." + slotId, false);
        context.ActivateElement<RectTransform>("QuestCompletionInfo." + slotId, false);
        context.ActivateElement<Text>("QuestIsCompletedLabel." + slotId, false);
        context.ActivateElement<RectTransform>("QuestCoinsPrize." + slotId, false);
        context.ActivateElement<Text>("QuestExpPrize." + slotId, false);
    }

    public override void Reset()
    {
        base.Reset();
        // Pending slots are dropped so a reset never resumes an old chain.
        questSlotsUnprocessed.Clear();
    }

    IEnumerator UpdateQuestWaitingTimerVisualization(int slotId)
    {
        context.ActivateElement<RectTransform>("TimeToNewQuest." + slotId, Quests[slotId].IsCompleted);
        // Remaining ticks are shown as hours, minutes and seconds, so 90 minutes reads 01:30:00.
        context.SetText("TimeToNewQuestTimer." + slotId, TimeSpan.FromTicks(Quests[slotId].TicksLeftToElapse).ToString(@"hh\:mm\:ss"), false);

        // The timer text refreshes twice a second while at least one second is left.
        while (TimeSpan.FromTicks(Quests[slotId].TicksLeftToElapse).TotalSeconds >= 1)
        {
            context.SetText("TimeToNewQuestTimer." + slotId, TimeSpan.FromTicks(Quests[slotId].TicksLeftToElapse).ToString(@"hh\:mm\:ss"), false);
            yield return new WaitForSecondsRealtime(0.5f);
        }

        // Under one second, the panel is rebuilt with a refreshed active list every 0.2 s. This
        // repeats until Quests[slotId] again reports at least one second left.
        while (TimeSpan.FromTicks(Quests[slotId].TicksLeftToElapse).TotalSeconds < 1)
        {
            PrepareGUI(true);
            ActivateQuestsWaitingTimerVisualizations();

            yield return new WaitForSecondsRealtime(0.2f);
        }

        TryStopCoroutine(slotId.ToString());

        PrepareGUI(true);
        ActivateQuestsWaitingTimerVisualizations();
    }

    public void SkipWaitingQuest(int slotId)
    {
        // When skipping is not allowed, nothing changes.
        if (!Manager<MainManager>.Instance().QuestManager.CanExchangeQuestOnDemand()) return;

        TryStopCoroutine(slotId.ToString());

        Manager<MainManager>.Instance().QuestManager.SkipWaitingQuest(slotId);

        // Rebuilds the panel without asking QuestManager to refresh its active list.
        PrepareGUI(false);
        ActivateQuestsWaitingTimerVisualizations();
    }

    public void ExchangeUnfinishedQuest(int slotId)
    {
        // When exchanging is not allowed, nothing changes.
        if (!Manager<MainManager>.Instance().QuestManager.CanExchangeUnfinishedQuest()) return;
        Manager<MainManager>.Instance().QuestManager.ExchangeUnfinishedQuest(slotId);

        PrepareGUI(false);
        ActivateQuestsWaitingTimerVisualizations();
    }
}
