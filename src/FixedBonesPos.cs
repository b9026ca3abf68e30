/*
 * Pins only the local position to a set value each LateUpdate, overriding earlier changes.
 */
using UnityEngine;

public class FixedBonesPos : MonoBehaviour {

	public Vector3 Position;

	void LateUpdate() {
		gameObject.transform.localPosition = Position;
	}
}
