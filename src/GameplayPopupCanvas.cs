/*
 * Gameplay popup that shows level, experience and both currencies. BeforeEnter binds the three
 * required GUI components to this screen, RefreshStatesAndValues has each one prepare its display,
 * and AfterLeave resets them, so a binding lasts for one visit.
 */
using UnityEngine.UI;

[UnityEngine.RequireComponent(typeof(LevelAndExpGUIAPI), typeof(HardCurrencyGUIAPI), typeof(SoftCurrencyGUIAPI))]
public class GameplayPopupCanvas : SingleScreen
{
    public override void BeforeEnter()
    {
        // The level name is hidden while tutorial mode is on.
        ActivateElement<Text>("LevelName", !MainManager.TutorialMode);

        GetComponent<HardCurrencyGUIAPI>().SetContext(this);
        GetComponent<HardCurrencyGUIAPI>().UseLevelValues = false;

        GetComponent<SoftCurrencyGUIAPI>().SetContext(this);
        GetComponent<SoftCurrencyGUIAPI>().UseLevelValues = false;

        GetComponent<LevelAndExpGUIAPI>().SetContext(this);
    }

    public override void RefreshStatesAndValues()
    {
        base.RefreshStatesAndValues();

        GetComponent<HardCurrencyGUIAPI>().PrepareGUI();
        GetComponent<SoftCurrencyGUIAPI>().PrepareGUI();
        GetComponent<LevelAndExpGUIAPI>().PrepareGUI();
    }

    public override void AfterLeave()
    {
        GetComponent<HardCurrencyGUIAPI>().Reset();
        GetComponent<SoftCurrencyGUIAPI>().Reset();
        GetComponent<LevelAndExpGUIAPI>().Reset();
    }
}
