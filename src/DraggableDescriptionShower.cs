using UnityEngine;

/// <summary>
/// A tip in a scrolled list: dragging the list hides it.
/// </summary>
public class DraggableDescriptionShower : DescriptionShower
{
	void OnDrag(Vector2 delta)
	{
		DescriptionListener.instance.HideDescription();
	}
}
