/*
 * A progress-bar screen that also shows a percentage label formatted from progressValueTextString;
 * the label reads 0 on entering and leaving.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadingScreen : SingleProgressBarScreen
{
    public Text progressValueText;

    public string progressValueTextString;

    public override void BeforeEnter()
    {
        base.BeforeEnter();
        progressValueText.text = i18n.__(progressValueTextString, 0);
    }

    public void UpdateProgressText(float value)
    {
        // Converts the fraction to a whole percent by truncation, so 0.456 becomes 45.
        int progress = (int)(value * 100f);
        progressValueText.text = i18n.__(progressValueTextString, progress);
    }

    public void SetProgress(float progress)
    {
        // The bar is updated through the base class first, then the label.
        base.SetProgress(progress);
        UpdateProgressText(progress);
    }

    public override void BeforeLeave()
    {
        base.BeforeLeave();
        progressValueText.text = i18n.__(progressValueTextString, 0);
    }
}
