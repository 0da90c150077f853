/*
 * Handles taps and drags of field items, keeping a drag candidate in cachedItem. A MouseDown on an
 * item that passes IsDraggable(false) caches it without matching. A later DragStarts matches when
 * an item is cached, or when a recheck finds an item that passes IsDraggable(true). ProcessAction
 * collects or rejects an item on NoDelayClick and starts a drag by installing a per-frame dragging
 * delegate on the listener. On DragEnds it drops the item on the tile under it and swaps that
 * delegate out.
 */
using UnityEngine;

public class FieldItemCollectBehaviour : MonsterActionBehaviour<FieldItemCollectBehaviour>
{
    bool draggingItem = false;
    FieldItem draggedItem = null;
    Object cachedItem = null;

    public override bool SignalAndObjectFitsBehaviour(MonsterActionListener.ActionType action, Object obj, Object prevObject = null, bool recheck = false)
    {
        if (!actionAllowed || ErrorPictureWindow.HasError() || FieldController.AutoCompletingLevel||FieldController.SoftAutoCompleteLevel)
        {
            return false;
        }
        // Once a drag is running, its end matches whatever obj is, before the null and type checks
        // below.
        if (action == MonsterActionListener.ActionType.DragEnds && draggingItem)
        {
            return true;
        }
        if (action == MonsterActionListener.ActionType.DragStarts && recheck && obj != null && (obj is FieldItem) && (obj as FieldItem).IsDraggable(true))
        {
            cachedItem = obj;
            return true;
        }
        if (action == MonsterActionListener.ActionType.DragStarts && cachedItem != null )
        {
            return true;
        }
        // Each press drops the previous candidate; the check further down caches obj again if it
        // is draggable.
        if (action == MonsterActionListener.ActionType.MouseDown)
        {
            cachedItem = null;
        }
        if (obj == null)
        {
            return false;
        }
        // While a drag is running, objects that are not field items still pass this check.
        if (!(obj is FieldItem) && !draggingItem)
        {
            return false;        
        }
        if (!FieldController.inField || WindowManager.instance.openedCount > 1)
        {
            return false;
        }
        if (action == MonsterActionListener.ActionType.NoDelayClick )
        {
            return true;
        }
        // Returns false so the press itself triggers nothing here, but the cached item makes the
        // next DragStarts match.
        if (action == MonsterActionListener.ActionType.MouseDown && (obj as FieldItem).IsDraggable(false))
        {
            cachedItem = obj;
            return false;
        }
        
        return base.SignalAndObjectFitsBehaviour(action, obj, null, false);
    }

    public override bool ProcessAction(MonsterActionListener.ActionType action, Object obj)
    {
        if (action == MonsterActionListener.ActionType.NoDelayClick )
        {
            if ((obj as FieldItem).AvailableForCollecting(false))
            {
                (obj as FieldItem).AnimateAndCollect(0f);
            }
            else
            {
                (obj as FieldItem).ProcessCollectRejection();
            }

            // A click is reported as handled whether the item was collected or rejected.
            return true;
        }

        if (action == MonsterActionListener.ActionType.DragStarts)
        {
            draggingItem = true;

            // The drag always works on the item cached at press or recheck time, not on the obj
            // passed with DragStarts.
            draggedItem = cachedItem as FieldItem;

            Common.VoidDelegate continuousDragging = () =>
            {
                draggedItem.ProcessDragging();
            };

            draggedItem.ProcessDragStarted();
            MonsterActionListener.SetStateDelegate(MonsterActionListener.ListenerState.Dragging, continuousDragging);
        }
        else if (action == MonsterActionListener.ActionType.DragEnds)
        {
            draggingItem = false;
            // The drop tile is looked up at the item's position plus its selection shift, not at
            // the pointer.
            Tile currentTile = FieldArmyController.instance.GetTile(draggedItem.transform.position + draggedItem.GetSelectionShift());

            draggedItem.ProcessDragEnded(currentTile);

            draggedItem = null;
            cachedItem = null;

            Common.VoidDelegate emptyCallbackToEscapeFromInfiniteLoop = () =>
            {
                //nothing
            };

            // Replacing the Dragging delegate stops further ProcessDragging calls, which would
            // otherwise read draggedItem after it was set to null above.
            MonsterActionListener.SetStateDelegate(MonsterActionListener.ListenerState.Dragging, emptyCallbackToEscapeFromInfiniteLoop);
        }
        return false;
    }
}
