using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Managers;
using Language;

/// <summary>
/// Base of the screens, popups, dialogs and slots: finds child elements by name (inactive ones
/// too), shows and hides itself through a CanvasGroup, and holds the enter/leave hooks that
/// ScreenManager calls. It declares no Awake or Start, so subclasses may declare their own.
/// </summary>
public class GUIElement : MonoBehaviourWrapper
{
	public float fadeInDuration = 0.3f;
	public float fadeOutDuration = 0.3f;

	/// <summary>
	/// Opened by Next when no next action was set.
	/// </summary>
	public string nextScreenName;
	public string nextPopupName;

	protected I18n i18n = I18n.Instance;

	/// <summary>
	/// The element this one is shown over or for, e.g. the screen holding a popup.
	/// </summary>
	protected GUIElement context;

	private Action nextAction;
	private bool entered;
	private CanvasGroup canvasGroup;

	public GUISoundManager Sound
	{
		get { return ScreenManager.Instance().Sound; }
	}

	#region Elements

	/// <summary>
	/// The T on the first object of this subtree named n, inactive objects included; else the
	/// first T under such an object. Null (never an exception) when there is none.
	/// </summary>
	public T GetElemByName<T>(string n) where T : Component
	{
		T elem = FindElem<T>(n);
		if (elem == null && ScreenManager.Instance().DebugGUIErrors)
		{
			Debug.LogWarning(name + ": no " + typeof(T).Name + " '" + n + "'");
		}
		return elem;
	}

	private T FindElem<T>(string n) where T : Component
	{
		Transform firstMatch = null;
		foreach (Transform t in GetComponentsInChildren<Transform>(true))
		{
			if (t.name != n)
				continue;

			T elem = t.GetComponent<T>();
			if (elem != null)
				return elem;

			if (firstMatch == null)
				firstMatch = t;
		}
		return firstMatch != null ? firstMatch.GetComponentInChildren<T>(true) : null;
	}

	public void ActivateElement<T>(string n, bool on = true) where T : Component
	{
		T elem = GetElemByName<T>(n);
		if (elem != null)
			elem.gameObject.SetActive(on);
	}

	/// <summary>
	/// Translates t unless told otherwise; returns this, so calls can be chained.
	/// </summary>
	public GUIElement SetText(string n, string t, bool translate = true)
	{
		Text text = GetElemByName<Text>(n);
		if (text != null)
			text.text = translate ? i18n.__(t) : t;
		return this;
	}

	public void EnableButton(string n, bool on = true)
	{
		EnableButton(GetElemByName<Button>(n), on);
	}

	public void EnableButton(Button button, bool on = true)
	{
		if (button != null)
			button.interactable = on;
	}

	public Slider GetSlider(string n, bool interactable = true)
	{
		Slider slider = GetElemByName<Slider>(n);
		if (slider != null)
			slider.interactable = interactable;
		return slider;
	}

	#endregion

	#region Visibility

	/// <summary>
	/// Added when first needed. Popups and dialogs are moved into the screen they block, so their
	/// own group ignores the screen's.
	/// </summary>
	private CanvasGroup Group
	{
		get
		{
			if (canvasGroup == null)
			{
				canvasGroup = GetComponent<CanvasGroup>();
				if (canvasGroup == null)
				{
					canvasGroup = gameObject.AddComponent<CanvasGroup>();
					canvasGroup.ignoreParentGroups = this is Popup || this is Dialog;
				}
			}
			return canvasGroup;
		}
	}

	public float Alpha
	{
		get { return Group.alpha; }
		set { Group.alpha = value; }
	}

	public void Interactable(bool on)
	{
		Group.interactable = on;
		Group.blocksRaycasts = on;
	}

	public void Activate(bool on = true)
	{
		gameObject.SetActive(on);
		if (GetComponent<CanvasGroup>() != null)
		{
			Alpha = on ? 1 : 0;
			Interactable(on);
		}
	}

	/// <summary>
	/// Active and entered: between BaseAfterEnter and BaseAfterLeave.
	/// </summary>
	public bool IsActive()
	{
		return gameObject.activeInHierarchy && entered;
	}

	public virtual void Open()
	{
		Activate(true);
	}

	#endregion

	#region Enter and leave

	public virtual void SetContext(GUIElement newContext)
	{
		context = newContext;
	}

	public virtual void BeforeEnter()
	{
	}

	public virtual void AfterEnter()
	{
	}

	public virtual void BeforeLeave()
	{
	}

	public virtual void AfterLeave()
	{
	}

	/// <summary>
	/// Shows the element, then refreshes it and only then runs AfterEnter, which may use what the
	/// refresh prepared.
	/// </summary>
	public void BaseAfterEnter()
	{
		Alpha = 1;
		Interactable(true);
		entered = true;
		RefreshStatesAndValues();
		AfterEnter();
	}

	public void BaseAfterLeave()
	{
		AfterLeave();
		Alpha = 0;
		Interactable(false);
		entered = false;
	}

	public virtual void RefreshStatesAndValues()
	{
		RefreshPlayerStatsUI();
	}

	public virtual void Reset()
	{
	}

	public virtual void AfterResolutionChanged()
	{
	}

	public GUIElement SetNextAction(Action action)
	{
		nextAction = action;
		return this;
	}

	/// <summary>
	/// Runs the next action; without one, opens the next screen or popup named in the inspector.
	/// </summary>
	public virtual void Next()
	{
		if (nextAction != null)
			nextAction();
		else if (!string.IsNullOrEmpty(nextScreenName))
			ScreenManager.Instance().Open(nextScreenName);
		else if (!string.IsNullOrEmpty(nextPopupName))
			ScreenManager.Instance().GetCurrent().OpenPopup(nextPopupName);
	}

	#endregion

	#region Remote data

	/// <summary>
	/// Requests the target's data and opens the target once it has applied it; a failed request
	/// shows the message box, whose button retries.
	/// </summary>
	public void OpenRemote(GUIElement target)
	{
		Action request = target.GetRequestAction(
			(bool status, string response) =>
			{
				target.SetRemoteData(response);
				OpenTarget(target);
			},
			(bool status, string response) =>
			{
				(this as SingleScreen ?? ScreenManager.Instance().GetCurrent()).OpenDialog("MessageBox")
					.SetText("MessageBoxHeader", "{MessageBoxHeader}")
					.SetText("MessageBoxOK", "{MessageBoxRetry}")
					.SetText("MessageBoxBody", "{ServerError}")
					.SetNextAction(() => OpenRemote(target));
			});

		if (request == null)
			OpenTarget(target);
		else
			request();
	}

	private void OpenTarget(GUIElement target)
	{
		if (target is SingleScreen)
			ScreenManager.Instance().Open((SingleScreen)target);
		else if (target is Popup)
			ScreenManager.Instance().OpenPopup((Popup)target, this as SingleScreen ?? ScreenManager.Instance().GetCurrent());
	}

	/// <summary>
	/// The request that fetches this element's data, or null when it needs none.
	/// </summary>
	public virtual Action GetRequestAction(Action<bool, string> onSuccess, Action<bool, string> onFailure)
	{
		return null;
	}

	public virtual void SetRemoteData(string jsonResponse)
	{
	}

	/// <summary>
	/// A GUIAPI reports each entity it has shown; next continues its chain.
	/// </summary>
	public virtual void APIProcessedEntity(GUIAPI guiAPIInstance, object processedEntity, Action nextAPIAction)
	{
		nextAPIAction();
	}

	public virtual void APIAllProcessingEnded(GUIAPI guiAPIInstance)
	{
	}

	#endregion

	#region Player stats and levels

	/// <summary>
	/// Writes the saved coins and gems into the "Coins" and "Gems" texts, where this element has
	/// them.
	/// </summary>
	public void RefreshPlayerStatsUI()
	{
		RefreshCoinsPanelUI();
		RefreshGemsPanelUI();
	}

	public void RefreshCoinsPanelUI()
	{
		Text coins = FindElem<Text>("Coins");
		if (coins != null)
			coins.text = GameSaveSystem().Data().GameSaveObject.SoftCurrency.GetValue().ToString();
	}

	public void RefreshGemsPanelUI()
	{
		Text gems = FindElem<Text>("Gems");
		if (gems != null)
			gems.text = GameSaveSystem().Data().GameSaveObject.HardCurrency.GetValue().ToString();
	}

	/// <summary>
	/// Fills a level slot for the chosen level, as the level chooser fills its slots, with the
	/// buy and lock buttons hidden.
	/// </summary>
	public void RefreshLevelUI()
	{
		string levelName = Manager<MainManager>.Instance().GetChosenLevelName();
		ActivateElement<Button>("LevelBuy", false);
		ActivateElement<Button>("LevelLocked", false);

		LevelSaveManager.LevelMetaInf metaLevelInf = LevelSaveManager.Instance.GetLevelMetaInf(levelName);
		if (metaLevelInf == null)
		{
			SetText("LevelName", levelName, false);
			return;
		}

		if (!string.IsNullOrEmpty(metaLevelInf.title))
			SetText("LevelName", metaLevelInf.title);
		if (!string.IsNullOrEmpty(metaLevelInf.description))
			SetText("LevelDescription", metaLevelInf.description);

		Image levelImage = GetElemByName<Image>("LevelImage");
		if (levelImage != null)
			levelImage.sprite = metaLevelInf.levelPreview;
		SetText("BestPoints", i18n.__("{{0} pts}", Manager<MainManager>.Instance().GetHardestDifficultyPlayedLevelScore(levelName).ToString()), false);

		MainManager.DifficultyLevel difficulty;
		int stars = Manager<MainManager>.Instance().GetBestLevelStars(levelName, out difficulty);
		GetComponentInChildren<StarChanger>(true)?.UpdateStars(stars, difficulty);

		RefreshLevelSkullsUI(metaLevelInf.skulls);
	}

	/// <summary>
	/// The first skulls children of "Skulls" are shown, the rest hidden.
	/// </summary>
	public void RefreshLevelSkullsUI(int skulls)
	{
		Transform panel = FindElem<Transform>("Skulls");
		if (panel == null)
			return;

		for (int i = 0; i < panel.childCount; i++)
			panel.GetChild(i).gameObject.SetActive(i < skulls);
	}

	/// <summary>
	/// Chooses the level, loads its saves (the setup screen reads its scores) and opens the setup
	/// screen.
	/// </summary>
	public void OpenGamePlaySetup(string levelName)
	{
		MainManager.chosenLevelName = levelName;
		LevelSaveManager.Instance.SetLastSelectedLevelName();
		LevelSaveManager.Instance.LoadSaves(levelName);
		ScreenManager.Instance().Open("GameplaySetup");
	}

	/// <summary>
	/// MainManager remembers the difficulty of each level.
	/// </summary>
	public MainManager.DifficultyLevel GetLastSelectedLevelDifficulty()
	{
		return Manager<MainManager>.Instance().GetCurrentDifficultyLevel();
	}

	public void StartLevel()
	{
		Manager<MainManager>.Instance().LoadLevelScene(Manager<MainManager>.Instance().GetChosenLevelName(),
			Manager<MainManager>.Instance().GetCurrentDifficultyLevel());
	}

	#endregion
}
