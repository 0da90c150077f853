/*
 * Points the ElementLoopMover loop at a free backpack tile. Each leg's step is the offset to the
 * first free tile in the preffers list, or to the first free tile overall when none of those is
 * free.
 */
using System.Collections.Generic;

public class ElementMoverToEmptyPlace : ElementLoopMover {

	public List<UnityEngine.Vector2> preffers = new List<UnityEngine.Vector2> ();

	protected override UnityEngine.Vector3 GetMoveStep () {
		var av = BackPackArmyController.instance.AvailableAndFreeTiles();
		// With no free tile the step is zero, so the object stays in place.
		if (av.Count <= 0) return UnityEngine.Vector3.zero;
		var res = av[0].transform.position - transform.position;
		if (preffers.Count != 0) {
			foreach (var pref in preffers) {
				var t = pref;
				var At = av.Find (x => x.Coords == t);
				if (At != null) {
					res = At.transform.position - transform.position;
					break;
				}
			}
		}
		res += new UnityEngine.Vector3 (0, -36.5f , 0);
		res.z = 0;
		return res;
	}
		
}
