/*
 * Pins the object's local position and Euler rotation to set values each LateUpdate, overriding
 * earlier changes.
 */
using UnityEngine;

public class FixedBones : MonoBehaviour {

	public Vector3 Position;
	public Vector3 Rotation;

	void LateUpdate() {
		gameObject.transform.localPosition = Position;
		gameObject.transform.localEulerAngles = Rotation;
	}
}
