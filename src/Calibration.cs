/*
 * Measures how late the player taps after hearing a click, and turns that into a music delay
 * setting. BeforeEnter shows the intro stage, and StartCalibration launches the TapLagTest
 * coroutine. That coroutine plays ten clicks while LagTapClick records each tap's delay since the
 * latest click into audioDelays. When the loop ends, InitLastCalibrationStage closes tap input,
 * derives a delay from those samples and stores it on MainManager. lastPlayTime and testInProgress
 * are shared between the coroutine and the tap handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using System;
using System.Linq;

public class Calibration : SingleScreen
{
    float lastPlayTime;
    bool testInProgress;
    float lastLagValue;

    List<float> audioDelays = new List<float>();

    void InitFirstCalibrationStage()
    {
        this.SetText("Messages", i18n.__("{We are gonna calibrate your device}"));

        this.ActivateElement<RectTransform>("NotyImages", false);
        this.ActivateElement<RectTransform>("Start");
        this.ActivateElement<RectTransform>("Next", false);

        this.EnableButton("StartCalibration");
    }

    public void StartCalibration()
    {
        this.SetText("Messages", i18n.__("{Tap on the screen when you hear the beat}"));

        this.EnableButton("Next", false);

        this.ActivateElement<RectTransform>("NotyImages");
        this.ActivateElement<RectTransform>("Start", false);

        TryStartCoroutine("TapLagTest", TapLagTest());
    }

    void InitLastCalibrationStage()
    {
        ActivateLagTest(false);

        float musicDelay = CalcMusicDelayInMS();

        Debug.Log("musicDelay = " + musicDelay);

        this.SetText("Messages", i18n.__("{Calibration complete!}"));

        // The result is converted back to seconds and negated, so 150 ms is stored as -0.15.
        Manager<MainManager>.Instance().MusicDelay = -musicDelay / 1000.0f;

        // rollback to the use of common settings
        OptionsPopup.Instance.ResetToDefault();

        this.ActivateElement<RectTransform>("Next");
        EnableButton("Next");
    }

    // returns music delay in milliseconds
    float CalcMusicDelayInMS()
    {
        // Takes 75% of the RMS, clamps it to 0.1–0.3 s and returns it in ms. An RMS of 0.2 s gives
        // 0.15 s, which is 150 ms. With no taps the RMS is 0, which is clamped up to 100 ms.
        return 1000 * Mathf.Min(Mathf.Max(0.75f * CalcRMS(audioDelays), 0.1f), 0.3f);
    }

    public override void BeforeEnter()
    {
        ActivateLagTest(false);
        InitFirstCalibrationStage();
    }

    public override void AfterEnter()
    {
        Button background = this.GetElemByName<Button>("ClickableBackground");
        // Removes the generic click sound from the tap area, so tapping during the test plays no
        // extra UI sound over the beat.
        background.onClick.RemoveListener(Manager<GUISoundManager>.Instance().AnyButtonClickSound);

        // The back button appears only once a first calibration has been recorded as done.
        this.GetElemByName<Button>("CalibrationBack").gameObject.SetActive(Manager<MainManager>.Instance().FirstCalibrationDone);
    }

    public void LagTapClick()
    {
        // Taps outside the test window are ignored, so touches during the lead-in or after the
        // last click add nothing.
        if (!testInProgress) return;

        float timeStamp = Time.realtimeSinceStartup;
        float delay = timeStamp - lastPlayTime;

        // Only delays strictly between 0 and 0.4 s count. A tap before the first click measures
        // against lastPlayTime 0, which gives a large delay that is dropped.
        if (0f < delay && delay < 0.4f) audioDelays.Add(delay);
    }

    void ActivateLagTest(bool active)
    {
        testInProgress = active;
        this.ActivateElement<Button>("ClickableBackground", active);

        this.EnableButton("ClickableBackground", active);
    }

    IEnumerator TapLagTest()
    {
        yield return new WaitForSecondsRealtime(1.5f);
        ActivateLagTest(true);

        // Old samples are discarded only here, after the 1.5 s lead-in, so each run averages just
        // its own taps.
        lastPlayTime = 0;
        audioDelays.Clear();

        for (int i = 0; i < 10; i++)
        {
            lastPlayTime = Time.realtimeSinceStartup;

            Sound.CalibrationClickSound();

            // Each click owns a 1.5 s window, and any tap in it is measured against that click's
            // timestamp.
            yield return new WaitForSeconds(1.5f);
        }

        // calibration is completed
        InitLastCalibrationStage();
    }

    float CalcRMS(List<float> seq)
    {
        float result = 0;

        // An empty list returns 0 before dividing, which avoids 0/0.
        if (seq.Count == 0) return 0;

        // count root mean square of delays
        seq.ForEach((s) => result += s * s);
        return Mathf.Sqrt(result / seq.Count);
    }

    public void OnBackButtonClick()
    {
        // Stopping the coroutine first keeps InitLastCalibrationStage from running and overwriting
        // MusicDelay after the player has left.
        TryStopCoroutine("TapLagTest");
        Back();
    }
}
