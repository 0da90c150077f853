/*
 * Offsets the listed transforms by shift while the button is pressed and puts them back on
 * release.
 */
using System.Collections.Generic;
using UnityEngine;

public class LabelShiftButton : MonoBehaviourExt {
	private System.Collections.Generic.List<UnityEngine.Vector3> LocalPositions;

    public List<Transform> ShiftElements;
    public Vector3 shift;
	
	private void OnPress ( bool pressed )
	{
		if (LocalPositions == null) {
			LocalPositions = new System.Collections.Generic.List<UnityEngine.Vector3>();
			for(int i=0; i<ShiftElements.Count; i++) {
                LocalPositions.Add(ShiftElements[i].localPosition);
			}
		}
		for(int i=0; i<ShiftElements.Count && i<LocalPositions.Count; i++) {
			ShiftElements[i].localPosition = (pressed) ? LocalPositions[i] + shift : LocalPositions[i];
		}
	}
}
