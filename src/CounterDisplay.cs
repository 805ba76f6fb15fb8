using System.Collections;
using UnityEngine;

/// <summary>
/// Pops its object: the scale jumps up and eases back to normal.
/// </summary>
public class CounterDisplay : MonoBehaviour
{
	public float popScale = 1.3f;
	public float duration = 0.2f;

	public void StartScaleAnimation()
	{
		StopAllCoroutines();
		StartCoroutine(ScaleAnimation());
	}

	IEnumerator ScaleAnimation()
	{
		float startTime = Time.realtimeSinceStartup;
		float t = 0;
		while (t < 1)
		{
			t = Mathf.Min(1, (Time.realtimeSinceStartup - startTime) / duration);
			float scale = Mathf.Lerp(popScale, 1, t);
			transform.localScale = new Vector3(scale, scale, 1);
			yield return null;
		}
	}
}
