using Assets.Scripts.Managers;

/// <summary>
/// A GUIElement opened over a screen, its context; ScreenManager keeps at most one popup open.
/// </summary>
public class Popup : GUIElement
{
	/// <summary>
	/// Goes on from a won level to the level chooser (every scene carries the menus); in story
	/// mode the chooser then centres on the stage after this one.
	/// </summary>
	public virtual void NextStage()
	{
		if (MainManager.StoryMode)
			LevelSaveManager.Instance.CompletedStoryModeStage = GameObjects.GetGameManager().CurrentLevelName;
		ScreenManager.Instance().Open(MainManager.StoryMode ? "ChooseLevels" : "ChooseTopHits");
	}

	/// <summary>
	/// The last story stage is won: story mode ends and the top hits are offered.
	/// </summary>
	public void AfterFinishStoryMode()
	{
		LevelSaveManager.Instance.CompletedStoryModeStage = string.Empty;
		MainManager.StoryMode = false;
		ScreenManager.Instance().Open("ChooseTopHits");
	}

	public void GivePrize(Prize prize)
	{
		Manager<MainManager>.Instance().GivePrize(prize);
	}

	/// <summary>
	/// Shows the saved checkpoint starts; a restart from a checkpoint needs at least one.
	/// </summary>
	public void HandleCheckpoints()
	{
		int checkpointStarts = GameSaveSystem().Data().GameSaveObject.CheckpointStarts.GetValue();
		SetText("CheckpointStarts", checkpointStarts.ToString(), false);
		EnableButton("RepeatFromCheckpoint", checkpointStarts > 0);
	}
}
