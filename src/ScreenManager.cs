/*
 * Holds the single scene ScreenManager and switches between SingleScreen objects, either at once
 * through OpenScreen or as coroutines that fade alpha through FadeIn and FadeOut. Leaving a screen
 * pushes it onto a back stack when it is stackable and records it as lastOpenedScreen; Back
 * reopens a screen without pushing the one being left. One popup and one dialog are tracked at a
 * time; opening one closes the previous one of its kind, and leaving a screen closes both.
 * Screens, popups and dialogs are found by name, and each runs BeforeEnter, the optional callback
 * and then BaseAfterEnter on entry, with the matching order on exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ScreenManager : GUIElement
{
    private static ScreenManager instance = null;

	private GUISoundManager guiSoundManager;

	public SingleProgressBarScreen mainScreen;
	public Transform fixedBackground;

    Popup currentPopup;
    Dialog currentDialog;

	// List of our screens
	Stack<SingleScreen> screensStack = new Stack<SingleScreen>();
	SingleScreen currentScreen;
	SingleScreen lastOpenedScreen;

    private bool debugGUIErrors = true;

    private const string BACK_BTN = "Back";


    /// <summary>
    /// Looks up the scene instance on first use and caches the GUISoundManager with it. Unity
    /// objects test false once destroyed, so a destroyed instance triggers a new lookup.
    /// </summary>
    public static ScreenManager Instance()
	{
		if(!instance)
        {
			instance = FindObjectOfType(typeof(ScreenManager)) as ScreenManager;
			if (!instance)
				Debug.LogError("There needs to be one active ScreenManager script on a GameObject in your scene.");

			instance.guiSoundManager = Assets.Scripts.Managers.Manager<GUISoundManager>.Instance();
		}

		return instance;
	}

    public bool DebugGUIErrors
    {
        get { return debugGUIErrors; }
        set { debugGUIErrors = value; }
    }

    public GUISoundManager Sound
	{
		get {  return guiSoundManager; }
	}

	public SingleProgressBarScreen MainScreen
	{
		get {  return mainScreen; }
	}
	public Transform FixedBackground
	{
		get { return fixedBackground; }
	}

    public void Back()
	{
		// Passes false so the screen being left is not pushed. With an empty stack it reopens
		// lastOpenedScreen, which OpenScreen has just set to the screen being left, so repeated
		// presses switch between the last two screens.
		if (screensStack.Count > 0)
		{
			OpenScreen(screensStack.Pop(), null, null, false);
		}
		else
		{
			OpenScreen(lastOpenedScreen, null, null, false);
		}
    }

	public SingleScreen GetScreenFromStack(string screenNameToFindInStack)
	{
		// Popping removes the screen from the stack, so each call consumes one entry; with an
		// empty stack the current screen is returned.
		if (screensStack.Count > 0)
		{
			return screensStack.Pop();
		}
		return GetCurrent();
	}

	public void ClearScreensStack()
	{
		screensStack.Clear();
	}

	public void TryAddScreenToStack(SingleScreen screen)
	{
		if (screen.IsStackable)
		{
			screensStack.Push(screen);
		}
	}

	/// <summary>
	/// Steps alpha once per frame. SmoothStep clamps t to 0..1, so alpha reaches exactly `to` once
	/// the duration has passed and the loop ends. With a duration of 0.5, at 0.25 s t is 0.5 and
	/// alpha sits halfway.
	/// </summary>
	IEnumerator Fade(float to, float duration, SingleScreen screen)
	{
		float from = screen.Alpha;
		float startTime = Time.time;

		while (screen.Alpha != to)
		{
			float t = (Time.time - startTime) / duration;
			screen.Alpha = Mathf.SmoothStep(from, to, t);

			yield return null;
		}

		yield return null;
	}

	public IEnumerator FadeIn(string newScreenName, Action executeBefore = null, Action executeAfter = null)
	{
		yield return FadeIn(GetScreenByName(newScreenName), executeBefore, executeAfter);
	}

	public IEnumerator FadeIn(SingleScreen newScreen, Action executeBefore = null, Action executeAfter = null)
	{
		// The fixed background is shown only while fading into the main screen, and it is hidden
		// again after every fade-in.
		if (newScreen.Equals(mainScreen))
		{
			FixedBackground.gameObject.SetActive(true);
		}

		// The old screen is pushed and fully faded out before the new one starts fading in, so the
		// two fades never overlap.
		if (currentScreen && currentScreen != newScreen)
		{
			TryAddScreenToStack(currentScreen);
			lastOpenedScreen = currentScreen;
			yield return FadeOut(currentScreen);            
		}

        newScreen.BeforeEnter();
		executeBefore?.Invoke();
		yield return Fade(1, (newScreen.fadeInDuration), newScreen);
        FixedBackground.gameObject.SetActive(false);
        Sound.PlayAmbient(newScreen.AmbientAllowed);
		// The back button is enabled only when the stack holds at least one screen at this point.
		newScreen.ActivateElement<Button>(BACK_BTN, CanActivateBackButton());

        // FadeOut cleared currentScreen, so GetCurrent returns null during the fade-in until this
        // assignment.
        currentScreen = newScreen;
        newScreen.BaseAfterEnter();
		executeAfter?.Invoke();
        yield return null;
	}

	private bool CanActivateBackButton()
	{
		return screensStack.Count > 0;
	}

	public IEnumerator FadeOut(SingleScreen screen, Action executeBefore = null, Action executeAfter = null)
	{
		// Any open dialog or popup is closed before the screen leaves, because both are parented
		// under the screen.
		CloseDialog();
		ClosePopup();

        screen.BeforeLeave();
		executeBefore?.Invoke();
        yield return Fade(0, (screen.fadeOutDuration), screen);
		screen.BaseAfterLeave();
		executeAfter?.Invoke();
		currentScreen = null;

		yield return null;
	}

    public Popup OpenGameplayPopup(string popupName)
    {
        return Open("GameplayPopupCanvas").OpenPopup(popupName);
    }

	/* Open Functions */
	public SingleScreen Open(string newScreenName, Action executeBefore = null, Action executeAfter = null)
	{
		return OpenScreen(GetScreenByName(newScreenName), executeBefore, executeAfter);
	}

	public SingleScreen Open(SingleScreen newScreen, Action executeBefore = null, Action executeAfter = null)
	{
		return OpenScreen(newScreen, executeBefore, executeAfter);
	}

    public void OpenRemoteScreen(string screenName)
    {
        OpenRemote(GetScreenByName(screenName));
    }

    SingleScreen OpenScreen(SingleScreen newScreen, Action executeBefore = null, Action executeAfter = null, bool addCurrentScreenToStack = true)
    {
	    // Opens without fading: the current screen is closed at once and the new one entered in
	    // the same call.
	    if (currentScreen)
        {
            // Reopening the current screen does not push it, so the stack never holds a duplicate
            // of the screen being shown.
            if (addCurrentScreenToStack && currentScreen != newScreen)
			{
				TryAddScreenToStack(currentScreen);
			}
            lastOpenedScreen = currentScreen;

            Close(currentScreen);
        }

		newScreen.BeforeEnter();
        executeBefore?.Invoke();
        Sound.PlayAmbient(newScreen.AmbientAllowed);
		newScreen.ActivateElement<Button>(BACK_BTN, CanActivateBackButton());
        currentScreen = newScreen;
        newScreen.BaseAfterEnter();
        executeAfter?.Invoke();
        return currentScreen;
    }

    public SingleScreen GetCurrent()
    {
        return currentScreen;
    }

    public Popup GetPopup(string popupName)
    {
        return GetElemByName<Popup>(popupName);
    }

    public Popup OpenPopup(Popup popup, SingleScreen context, Action executeBefore = null, Action executeAfter = null)
    {
        // The popup is reparented under the context screen at its local origin. The context stays
        // non-interactive until a popup or dialog close re-enables it.
        popup.SetContext(context);
        ChangeCurrentPopup(popup);

		context.Interactable(false);

		popup.transform.SetParent(context.transform);
        popup.transform.localPosition = new Vector3(0, 0, 0);
        popup.BeforeEnter();
        executeBefore?.Invoke();
        popup.BaseAfterEnter();
        executeAfter?.Invoke();
        return popup;
    }

    public Popup OpenPopup(string popupName, SingleScreen context, Action executeBefore = null, Action executeAfter = null)
    {
        Popup popup = GetPopup(popupName);

        return OpenPopup(popup, context, executeBefore, executeAfter);
    }

    public void ClosePopup()
    {
        if (currentPopup)
        {
            ClosePopup(currentPopup);
        }
    }

    public Dialog OpenDialog(string dialogName, SingleScreen context, Action executeBefore = null, Action executeAfter = null)
    {
        Dialog dialog = GetElemByName<Dialog>(dialogName);
        
        dialog.SetContext(context);
        ChangeCurrentDialog(dialog);

		context.Interactable(false);

		dialog.transform.SetParent(context.transform);
        dialog.transform.localPosition = new Vector3(0, 0, 0);
        dialog.BeforeEnter();
        executeBefore?.Invoke();
        dialog.BaseAfterEnter();
        executeAfter?.Invoke();
		// The prompt sound plays only after the dialog has fully entered and only for dialogs that
		// allow it.
		if (dialog.PromptSoundAllowed)
		{
			Sound.OpenPromptClickSound();
		}

		return dialog;
    }

    public void CloseDialog()
    {
        if (currentDialog)
        {
            CloseDialog(currentDialog);
        }
    }

    public Popup GetCurrentPopup()
    {
        return currentPopup;
    }

    void ChangeCurrentPopup(Popup newPopup)
    {
        // Reopening the same popup skips the close and just reactivates it.
        if (currentPopup && currentPopup != newPopup)
            ClosePopup(currentPopup);

        newPopup.Activate(true);
        currentPopup = newPopup;
    }

    void ChangeCurrentDialog(Dialog newDialog)
    {
        // Reopening the same dialog skips the close and just reactivates it.
        if (currentDialog && currentDialog != newDialog)
            CloseDialog(currentDialog);

        newDialog.Activate(true);
        currentDialog = newDialog;
    }

    void CloseDialog(Dialog dialog, Action executeBefore = null, Action executeAfter = null)
    {
        dialog.BeforeLeave();
        executeBefore?.Invoke();
        dialog.BaseAfterLeave();
        executeAfter?.Invoke();
        currentDialog.Activate(false);
        currentDialog = null;
        // A popup still open underneath keeps the screen non-interactive and is refreshed instead;
        // the screen is refreshed in both cases.
        if (!currentPopup)
        {
            GetCurrent()?.Interactable(true);
        }
        else
        {
            currentPopup.RefreshStatesAndValues();
        }

        GetCurrent()?.RefreshStatesAndValues();
    }

    void ClosePopup(Popup popup, Action executeBefore = null, Action executeAfter = null)
    {
        popup.BeforeLeave();
        executeBefore?.Invoke();
        popup.BaseAfterLeave();
        executeAfter?.Invoke();
        currentPopup.Activate(false);
        currentPopup = null;
        // Re-enables and refreshes the current screen; the null checks cover a popup closed while
        // no screen is current.
        GetCurrent()?.Interactable(true);
        GetCurrent()?.RefreshStatesAndValues();
    }

	/* Get Screen By Name */
	public SingleScreen GetScreenByName(string screenName)
	{
		return GetElemByName<SingleScreen>(screenName);

	}

	//Close
	public void Close(SingleScreen screen, Action executeBefore = null, Action executeAfter = null)
	{
        // Leaves without a fade and clears currentScreen, so the caller must open another screen
        // for GetCurrent to return one.
        CloseDialog();
        ClosePopup();

        screen.BeforeLeave();
        executeBefore?.Invoke();

		screen.BaseAfterLeave();
		executeAfter?.Invoke();
		currentScreen = null;
	}
}
