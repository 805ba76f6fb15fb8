using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Managers;

public class LevelAndExpGUIAPI : GUIAPI {

	/// <summary>
	/// Reaching level n + 1 from level n takes n times this much experience.
	/// </summary>
	public const int EXP_PER_LEVEL = 100;

	protected override int GetInitialValue() {
		return Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject.Experience.GetValue();
	}

	/// <summary>
	/// Writes the player level into "UserLevel" and the experience within it into the "UserExp"
	/// slider, both inside the context's "UserLevelAndExp".
	/// </summary>
	protected override void UpdateGUI(int newValue) {
		int level = 1;
		int needed = EXP_PER_LEVEL;
		while (newValue >= needed) {
			newValue -= needed;
			level++;
			needed = level * EXP_PER_LEVEL;
		}

		context.SetText("UserLevel", level.ToString(), false);
		Slider exp = context.GetElemByName<Slider>("UserExp");
		if (exp != null) {
			exp.minValue = 0;
			exp.maxValue = needed;
			exp.value = newValue;
		}
	}
}
