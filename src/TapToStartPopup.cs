/*
 * Sets up the tap-to-start popup according to tutorial mode. In the tutorial it hides the
 * multiplier, quests and powerup panels and skips the enter and leave steps. Otherwise it prepares
 * the quests GUI and shows the first selected powerup's translated title and icon. When a points
 * multiplier is set, it hides the current screen's points counter and shows the multiplier;
 * AfterLeave brings the counter back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Managers;
using Assets.Scripts.Quests;

[RequireComponent(typeof(QuestsGUIAPI))]
public class TapToStartPopup : Popup
{
	[Header("Placeholder textures")]
	public List<Sprite> sprites = new List<Sprite>();

	public override void BeforeEnter()
	{
		ActivateElement<RectTransform>("SkinsMultiplier", !MainManager.TutorialMode);
		ActivateElement<RectTransform>("QuestsPanel", !MainManager.TutorialMode);

		if (MainManager.TutorialMode)
		{
			// Just desactivate powerup info
			ActivateElement<RectTransform>("ActivePowerup", false);
		}
		else
		{
			GetComponent<QuestsGUIAPI>().SetContext(this);
			GetComponent<QuestsGUIAPI>().PrepareGUI(true);

			InventoryManager inventoryManager = Manager<MainManager>.Instance().InventoryManager;

			// The string "null" marks that no powerup is selected. Only the first selected powerup
			// is shown.
			string activePowerupId = inventoryManager.PowerupsSelected.Count > 0 ? inventoryManager.PowerupsSelected[0] : "null";

			ActivateElement<RectTransform>("ActivePowerup", !activePowerupId.Equals("null"));

			if (!activePowerupId.Equals("null"))
			{
				GetElemByName<Text>("ActivePowerupValue").text = i18n.__(inventoryManager.GetPowerupData(activePowerupId).title);

				// Icons are matched by position: sprites must follow the order of PowerupsData,
				// and the powerup's index there picks its sprite.
				List<string> powerupIds = new List<string>();
				inventoryManager.PowerupsData.ForEach(e =>
				{
					powerupIds.Add(e.itemId);
				});

				GetElemByName<Image>("ActivePowerupIcon").sprite = sprites[powerupIds.IndexOf(activePowerupId)];
			}

			// Check multiplier
			float multiplier = GameObjects.GetGameManager().GetPointsMultiplier();
			// Only a positive multiplier replaces the points counter; its value is shown prefixed
			// with "x", e.g. x2.
			if (multiplier > 0)
			{
				// Desactivate points info
				ScreenManager.Instance().GetCurrent().GetElemByName<Text>("PointsCount").gameObject.SetActive(false);

				// Set multiplier data
				GetElemByName<Text>("SkinsMultiplierValue").text = "x" + multiplier;
			}
		}
	}

	public override void AfterEnter()
	{
		if (MainManager.TutorialMode)
			return;
		
		GetComponent<QuestsGUIAPI>().ActivateQuestsWaitingTimerVisualizations();
	}

	public override void AfterLeave()
	{
		if (MainManager.TutorialMode)
			return;
		
		GetComponent<QuestsGUIAPI>().Reset();
		ScreenManager.Instance().GetCurrent().GetElemByName<Text>("PointsCount").gameObject.SetActive(true);
	}
}
