/*
 * Opens the dialog whose number a clicked field monster carries: ProcessAction reads
 * DialogRemoveNum from the object and passes it to FieldController.ShowDialog with no callback.
 */
using UnityEngine;

public class DialogBehaviour : MonsterActionBehaviour<DialogBehaviour>
{
      public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
    {
        if (FieldController.SoftAutoCompleteLevel) return false;

        if (action == MonsterActionListener.ActionType.NoDelayClick
            && ! ErrorPictureWindow.HasError()
            && FieldController.inField && obj != null)
        {
            // Picks out NoDelayClicks on field monsters whose names contain "npc". They must come
            // outside the battle phase and the first map level, and not over the new-enemy
            // window's background. This branch and the fall-through both return false.
            if ((obj is FieldMonster) && (obj as FieldMonster).name.Contains("npc")
                && !WindowManager.ShouldDisableClicksOnFieldObjects && !FieldController.IsBattlePhase
                && UserDataStorage.currentLevel.mapLevel != MapLevelDataObscured.FirstLevel
                && ! (WindowScriptCore<NewEnemyWindow>.IsInstantiatedAndShown() && NewEnemyWindow.bgCovers(Input.mousePosition)))
            {
                return false;
            }
        }
        return false;
    }
    public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
    {
        int dialogNumber = (obj as FieldMonster).DialogRemoveNum;
        FieldController.ShowDialog(dialogNumber, null);
        return true;
    }
}
