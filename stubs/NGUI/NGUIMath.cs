// Stand-in for NGUI's NGUIMath: the world-space bounds of the widgets under a transform.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>Bounds of the widgets on trans and its children (the inactive and disabled ones too if considerInactive); at trans with no size if there are none.</summary>
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans, bool considerInactive = false)
	{
		Vector3 min = trans.position, max = min;
		bool any = false;
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>(considerInactive))
		{
			if (!considerInactive && !w.enabled)
				continue;
			Vector2 size = w.relativeSize;
			int p = (int)w.pivot;
			float left = -(p % 3) * 0.5f * size.x, top = p / 3 * 0.5f * size.y;
			for (int i = 0; i < 4; i++)
			{
				Vector3 v = w.transform.TransformPoint(new Vector3(left + i % 2 * size.x, top - i / 2 * size.y, 0));
				if (!any) min = max = v;
				any = true;
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
