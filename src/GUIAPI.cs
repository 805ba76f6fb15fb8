using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Shows one value (coins, stars, points, experience...) inside its context element and animates
/// its changes. Subclasses say where the value comes from and how it is drawn.
/// </summary>
public class GUIAPI : MonoBehaviourWrapper
{
	private const string PROGRESS = "progress";

	protected GUIElement context;
	protected bool useLevelValues;

	public int Value { get; set; }

	/// <summary>
	/// Level values are the ones of the level just played; setting this reloads Value.
	/// </summary>
	public bool UseLevelValues
	{
		get { return useLevelValues; }
		set
		{
			useLevelValues = value;
			Value = GetInitialValue();
		}
	}

	public void SetContext(GUIElement newContext)
	{
		context = newContext;
		Value = GetInitialValue();
	}

	protected virtual int GetInitialValue()
	{
		return 0;
	}

	protected virtual void UpdateGUI(int newValue)
	{
	}

	public void PrepareGUI()
	{
		Value = GetInitialValue();
		UpdateGUI(Value);
	}

	/// <summary>
	/// Draws the given number and leaves Value as it is.
	/// </summary>
	public void PrepareGUI(int shownValue)
	{
		UpdateGUI(shownValue);
	}

	/// <summary>
	/// Adds delta to Value and counts the display up (or down) to it, then calls done.
	/// </summary>
	public void ShowProgress(int delta, Action done)
	{
		int from = Value;
		Value += delta;
		Animate(from, Value, done);
	}

	public void ShowProgressFromZeroToCurrent(Action done)
	{
		Animate(0, Value, done);
	}

	private void Animate(int from, int to, Action done)
	{
		TryStopCoroutine(PROGRESS);
		if (from == to)
		{
			UpdateGUI(to);
			done?.Invoke();
			return;
		}
		TryStartCoroutine(PROGRESS, ProgressCoroutine(from, to, done));
	}

	private IEnumerator ProgressCoroutine(int from, int to, Action done)
	{
		int count = Math.Abs(to - from);
		int step = GetEntityProcessingStep(count) * Math.Sign(to - from);
		float tick = GetEntityProcessingTimebreak(count);

		int current = from;
		while (current != to)
		{
			current = step > 0 ? Math.Min(current + step, to) : Math.Max(current + step, to);
			UpdateGUI(current);
			yield return new WaitForSecondsRealtime(tick);
		}
		done?.Invoke();
	}

	/// <summary>
	/// The pause between two steps of counting count entities; about one second in all.
	/// </summary>
	protected float GetEntityProcessingTimebreak(int count)
	{
		return count <= 0 ? 0 : Mathf.Min(0.05f, (float)GetEntityProcessingStep(count) / count);
	}

	/// <summary>
	/// How many entities one step counts: at most about twenty steps.
	/// </summary>
	protected int GetEntityProcessingStep(int count)
	{
		return Math.Max(1, (count + 19) / 20);
	}

	public virtual void Reset()
	{
		TryStopCoroutine(PROGRESS);
		context = null;
		Value = 0;
		useLevelValues = false;
	}
}
