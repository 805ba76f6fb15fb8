using UnityEngine;
using Assets.Scripts.Managers;

public class PointsGUIAPI : GUIAPI {

	/// <summary>
	/// Points of the level just played when useLevelValues is set, else the best result of the
	/// chosen level and difficulty.
	/// </summary>
	protected override int GetInitialValue() {
		return useLevelValues ? Manager<MainManager>.Instance().LevelSaveSystem().points : LevelSaveManager.CurrentScore.bestResult.GetValue();
	}

	protected override void UpdateGUI(int newValue) {
		context.SetText(useLevelValues ? "LevelPoints" : "Points", newValue.ToString(), false);
	}
}
