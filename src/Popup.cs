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
		OpenChooser(MainManager.StoryMode ? "ChooseLevels" : "ChooseTopHits");
	}

	/// <summary>
	/// The chooser is opened over the main menu, so that its Back leads there.
	/// </summary>
	static void OpenChooser(string chooser)
	{
		ScreenManager.Instance().Open("MainMenu");
		ScreenManager.Instance().Open(chooser);
	}

	/// <summary>
	/// The last story stage is won: story mode ends and the top hits are offered.
	/// </summary>
	public void AfterFinishStoryMode()
	{
		LevelSaveManager.Instance.CompletedStoryModeStage = string.Empty;
		MainManager.StoryMode = false;
		OpenChooser("ChooseTopHits");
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
