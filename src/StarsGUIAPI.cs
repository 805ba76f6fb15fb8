/*
 * Shows the level's star count by passing it, with the current difficulty level, to the
 * StarChanger named Stars.
 */
using UnityEngine;
using Assets.Scripts.Managers;

public class StarsGUIAPI : GUIAPI {
	
	public int Stars { get { return Value; } }
	
	protected override int GetInitialValue() {
		return Manager<MainManager>.Instance().LevelSaveSystem().stars;
	}

	protected override void UpdateGUI(int newValue) {
		StarChanger changer = context.GetElemByName<StarChanger>("Stars");
		changer.UpdateStars(newValue, Manager<MainManager>.Instance().GetCurrentDifficultyLevel());
	}
}
