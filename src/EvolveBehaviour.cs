/*
 * Picks a backpack monster for the evolve window through a two-signal handshake. A NoDelayClick on
 * a BackpackMonster arms NoDelayAvailable and remembers the object. It must repeat the previous
 * object and come while EvolveWindow is shown, with no compare, set, rename or more window and no
 * backpack filters up. A following Click while EvolveWindow is still shown then matches once.
 * ProcessAction either triggers the EvolvePlace the monster sits in or adds the monster to the
 * window as an ingredient.
 */
using UnityEngine;

public class EvolveBehaviour : MonsterActionBehaviour<EvolveBehaviour>
{
    /// <summary>
    /// Public switch that refuses arming until the next signal reaches the reset at the end of
    /// SignalAndObjectFitsBehaviour.
    /// </summary>
    public bool oneTimeBlock = false;

    bool NoDelayAvailable = false;
    Object prevAllowedObject = null;

    public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
    {
        if (FieldController.SoftAutoCompleteLevel) return false;

        if (!actionAllowed || ErrorPictureWindow.HasError())
        {
            return false;
        }
        // A Click after arming matches only while EvolveWindow is still shown; otherwise it falls
        // through and disarms.
        if (action == MonsterActionListener.ActionType.Click && NoDelayAvailable && WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown())
        {
            NoDelayAvailable = false;
            return true;
        }

        if (action == MonsterActionListener.ActionType.NoDelayClick && obj != null && obj is BackpackMonster
            && WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()
            && !WindowScriptCore<MonsterCompareWindow>.IsInstantiatedAndShown()
            && !WindowScriptCore<SetWindow>.IsInstantiatedAndShown()
            && !WindowScriptCore<ChangeNameWindow>.IsInstantiatedAndShown()
            && prevObject == obj
            && !oneTimeBlock
            && !WindowScriptCore<MoreWindow>.IsInstantiatedAndShown() && !BackPackWindow.FiltersAreShown)
        {
            // While any of these tutorial steps is shown, only the monster it teaches may be
            // picked. That is id 40 for steps 5.4, 5.5, 6.15 and 6.16, id 41 for 324.3, and 41 or
            // 266 for 324.4 and 324.5. The checks nest, so id 266 passes only when step 324.3 and
            // all earlier steps are not shown.
            if (!TutorialListener.TutorialShown(5, 4) || (obj as Monster).Data.monster_id == 40) //tut - 40 с.м.05.04
            {
                if (!TutorialListener.TutorialShown(5, 5) || (obj as Monster).Data.monster_id == 40)
                {
                    if (!TutorialListener.TutorialShown(6, 15) || (obj as Monster).Data.monster_id == 40)
                    {
                        if (!TutorialListener.TutorialShown(6, 16) || (obj as Monster).Data.monster_id == 40)
                        {
                            if (!TutorialListener.TutorialShown(324, 3) || (obj as Monster).Data.monster_id == 41) //tut - 41 с.м.24.03
                            {
                                if (!TutorialListener.TutorialShown(324, 4) || (obj as Monster).Data.monster_id == 41 || (obj as Monster).Data.monster_id == 266) //tut - 266 (mega neptune) с.м.24.04
                                {
                                    if (!TutorialListener.TutorialShown(324, 5) || (obj as Monster).Data.monster_id == 41 || (obj as Monster).Data.monster_id == 266)
                                    {
                                        NoDelayAvailable = true;
                                        prevAllowedObject = obj; //have to create same behaviour for clones

                                        return base.SignalAndObjectFitsBehaviour(action, obj, null, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Every path that does not arm ends here, clearing the remembered object and the one-time
        // block.
        NoDelayAvailable = false;
        prevAllowedObject = null;
        oneTimeBlock = false;
        return base.SignalAndObjectFitsBehaviour(action, obj, null, false);
    }

    public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
    {
        // Uses the object remembered when arming, not obj; a monster sitting in an EvolvePlace
        // slot forwards the tap to that slot.
        if (((prevAllowedObject as Monster).transform.parent.GetComponent<EvolvePlace>() != null))
        {
            (prevAllowedObject as Monster).transform.parent.GetComponent<EvolvePlace>().OnPlaceClick();
        }
        else
        {
            // Skipped while the window shows other info; otherwise the monster data is set as an
            // ingredient with index -1.
            if (!WindowScriptCore<EvolveWindow>.instance.someInfoShown)
                WindowScriptCore<EvolveWindow>.instance.SetMonsterOrMaterial((prevAllowedObject as Monster).Data, EvolveWindow.TargetMonsterState.Ingredient, -1);

        }
        return false;
    }
}
