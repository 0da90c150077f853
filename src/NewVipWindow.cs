/*
 * Shows the window for a reached VIP level: the title carries the level number, the body lists the
 * description of each VipData entry with that level on its own line, and OK hides the window.
 */
using System.Collections.Generic;

/// <summary>
/// A VIP level reached: its number and what it gives.
/// </summary>
public class NewVipWindow : WindowScriptCore<NewVipWindow>
{
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("OkButton").gameObject, delegate { WindowManager.HideWindow(NAME); });
    }

    public void ShowNewVip(List<VipData> preferences, int vip)
    {
        // A null list or a negative level returns before the window opens, so the labels keep
        // their old text.
        if (preferences == null || vip < 0)
            return;
        WindowManager.ShowWindow(NAME);
        transform.Find("Title_TF").GetComponent<UILabel>().text = Localization.instance.Get("#new_vip_title").Replace("%val%", vip.ToString());
        List<string> lines = preferences.FindAll(x => x.level == vip).ConvertAll(x => x.GetDescription());
        transform.Find("Descr_TF").GetComponent<UILabel>().text = string.Join("\n", lines.ToArray());
    }
}
