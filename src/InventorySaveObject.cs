/*
 * Records the skins the player owns and the one currently selected, which is empty by default.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Managers;

[System.Serializable]
public class InventorySaveObject
{
	public List<string> skinsObtained = new List<string>();
	public string skinSelected = string.Empty;

	public InventorySaveObject()
	{
	}
}
