using UnityEngine;

/// <summary>
/// Base of the scrolled lists: the object is a clipped NGUI panel (ClipPanel) that a UIDraggablePanel moves, and
/// a drag collider (child "DragCollider") covers its elements.
/// </summary>
public class ElementSlider : MonoBehaviour
{
	public BoxCollider dragCollider;

	private UIPanel _clipPanel;
	private Vector4 initClipRange;

	protected BoxCollider DragCollider
	{
		get { return dragCollider ?? (dragCollider = transform.Find("DragCollider").GetComponent<BoxCollider>()); }
	}

	protected UIPanel ClipPanel
	{
		get
		{
			if (_clipPanel == null)
			{
				_clipPanel = GetComponent<UIPanel>();
				initClipRange = _clipPanel.clipRange;
			}
			return _clipPanel;
		}
	}

	protected UIDraggablePanel DraggablePanel
	{
		get { return GetComponent<UIDraggablePanel>(); }
	}

	/// <summary>
	/// A horizontal list of 'columns' columns 'columnWidth' wide, the first centred at firstX.
	/// </summary>
	public void InitSlider(int columns, float columnWidth, float firstX)
	{
		Vector3 size = DragCollider.size;
		Vector3 center = DragCollider.center;
		size.x = columns * columnWidth;
		center.x = firstX + size.x / 2f - columnWidth / 2f;
		DragCollider.size = size;
		DragCollider.center = center;
	}

	/// <summary>
	/// A vertical list: the collider hangs from the top, 'total_elements_height' high, and the clip area spans the
	/// borders.
	/// </summary>
	public virtual void InitVerticalSlider(float total_elements_height, Vector3 localTopBorder, Vector3 localBottomBorder, float colliderWidth)
	{
		Vector3 size = DragCollider.size;
		Vector3 center = DragCollider.center;
		size.x = colliderWidth;
		size.y = total_elements_height;
		center.y = -total_elements_height / 2f;
		DragCollider.size = size;
		DragCollider.center = center;

		Vector4 clip = ClipPanel.clipRange;
		clip.y = (localTopBorder.y + localBottomBorder.y) / 2f;
		clip.z = colliderWidth;
		clip.w = localTopBorder.y - localBottomBorder.y;
		ClipPanel.clipRange = clip;
	}

	public void EnableSlide(bool enable)
	{
		DraggablePanel.enabled = enable;
		DragCollider.enabled = enable;
	}

	public void RemoveSpringPanel()
	{
		DraggablePanel.RemoveSpring();
	}

	/// <summary>
	/// Puts the clip area back where it was at the start.
	/// </summary>
	public void ResetClipPanel()
	{
		Vector4 clip = ClipPanel.clipRange;
		clip.x = initClipRange.x;
		clip.y = initClipRange.y;
		ClipPanel.clipRange = clip;
	}

	/// <summary>
	/// Moves the list by a world-space shift.
	/// </summary>
	public void ShiftPanel(Vector3 worldShift)
	{
		Transform parent = transform.parent;
		DraggablePanel.MoveRelative(parent == null ? worldShift : parent.InverseTransformPoint(transform.position + worldShift) - transform.localPosition);
	}

	public void MoveToLocalPosition(Vector3 localPosition)
	{
		DraggablePanel.MoveToLocalPosition(localPosition);
	}

	/// <summary>
	/// Lets the panel spring back inside its bounds.
	/// </summary>
	public void RestrictWithinBounds()
	{
		DraggablePanel.Press(true);
		DraggablePanel.Press(false);
	}
}
