/*
 * Shows the global ranking. GetRequestAction asks BackendService for it, and SetRemoteData parses
 * the JSON reply into remoteData and records the player's zero-based index. BeforeEnter builds one
 * slot per entry, colours the player's row and fills a separate pinned slot with the same entry.
 * While the list scrolls, Update shows the pinned slot only when the player's row is out of view.
 * AfterLeave destroys the slots and clears all state.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Managers;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Ranking : Popup
{
	#region Ranking Scroll Rect

	[Header("Ranking Scroll Rect")]
	public Transform slotPrefab;

	public Transform slotsContent;

	private float lastYScrollPosition;

	#endregion

	#region DataContainers

	class SlotData
	{
		public int rankingPlace;
		public string userNick;
		public int userScore;
	}

	class ScrollDataSlot
	{
		public GUIElement slot;
		public SlotData slotData;
	}

	#endregion

	List<SlotData> remoteData = new List<SlotData>();
	List<ScrollDataSlot> slots = new List<ScrollDataSlot>();
	/// <summary>
	/// A value of -1 means the player is not on the list. Every use as an index into slots is
	/// guarded by IsUserOnRankingList.
	/// </summary>
	int currentUserIndex = -1;

	#region Overrides

	public override void BeforeEnter()
	{
		InitRankingScrollRect();
	}

	public override void AfterLeave()
	{
		foreach (Transform slot in slotsContent)
			Destroy(slot.gameObject);
		
		currentUserIndex = -1;
		remoteData.Clear();
		slots.Clear();
		ActivateCurrentUserSpecialSlot(false);
	}

	public override void SetRemoteData(string jsonResponse)
	{
		JSONNode node = JSON.Parse(jsonResponse);
		JSONArray rankingList = node["ranking"] as JSONArray;
		// Entries are appended in reply order, which becomes the display order.
		foreach (JSONNode valueNode in rankingList)
		{
			remoteData.Add(new SlotData()
			{
				rankingPlace = valueNode["position"].AsInt,
				userNick = valueNode["name"].Value,
				userScore = valueNode["points"].AsInt
			});
		}
		
		// playerPosition is one-based; a position outside the list leaves the player unranked.
		if (node["playerPosition"].AsInt >= 1 && node["playerPosition"].AsInt <= remoteData.Count)
			currentUserIndex = node["playerPosition"].AsInt - 1;
	}

	bool IsUserOnRankingList()
	{
		return currentUserIndex > -1;
	}

	public override Action GetRequestAction(Action<bool, string> onSuccess, Action<bool, string> onFailure)
	{
		return delegate () {
			Manager<BackendService>.Instance().GetGlobalRanking(onSuccess, onFailure);
		};
	}

	#endregion

	#region RankingList Management methods

	public void InitRankingScrollRect()
	{
		int index = 0;
		// index counts rows in remoteData order so it lines up with currentUserIndex. Only that
		// row gets the highlight colour; other rows keep the prefab's colours.
		remoteData.ForEach(rankingSlotData =>
		{
			var slot = Instantiate(slotPrefab, slotsContent).GetComponent<GUIElement>();
			slots.Add(new ScrollDataSlot()
			{
				slot = slot,
				slotData = rankingSlotData
			});
			PrepareRankingSlot(slot, rankingSlotData, (index == currentUserIndex ? "#bc018a" : null));
			index++;
		});
		
		// The pinned slot gets the player's entry without the highlight colour. Update decides
		// whether its container is shown.
		if (IsUserOnRankingList())
			PrepareRankingSlot(GetElemByName<GUIElement>("CurrentUserSpecialSlot"),
				slots[currentUserIndex].slotData);
		
		// This is the baseline that ScrollInMotion compares against, so no motion is reported
		// until the content actually moves.
		lastYScrollPosition = slotsContent.GetComponent<RectTransform>().position.y;
	}

	private void PrepareRankingSlot(GUIElement slot, SlotData slotData, string htmlColor = null)
	{

		// Fill slot data
		slot.SetText("RankingPlace", slotData.rankingPlace.ToString());
		slot.SetText("UserNick", slotData.userNick);
		slot.SetText("UserScore", slotData.userScore.ToString());

		// Change colors if is user slot
		if (htmlColor != null)
		{
			Color color = new Color();
			// If the colour string cannot be parsed, the text colours stay unchanged.
			if (ColorUtility.TryParseHtmlString(htmlColor, out color))
			{
				slot.GetElemByName<Text>("RankingPlace").color = color;
				slot.GetElemByName<Text>("UserNick").color = color;
				slot.GetElemByName<Text>("UserScore").color = color;
			}
		}
		
		// Show slot
		slot.Activate();
	}
	
	#endregion

	#region Runtime methods

	private void Update()
	{
		// Visibility is rechecked only on frames where the content's y position changed.
		if (!IsActive() || !IsUserOnRankingList() || slotsContent.childCount < 1 || !ScrollInMotion())
			return;

		// The viewport is the content's parent. The margins move the band's bottom up by 50 and
		// its top down by 20, so the pinned slot appears as the player's row nears either edge.
		ActivateCurrentUserSpecialSlot(!IsElementInViewPort(slotsContent.parent.GetComponent<RectTransform>(), slots[currentUserIndex].slot.gameObject.GetComponent<RectTransform>(), -20f, 50f));
	}

	private void ActivateCurrentUserSpecialSlot(bool active)
	{
		this.ActivateElement<RectTransform>("CurrentUserSpecialSlotContainer", active);
	}
	
	/// <summary>
	/// Reading the position also stores it as the new baseline, so each movement is reported on
	/// only one call.
	/// </summary>
	bool ScrollInMotion()
	{
		float yPosition = slotsContent.GetComponent<RectTransform>().position.y;
		if (yPosition != lastYScrollPosition)
		{
			lastYScrollPosition = yPosition;
			return true;
		}

		return false;
	}
	
	// https://stackoverflow.com/questions/35780910/checking-if-recttransform-is-visible-inside-another-recttransform
	bool IsElementInViewPort(RectTransform viewport, RectTransform element, float topMargin = 0, float bottomMargin = 0)
	{
		Vector3[] corners = new Vector3[4];
		element.GetWorldCorners(corners);
		Vector3[] viewportCorners = new Vector3[4];
		viewport.GetWorldCorners(viewportCorners);

		bool visible = false;
		
		// One corner inside the band is enough, so a partly visible row counts as visible. Only y
		// is compared.
		foreach (var corner in corners)
		{
			if (corner.y > viewportCorners[0].y + bottomMargin && corner.y < viewportCorners[1].y + topMargin)
			{
				visible = true;
				break;
			} 
		}

		return visible;
	}
	#endregion
}
