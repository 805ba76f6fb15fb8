using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a star count: its children are the star images, the first N of them shown with the
/// sprite of the difficulty the stars were won at and the rest hidden.
/// </summary>
public class StarChanger : MonoBehaviour
{
	/// <summary>
	/// Indexed by the difficulty level's value.
	/// </summary>
	public List<Sprite> difficultySprites = new List<Sprite>();

	public void UpdateStars(int stars, MainManager.DifficultyLevel difficulty)
	{
		int spriteIndex = (int)difficulty;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform star = transform.GetChild(i);
			star.gameObject.SetActive(i < stars);

			Image image = star.GetComponent<Image>();
			if (image != null && spriteIndex < difficultySprites.Count)
				image.sprite = difficultySprites[spriteIndex];
		}
	}
}
