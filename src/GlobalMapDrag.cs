/*
 * Lets the player pan a map container by dragging with the mouse or a single touch, then keeps it
 * gliding with decaying momentum after release. Update decides each frame whether a drag is
 * active. Drag applies either the pointer's world-space delta or the shrinking momentum.
 * ModulateMoveByBackground clamps every shift so the background's edges never move inside the
 * screen bounds.
 */
using UnityEngine;
using static Common;

public class GlobalMapDrag : MonoBehaviourExt
{
	private const float SIDE_GAP = 0f;

	public bool mouseDown = false;
	public bool slide = false;
	
	private Vector3 prevPosition;
	
	public Transform MapContainer;
	public Transform Background;

	private const float SIDE_MULTIPLICATOR = 0.95f;
	private Vector3 SlideStrafe;

	void Update()
	{
		// Two or more touches cancel both dragging and gliding, which keeps a multi-touch gesture
		// from moving the map.
		if (Input.touchCount >= 2)
		{
			mouseDown = false;
			slide = false;
		}

		if (Input.touchCount < 2)
		{
			// Collided returns true, so any press starts a drag, and the release branch runs only
			// on mouse-up.
			if (Input.GetMouseButtonDown(0) && Collided())
			{
				prevPosition = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
				mouseDown = true;
				slide = true;
			}
			else if (Input.GetMouseButtonUp(0) || !Collided())
				mouseDown = false;
		}


		if (slide)
			Drag();
	}

	void OnEnable()
	{
		slide = false;
		mouseDown = false;
		// A zero shift passed through the clamp pulls the container back inside the bounds each
		// time the component is enabled.
		MapContainer.position += ModulateMoveByBackground(new Vector3(0f, 0f, 0f));

	}
	private bool Collided()
    {
        return true;
    }
	private void Drag()
	{
		if(mouseDown)
		{
			// The delta is measured against the previous frame's world point, and that point is
			// refreshed after the move, so each frame applies only the new motion.
			Vector3 currentMove = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition) - prevPosition;
			currentMove = ModulateMoveByBackground(currentMove);
			currentMove.z = 0;
			MapContainer.position += currentMove;
			SlideStrafe = currentMove;
			
			prevPosition = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
			
		}else{
			// Momentum shrinks by 5% each frame before clamping. For example, 0.1 becomes 0.095
			// and then 0.09025, and gliding stops once |x|+|y| falls below 0.001, which also
			// happens at once if the clamp zeroes the shift.
			Vector3 currentMove = SlideStrafe = SlideStrafe * SIDE_MULTIPLICATOR;
			currentMove = ModulateMoveByBackground(currentMove);
			currentMove.z = 0;
			MapContainer.position += currentMove;
			SlideStrafe = currentMove;
			if( Mathf.Abs(currentMove.x) + Mathf.Abs(currentMove.y) < 0.001f)
				slide = false;
		}

	}
	private Vector3 ModulateMoveByBackground(Vector3 shift)
	{
		// Each axis is checked on its own. If the shift would pull a background edge inside the
		// matching screen edge, the shift is cut to the amount that puts that edge exactly on the
		// screen edge.
		if(Background.position.x - (Background.localScale.x/2) + shift.x > Initializer.instance.LeftScreenPos())
		{
			
			shift.x = Initializer.instance.LeftScreenPos() - (Background.position.x - (Background.lossyScale.x/2));
		}
		if(Background.position.x + (Background.localScale.x/2) + shift.x < Initializer.instance.RightScreenPos())
		{
			shift.x = Initializer.instance.RightScreenPos() - (Background.position.x + (Background.localScale.x/2));
		}
		if(Background.position.y + (Background.localScale.y/2) + shift.y < Initializer.instance.TopScreenPos())
		{
			shift.y = Initializer.instance.TopScreenPos() - (Background.position.y + (Background.localScale.y/2));
		}
		if(Background.position.y - (Background.localScale.y/2) + shift.y > Initializer.instance.BottomScreenPos())
		{
			shift.y = Initializer.instance.BottomScreenPos() - (Background.position.y - (Background.localScale.y/2));
		}
		return shift;
	}
}
