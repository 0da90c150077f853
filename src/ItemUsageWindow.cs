/// <summary>
/// Asks whether to use an item; yes uses it.
/// </summary>
public class ItemUsageWindow : WindowScriptCore<ItemUsageWindow>
{
    Common.VoidDelegate onUse;
    Common.VoidDelegate onHided;

    void Start()
    {
        // Both buttons close through Close, and only UseButton passes the use action.
        ButtonEventListener.AddFunctionToButton(transform.Find("UseButton").gameObject, delegate { Close(onUse); });
        ButtonEventListener.AddFunctionToButton(transform.Find("CloseButton").gameObject, delegate { Close(null); });
    }

    public static void ShowUseItemWindow(ItemData data, Common.VoidDelegate on_use)
    {
        Open(data, on_use, null);
    }

    public static void ShowUseItemWindow(Item item, Common.VoidDelegate on_hided)
    {
        // With an Item, the use action is item.UseItem, and on_hided runs after either button.
        Open(item.Data, item.UseItem, on_hided);
    }

    static void Open(ItemData data, Common.VoidDelegate on_use, Common.VoidDelegate on_hided)
    {
        // These fields are set before the window shows, so a second Open replaces pending
        // callbacks without running them.
        instance.onUse = on_use;
        instance.onHided = on_hided;
        WindowManager.ShowWindow(NAME);
        instance.transform.Find("Title_TF").GetComponent<UILabel>().text = data.GetName();
        instance.transform.Find("Count_TF").GetComponent<UILabel>().text = "x" + data.count;
    }

    void Close(Common.VoidDelegate action)
    {
        // The window hides and both fields are cleared before any callback runs. A callback that
        // reopens the window therefore keeps its new callbacks, and the use action runs before the
        // hide one.
        WindowManager.HideWindow(NAME);
        Common.VoidDelegate hided = onHided;
        onUse = onHided = null;
        if (action != null)
            action();
        if (hided != null)
            hided();
    }
}
