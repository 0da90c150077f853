/*
 * Sets the z rotation, in degrees, to the arctangent of Y_Shift/X_Shift on every frame, also in
 * the editor. Example: (1,1) gives 45°.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RotationExample : MonoBehaviourExt {
	
	public Vector3 rot;
	
	// Update is called once per frame
	void Update () {
		Vector3 rotation = Vector3.zero;
		angle = Mathf.Atan(Y_Shift / X_Shift);
		rotation.z = angle * (180 / Mathf.PI);
		transform.eulerAngles = rotation;
	}
	
	public float X_Shift = 1f;
	public float Y_Shift = 0f;
	public float angle = 0f;
}
