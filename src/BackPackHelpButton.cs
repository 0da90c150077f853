/*
 * Opens the help window on a topic that depends on which window is showing. OnClick checks the
 * windows in a fixed order (team panel, fuse, sell, evolve), and the first one shown picks a type
 * and id pair from the inspector fields; if none is shown, the pair stays "main" and 1. The static
 * actionAllowed flag, shared by every instance, can block the click after the topic is chosen. If
 * the help window is not already shown, it is opened through a fading window change; otherwise it
 * is updated in place.
 */
using UnityEngine;

public class BackPackHelpButton : MonoBehaviourExt {

    public string armyType = "main";
    public int armyId = 1;
    public string evolveType = "main";
    public int evolveId = 1;
    public string fuseType = "main";
    public int fuseId = 1;
    public string recipeType = "main";
    public int pecipeId = 1;
    public string sellType = "main";
    public int sellId = 1;
    public string overloadedType = "main";
    public int overloadedId = 1;

	public static bool actionAllowed = true;
    public void OnClick() {
        string type = "main";
        int id = 1;
        if (WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown()) {
            // The overloaded topic is used only when the count is strictly above the maximum, so
            // 31 items with a maximum of 30 picks it, while exactly 30 picks the army topic.
            if (UserDataStorage.BackPackCount > UserDataStorage.BackPackMaxCount)
            {
                type = overloadedType;
                id = overloadedId;
            }
            else
            {
                type = armyType;
                id = armyId;
            }
            
        } else if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown()) {
            type = fuseType;
            id = fuseId;
        }
        else if (WindowScriptCore<SellWindow>.IsInstantiatedAndShown()) {
            type = sellType;
            id = sellId;
        }
        else if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
            type = evolveType;
            id = evolveId;
        }

        // The lambda captures the type and id chosen above, so both opening paths show the same
        // topic.
        Common.VoidDelegate UpdateHelptoWindow = () => {
            HelpWindow.ShowHelp(type, id);
        };

		// When actionAllowed is false, the click does nothing even though a topic was chosen.
		if(!actionAllowed)
			return;

		if(!WindowScriptCore<HelpWindow>.IsInstantiatedAndShown()) {
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(UpdateHelptoWindow, 1f, null);
		} else {
			UpdateHelptoWindow();
		}

    }


}
