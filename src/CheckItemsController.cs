/*
 * Records only the force-complete flag as isMastered.
 */
using UnityEngine;

public class CheckItemsController : MonoBehaviourExt {
	public bool isMastered = false;
	
	public void setCkecksState (int isComplet, bool isForceComplete) {
		this.isMastered = isForceComplete;
	}
}
