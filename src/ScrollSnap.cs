/*
 * Snaps a horizontal scroll panel to the item nearest a center marker and reports selection
 * changes to a listener screen. SetupElements must run first: it caches the marker's x position,
 * the item width and the panel position for the selected index. Each frame that scrolling is
 * enabled, Update picks the nearest item and notifies the listener when it changes. It then scales
 * the items and eases the panel to the snap position. ScrollRectMoved marks user input, which
 * pauses snapping until the drag slows and the mouse is released.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScrollSnap : MonoBehaviour
{
	[Header("References Setup")]
	public SingleScreen listener;
	public RectTransform contentsPanel;
	public RectTransform rectCenter;
	public ScrollRect rectPanel;
	/// <summary>
	/// Width of one item; after rounding, the snap position moves by this much per index.
	/// </summary>
	public float forcedContentWidth;

	public List<RectTransform> contents = new List<RectTransform>();
	
	[Header("Snap visuals")]
	public bool scalingEnabled = true;
	[Range(0f, 1f)] public float minScale = 0.1f;

	/// <summary>
	/// A drag still counts as user input while the horizontal velocity stays above this value.
	/// </summary>
	public float inputThreshold = 30;

	private int selectedIndex;
	public int SelectedIndex {
		get { return selectedIndex; }
		set { selectedIndex = value; }
	}

	private bool scrollEnabled;
	public bool ScrollEnabled {
		get { return scrollEnabled; }
		set { scrollEnabled = value; }
	}

	private bool userInput;
	private Vector3 scaleDeltaStep;
	private float snapPosition;
	/// <summary>
	/// Fraction of the ScrollRect's width at which the selected item is anchored.
	/// </summary>
	public float horizontalOffset = 0.5f;
	private float anchorHorizontalOffset;
	private float rectCenterPositionX;
	private float contentWidth;
	private int scrollId;

	public void SetupElements(int scrollId = 0)
	{
		if (contents.Count < 1 || !rectCenter) return;

		this.scrollId = scrollId;
		// Each scale step is a twentieth of the scale range; with minScale 0.1 that is 0.045 per
		// axis.
		var range = 1f - minScale;
		var deltaScale = range / 20f;
		scaleDeltaStep = new Vector3 (deltaScale, deltaScale, deltaScale);

		rectCenterPositionX = rectCenter.position.x;
		contentWidth = Mathf.Round(forcedContentWidth);

		anchorHorizontalOffset = horizontalOffset * rectPanel.GetComponent<RectTransform>().rect.width;

		// With item width 200, index 2, a ScrollRect 800 wide and offset 0.5, the anchor is 400
		// and the snap position is -400 + 400 = 0.
		snapPosition = -contentWidth * selectedIndex + anchorHorizontalOffset;

		contentsPanel.anchoredPosition = new Vector2 (snapPosition, contentsPanel.anchoredPosition.y);
	}

	void Update () {
		if (!scrollEnabled) return;

		// A destroyed first item turns scrolling off.
		if(contents.Count > 0 && !contents[0]) {
			scrollEnabled = false;
			return;
		}

		// First get index with the closest distance
		var _selectedIndex = selectedIndex;
		// The search starts from the current selection and switches only on a strictly smaller
		// distance, so a tie keeps the current index.
		var _min = Mathf.Abs (rectCenterPositionX - contents [_selectedIndex].position.x);
		for (int i = 0; i < contents.Count; i++) {
			var _distToCenter = Mathf.Abs(rectCenterPositionX - contents[i].position.x);
			if (_min > _distToCenter) {
				_min = _distToCenter;
				_selectedIndex = i;
			}
		}
		// Don't fire callback and assign if value is unchanged
		if (selectedIndex != _selectedIndex)
		{
			selectedIndex = _selectedIndex;
			PushElementChange(selectedIndex);
			snapPosition = -contentWidth * selectedIndex + anchorHorizontalOffset;
		}

		// Once set, user input lasts only while the velocity is above inputThreshold or the left
		// mouse button is held. It is set again only by ScrollRectMoved.
		userInput = userInput && (Mathf.Abs(rectPanel.velocity.x) > inputThreshold || Input.GetMouseButton(0));
		ScaleContent(selectedIndex);
		MoveScrollRect(snapPosition);
	}

	void PushElementChange(int selectedIndex)
	{
		if (!listener) return;
		listener.OnScrollElementChanged(scrollId, selectedIndex);
	}

	void MoveScrollRect(float pos)
	{
		if (userInput) return;

		// Within 1 unit the panel jumps to the target. Otherwise it moves deltaTime * 5 of the
		// remaining way, about 8% per frame at 60 fps.
		float posX = Mathf.Abs (contentsPanel.anchoredPosition.x - pos) < 1 ? pos : Mathf.Lerp (contentsPanel.anchoredPosition.x, pos, Time.deltaTime * 5.0f);
		contentsPanel.anchoredPosition = new Vector2 (posX, contentsPanel.anchoredPosition.y);
	}

	public void ScrollRectMoved()
	{
		// Stopping the ScrollRect's inertia and flagging input makes MoveScrollRect leave the
		// panel to the drag.
		rectPanel.StopMovement ();
		userInput = true;
	}

 	void ScaleContent (int index) {
		if (!scalingEnabled) return;

		var deltaDiff = Time.deltaTime * 5.0f;

		contents.ForEach((RectTransform slot) => {
			var isActive = contents.IndexOf (slot) == index;

			// The children of each slot are scaled, not the slot itself.
			foreach (Transform content in slot) {
				var direction = 0;

				if (isActive && content.localScale.x < 1f) {
					direction = 1;
				}

				if (!isActive && content.localScale.x > minScale) {
					direction = -1;
				}

				if (direction != 0) {
					// The step interpolates between scaleDeltaStep and the current scale, then the
					// result is clamped to minScale..1. At scale 1 and deltaTime 0.016, the step
					// is 0.045 + 0.955 * 0.08 ≈ 0.121, so the scale becomes about 0.879.
					content.localScale += direction * Vector3.Lerp (scaleDeltaStep, content.localScale, deltaDiff);
					content.localScale = Vector3.Min (content.localScale, new Vector3 (1f, 1f, 1f));
					content.localScale = Vector3.Max (content.localScale, new Vector3 (minScale, minScale, minScale));
				}
			}
		});
	}
}
