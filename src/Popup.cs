using System;
using Assets.Scripts.Managers;

/// <summary>
/// A GUIElement opened over a screen, its context; ScreenManager keeps at most one popup open.
/// </summary>
public class Popup : GUIElement
{
	/// <summary>
	/// Goes on from a won level; it needs a way back from the level scene to the chooser.
	/// </summary>
	public virtual void NextStage()
	{
		throw new NotImplementedException("Menus and screens");
	}

	public void AfterFinishStoryMode()
	{
		throw new NotImplementedException("Menus and screens");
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
