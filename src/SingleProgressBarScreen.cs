/*
 * Loading screen with a 0 to 1 progress slider. Its label shows translated loadingText on entry
 * and loadedText on leaving.
 */
using UnityEngine;
using UnityEngine.UI;

public class SingleProgressBarScreen : SingleScreen {
	public Slider progressBar;
	public Text progressText;
	public string loadingText;
	public string loadedText;

	public void SetProgress(float progress) {
		progressBar.value = progress;
	}

	public override void Reset() {
		progressBar.value = 0;
		progressBar.minValue = 0;	
		progressBar.maxValue = 1;
	}

	public override void BeforeEnter() {
		progressText.text = i18n.__(loadingText);
	}

	public override void BeforeLeave() {
		progressText.text = i18n.__(loadedText);
	}
}
