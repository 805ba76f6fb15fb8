/*
 * Base class for screens that hands opening, closing and back navigation to ScreenManager. It also
 * adds helpers for popups, dialogs and a debug text that clears itself. OpenRemotePopup with
 * callbacks asks the popup for a request action. On success the response goes to the popup's
 * SetRemoteData, then the popup opens. On failure a retry message box calls OpenRemotePopup again.
 * A popup with no request action opens at once.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class SingleScreen : GUIElement {
	public bool stackable;
	public Text debugTextField;

	public bool ambientAllowed = true;
	public float debugTextClearAfter = 2;

	public virtual bool AmbientAllowed {
		get { 
			return ambientAllowed; 
		}
	}

	public bool IsStackable {
		get { 
			return stackable;
		}
	}

	public override void Open () {
		ScreenManager.Instance().Open(this, null, null);
	}

	public void Close () {
		ScreenManager.Instance().Close(this, null, null);
	}
		
	public void Back() {
		ScreenManager.Instance().Back();
	}

	public void ShowDebug(string msg, Color color, float timeDuration=-1) {
 		if(debugTextField) {
			debugTextField.text = msg;
			debugTextField.color = color;
			// A zero or negative duration falls back to debugTextClearAfter. A clear still pending
			// for an earlier message is cancelled first.
			CancelInvoke("ClearDebug");
			Invoke("ClearDebug", timeDuration > 0 ? timeDuration : debugTextClearAfter);
		}
 	}
 	/// <summary>
 	/// Like the other overload, with white text and the default delay.
 	/// </summary>
 	public void ShowDebug(string msg) {
 		if(debugTextField) {
			debugTextField.text = msg;
			debugTextField.color = Color.white;
			CancelInvoke("ClearDebug");
			Invoke("ClearDebug", debugTextClearAfter);
		}
 	}

 	/// <summary>
 	/// Called by name through Invoke and CancelInvoke, so renaming it means changing those strings
 	/// too.
 	/// </summary>
 	void ClearDebug() {
 		if(debugTextField) {
			debugTextField.text = string.Empty;
		}
 	}

	public void OpenRemotePopup(string popupName, Action executeBefore=null, Action executeAfter=null) {
		var popup = ScreenManager.Instance().GetPopup(popupName);
		var action = popup.GetRequestAction(
			(bool status, string response) => {
				popup.SetRemoteData(response);
				OpenPopup(popupName, executeBefore, executeAfter);
			},
			(bool status, string response) => {
				OpenDialog("MessageBox")
					.SetText("MessageBoxHeader", i18n.__("{MessageBoxHeader}"))
					.SetText("MessageBoxOK", i18n.__("{MessageBoxRetry}"))
					.SetText("MessageBoxBody", i18n.__("{ServerError}"))
					.SetNextAction(() => {
						// The retry uses the one-argument overload, so it does not pass
						// executeBefore or executeAfter.
						OpenRemotePopup(popupName);	
					});
			}
		);

		// A null request action means the popup needs no remote data.
		if (action == null) {
			OpenPopup(popupName, executeBefore, executeAfter);
			return;
		}
		action();
	}

	public void OpenRemotePopup(string popupName) {
		var popup = ScreenManager.Instance().GetPopup(popupName);
		OpenRemote(popup);
	}

	public Popup OpenPopup(string popupName, Action executeBefore=null, Action executeAfter=null) {
		return ScreenManager.Instance().OpenPopup(popupName, this, executeBefore, executeAfter);
	}

	public void ClosePopup() {
		ScreenManager.Instance().ClosePopup();
	}

	public Dialog OpenDialog(string dialogName, Action executeBefore=null, Action executeAfter=null) {
		return ScreenManager.Instance().OpenDialog(dialogName, this, executeBefore, executeAfter);
	}

	public void CloseDialog() {
		ScreenManager.Instance().CloseDialog();
	}

	public Popup GetCurrentPopup() {
		return ScreenManager.Instance().GetCurrentPopup();
	}

	/// <summary>
	/// ScrollSnap calls this when its selection changes; the base version does nothing.
	/// </summary>
	public virtual void OnScrollElementChanged (int scrollId, int index) {}
}
