/*
 * Base for items on the field grid. It holds grid coordinates and removes itself from the field
 * item list on collection or destruction. It also supplies defaults that subclasses override for
 * collecting, hit-testing and dragging.
 */
using UnityEngine;

public class FieldItem : MonoBehaviourExt
{
    public Vector2 Coords;
    public bool collecting;

    public virtual void AnimateAndCollect(float delaytime = 0)
    {
    }

    public virtual void Collect()
    {
        FieldCreator.instance.FieldItems.Remove(this);
    }

    public virtual void Destroy()
    {
        FieldCreator.instance.FieldItems.Remove(this);
        Destroy(gameObject);
    }

    public bool CanCollect()
    {
        // Walls can never be collected. Any other item can be once an army unit stands at most one
        // column before it: an item at x 5 accepts a unit at x 4 but not at x 3.
        if (this is Wall) return false;
        for (int i = 0; i < FieldArmyController.instance.ArmyUnits.Count; i++)
        {
            var unit = FieldArmyController.instance.ArmyUnits[i];
            if (unit.Coords.x >= Coords.x - 1)
                return true;
        }
        return false;
    }
    public virtual bool Collided(Vector3 pos)
    {
        // Counts as a hit within 20 world units of the item's position.
        return Mathf.Abs(Vector3.Magnitude(transform.position - pos)) < 20;
    }

    public virtual bool AvailableForCollecting(bool firstTimeCheck = true)
    {
        return true;
    }

    public virtual void ProcessCollectRejection()
    {
    }

    public virtual bool IsDraggable(bool showRejection = true)
    {
        return false;
    }

    public virtual void ProcessDragStarted()
    {
    }

    public virtual void ProcessDragEnded(Tile placeTile)
    {
    }

    public virtual void ProcessDragging()
    {
        Vector3 newPos = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
        // Keeps its own depth while following the pointer.
        transform.position = new Vector3(newPos.x, newPos.y, transform.position.z);
    }

    public virtual Vector3 GetSelectionShift()
    {
        return Vector3.zero;
    }
}
