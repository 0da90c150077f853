/// <summary>
/// A question with yes and no buttons (a notice has only yes): the answer runs its action once.
/// </summary>
public class ConfirmWindow<T> : WindowScriptCore<T> where T : ConfirmWindow<T>
{
    Common.VoidDelegate onYes;
    Common.VoidDelegate onNo;

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("YesButton").gameObject, delegate { Answer(onYes); });
        ButtonEventListener.AddFunctionToButton(transform.Find("NoButton").gameObject, delegate { Answer(onNo); });
    }

    protected static void Ask(string key, Common.VoidDelegate yes, Common.VoidDelegate no = null, bool hasNo = true)
    {
        instance.onYes = yes;
        instance.onNo = no;
        WindowManager.ShowWindow(NAME);
        instance.transform.Find("Text_TF").GetComponent<UILabel>().text = Localization.instance.Get(key);
        instance.transform.Find("NoButton").gameObject.SetActive(hasNo);
    }

    void Answer(Common.VoidDelegate action)
    {
        WindowManager.HideWindow(NAME);
        onYes = onNo = null;
        if (action != null)
            action();
    }
}

public class DecisionWindow : ConfirmWindow<DecisionWindow>
{
    public enum ShowMessageType { ARE_YOU_SURE, DROP_GUILD }

    public static void ShowMessage(ShowMessageType type, Common.VoidDelegate onYes)
    {
        Ask("#decision_" + type.ToString().ToLower(), onYes);
    }
}

public class WipeConfirmWindow : ConfirmWindow<WipeConfirmWindow>
{
    public static void ShowMessage(Common.VoidDelegate onOk)
    {
        Ask("#wipe_confirm_descr", onOk);
    }
}

/// <summary>
/// A PvP ambush on the way to a level: fight it, or skip it and go on.
/// </summary>
public class AmbushWindow : ConfirmWindow<AmbushWindow>
{
    public static void ShowAmbushWindow(Common.VoidDelegate onFight, Common.VoidDelegate onSkip)
    {
        Ask("#ambush_descr", onFight, onSkip);
    }
}

public class GoldVersionWindow : ConfirmWindow<GoldVersionWindow>
{
    public static void ShowGoldVersionWindow()
    {
        Ask("#gold_version_descr", null, null, false);
    }
}

/// <summary>
/// With more monsters in the backpack than it holds, tells that the extra ones go off unless
/// room is made; then (or at once) the map goes on with onDone.
/// </summary>
public class MonstersGoOffWindow : ConfirmWindow<MonstersGoOffWindow>
{
    public static void CheckShouldShow(Common.VoidDelegate onDone)
    {
        if (UserDataStorage.BackPackCount > UserDataStorage.BackPackMaxCount)
            Ask("#monsters_go_off_descr", onDone, null, false);
        else
            onDone();
    }
}

/// <summary>
/// Leaving a level before its end: yes loses it, no goes back to the battle.
/// </summary>
public class DefeatConfirmationWindow : ConfirmWindow<DefeatConfirmationWindow>
{
    public void showDefeat(Common.VoidDelegate onCancel, Common.VoidDelegate onLose)
    {
        Ask("#defeat_confirmation_descr", onLose, onCancel);
    }
}
