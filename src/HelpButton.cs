/*
 * Opens the help page for type and id on click. If HelpWindow isn't already shown, the page opens
 * through a one-second fade transition. Otherwise it opens at once.
 */
using UnityEngine;

public class HelpButton : MonoBehaviourExt
{
    public string type = "main";

    public int id = 1;

    public void OnClick()
    {
        Common.VoidDelegate newFunc = () =>
        {
            HelpWindow.ShowHelp(this.type, this.id);
        };
        if (!WindowScriptCore<HelpWindow>.IsInstantiatedAndShown())
        {
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(newFunc, 1f, null);
        }
        else
        {
            newFunc();
        }
    }
}
