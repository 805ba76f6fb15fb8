/*
 * Shows the coin count in the matching text element. The count comes from the level save when
 * useLevelValues is set, and from the game save's soft currency otherwise.
 */
using UnityEngine;
using Assets.Scripts.Managers;

public class SoftCurrencyGUIAPI : GUIAPI {
	
	public int Currency { get { return Value; } }
	
	protected override int GetInitialValue() {
		return useLevelValues ? Manager<MainManager>.Instance().LevelSaveSystem().coins : Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject.SoftCurrency.GetValue();
	}

	protected override void UpdateGUI(int newValue) {
		context.SetText(useLevelValues ? "LevelCoins" : "Coins", newValue.ToString());
	}
}
