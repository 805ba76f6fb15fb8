/*
 * Shows the game save's hard-currency count as text in the context's "Gems" element, starting from
 * the saved value.
 */
using UnityEngine;
using Assets.Scripts.Managers;

public class HardCurrencyGUIAPI : GUIAPI {

	protected override int GetInitialValue() {
		return Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject.HardCurrency.GetValue();
	}

	protected override void UpdateGUI(int newValue) {
		context.SetText("Gems", newValue.ToString(), false);
	}
}
