/// <summary>
/// A monster's picture with the level it must reach before it can evolve.
/// </summary>
public class MonsterPictureWindow : WindowScriptCore<MonsterPictureWindow>
{
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("OkButton").gameObject, delegate { WindowManager.HideWindow(NAME); });
    }

    public void ShowEvolveInfo(MonsterData monster, int level)
    {
        WindowManager.ShowWindow(NAME);
        transform.Find("Monster").GetComponent<Monster>().Data = monster;
        transform.Find("Descr_TF").GetComponent<UILabel>().text = Localization.instance.Get("#evolve_level_descr").Replace("%val%", level.ToString());
    }
}
