/*
 * Turns a confirmed tap on a capturable monster into a capture, in two steps. A NoDelayClick on a
 * monster first arms NoDelayAvailable and remembers the MonsterCaptured on the monster's parent.
 * This needs the same object as the previous signal, that component in CanCapture state, and the
 * capture info window open without the compare or buy windows. The next Click then matches once,
 * and ProcessAction calls Capture(false) on the remembered component.
 */
using UnityEngine;

public class CaptureBehaviour : MonsterActionBehaviour<CaptureBehaviour>
{
    bool NoDelayAvailable = false;
    MonsterCaptured prevAllowedObject = null;

    public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
    {
        if (!actionAllowed || ErrorPictureWindow.HasError() || FieldController.AutoCompletingLevel||FieldController.SoftAutoCompleteLevel)
        {
            return false;
        }
        // This check comes before the arming branch, so the Click uses up the flag while
        // prevAllowedObject still holds the target that ProcessAction needs.
        if (action == MonsterActionListener.ActionType.Click && NoDelayAvailable)
        {
            NoDelayAvailable = false;
            return true;
        }

        if (action == MonsterActionListener.ActionType.NoDelayClick && WindowScriptCore<CaptureInfoWindow>.IsInstantiatedAndShown()
            && obj != null && obj is Monster
            && ((obj as Monster).transform.parent.GetComponent<MonsterCaptured>() != null) && ((obj as Monster).transform.parent.GetComponent<MonsterCaptured>().state == MonsterCaptured.State.CanCapture)
            && !WindowScriptCore<MonsterCompareWindow>.IsInstantiatedAndShown() && prevObject == obj && !WindowScriptCore<BuyItemWindow>.IsInstantiatedAndShown())
        {//тут опасно ставить CapturePossible, потому что если сделали чекинг захвата до клиа - не сработает клик
            NoDelayAvailable = true;
            prevAllowedObject = (obj as Monster).transform.parent.GetComponent<MonsterCaptured>();//have to create same behaviour for clones
        }
        else
        {
            // Any other signal disarms, so an unrelated action between the two clicks cancels the
            // capture.
            NoDelayAvailable = false;
            prevAllowedObject = null;
        }
        return base.SignalAndObjectFitsBehaviour(action, obj, prevObject, recheck);
    }

    public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
    {
        prevAllowedObject.Capture(false);
        return false;
    }
}
