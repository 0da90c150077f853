using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Slides its object along x by the pointer drag, kept between leftDragLimit and rightDragLimit;
/// a move that reaches the right or left limit calls the delegate given for it (a move by 0 only
/// keeps the object within the limits).
/// </summary>
public class Drag_Zoom : MonoBehaviour
{
	public float rightDragLimit;
	public float leftDragLimit;
	public float drag_speed = 1f;

	private Common.VoidDelegate onRightLimit, onLeftLimit;
	private bool dragging;
	private float lastMouseX;

	public void InitDelegates(Common.VoidDelegate rightFunc, Common.VoidDelegate leftFunc)
	{
		onRightLimit = rightFunc;
		onLeftLimit = leftFunc;
	}

	public void Start()
	{
		dragging = false;
		Move_ByX(0f);
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			dragging = true;
			lastMouseX = Input.mousePosition.x;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			dragging = false;
		}
		else if (dragging && Input.mousePosition.x != lastMouseX)
		{
			Move_ByX((Input.mousePosition.x - lastMouseX) * drag_speed);
			lastMouseX = Input.mousePosition.x;
		}
	}

	public void Move_ByX(float dx)
	{
		float x = transform.localPosition.x + dx;
		if (x >= rightDragLimit)
		{
			x = rightDragLimit;
			if (dx != 0f && onRightLimit != null)
				onRightLimit();
		}
		else if (x <= leftDragLimit)
		{
			x = leftDragLimit;
			if (dx != 0f && onLeftLimit != null)
				onLeftLimit();
		}
		transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
	}

	public void TweenToPosition(float x, float time, EaseType ease, Common.VoidDelegate onComplete = null)
	{
		HOTween.Kill(transform);
		Vector3 to = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
		if (time <= 0f)
		{
			transform.localPosition = to;
			if (onComplete != null)
				onComplete();
			return;
		}
		HOTween.To(transform, time, new TweenParms().Prop("localPosition", to).Ease(ease).OnComplete(delegate {
			if (onComplete != null)
				onComplete();
		}));
	}
}
