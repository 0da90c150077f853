using System;
using UnityEngine;

/// <summary>
/// Shows a tip (tipString, or the text from tipDelegate) while its object is pressed, at the object's position
/// shifted by showCenter.
/// </summary>
public class DescriptionShower : MonoBehaviour
{
	public string tipString;
	public Func<string> tipDelegate;
	public Vector3 showCenter;
	public Vector2 backSizeShift;

	protected bool needToCount;
	protected Func<bool> showFilter = () => true;

	public virtual bool EnableDescr
	{
		get { return tipDelegate != null || !string.IsNullOrEmpty(tipString); }
	}

	public virtual void ShowDescr()
	{
		if (!EnableDescr || !showFilter())
		{
			return;
		}
		DescriptionListener.instance.ShowDescription(GetTip, GetTipPosition(), backSizeShift);
	}

	protected virtual string GetTip()
	{
		return tipDelegate != null ? tipDelegate() : tipString;
	}

	protected Vector3 GetTipPosition()
	{
		return transform.TransformPoint(showCenter);
	}

	/// <summary>
	/// NGUI calls this on press and release.
	/// </summary>
	protected virtual void OnPress(bool pressed)
	{
		if (pressed)
		{
			ShowDescr();
		}
		else
		{
			DescriptionListener.instance.HideDescription();
		}
	}
}
