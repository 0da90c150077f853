// Stand-in for NGUI's layout components (UIPanel, UIDrawCall, UIDraggablePanel, UIAnchor, UIGrid): they keep what the code sets; nothing is drawn and there is no drag input.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None, AlphaClip, SoftClip }
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
	public Vector4 clipRange;
	public UIDrawCall.Clipping clipping;
	public bool widgetsAreStatic;

	// Nothing is drawn, so there are no draw calls to rebuild.
	public void UpdateDrawcalls() { }
	public void Refresh() { }
}

public class UIDraggablePanel : MonoBehaviour
{
	/// <summary>Moves the content and shifts its panel's clip area the other way, so the view follows.</summary>
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector4 cr = panel.clipRange;
			cr.x -= relative.x;
			cr.y -= relative.y;
			panel.clipRange = cr;
		}
	}

	public void MoveToLocalPosition(Vector3 pos)
	{
		MoveRelative(pos - transform.localPosition);
	}

	// No touch input, momentum, springs or scroll bars here.
	public void Press(bool pressed) { }
	public void UpdateScrollbars() { }
	public void UpdateScrollbars(bool recalculateBounds) { }
	public void KillMomentum() { }
	public void RemoveSpring() { }
}

public class UIAnchor : MonoBehaviour
{
	public UIWidget widgetContainer;
	public Vector2 relativeOffset;
	public Vector2 localPixelOffset;

	// No screen to anchor to: the anchor keeps its offsets and its object stays where it is.
	public void Start() { }
	public void ForceUpdate() { }
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f, cellHeight = 200f;
	public int maxPerLine;

	/// <summary>Puts the active children, in order, in cells left to right, starting a new row down after maxPerLine (0: one row).</summary>
	public void Reposition()
	{
		int i = 0;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeSelf)
				continue;
			int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
			t.localPosition = new Vector3(cellWidth * x, cellHeight * -y, t.localPosition.z);
			i++;
		}
	}
}
