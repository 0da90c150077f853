/// <summary>
/// A monster got as a reward: its picture, name and a line of text; closing runs onClose.
/// </summary>
public class MonsterWindow : WindowScriptCore<MonsterWindow>
{
    Common.VoidDelegate onClose;

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("OkButton").gameObject, OnOkClick);
    }

    public void ShowMonster(MonsterData monster, Common.VoidDelegate on_close, bool isNew, string description)
    {
        onClose = on_close;
        WindowManager.ShowWindow(NAME);
        transform.Find("Monster").GetComponent<Monster>().Data = monster;
        transform.Find("Title_TF").GetComponent<UILabel>().text = isNew ? Localization.instance.Get("#new_monster") : monster.GetName();
        transform.Find("Descr_TF").GetComponent<UILabel>().text = description ?? monster.GetName();
    }

    void OnOkClick()
    {
        WindowManager.HideWindow(NAME);
        Common.VoidDelegate close = onClose;
        onClose = null;
        if (close != null)
            close();
    }
}
