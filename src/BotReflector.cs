/*
 * Accumulates the horizontal offset from every overlapping trigger collider during physics, then
 * each Update publishes the sum collected since the previous Update into ReflectionValue and
 * Reflecting and clears the accumulators for the next round.
 */
using UnityEngine;

public class BotReflector : MonoBehaviour {

	public Vector2 ReflectionValue;

	public Vector2 currentReflector;
	public bool currentReflecting;
	public bool Reflecting;

	// Use this for initialization
	void Start () {
		currentReflector = ReflectionValue = Vector3.zero;
		Reflecting = currentReflecting = false;
	}
	
	// Update is called once per frame
	void Update () {
		ReflectionValue = currentReflector;
		currentReflector = Vector3.zero;
		Reflecting = currentReflecting;
		currentReflecting = false;
	}

	void OnTriggerStay(Collider collider) {
		Vector3 otherPos = collider.transform.position;
		Vector3 pos = transform.position;

		float xDif = pos.x - otherPos.x;
		float zDif = pos.z - otherPos.z;

		float distSqr = xDif * xDif + zDif * zDif;

		// Colliders whose centres lie within about 0.32 units horizontally add nothing; one at
		// offset (1, 2) gives distSqr 5 and adds (1, 2).
		if(distSqr > 0.1f) {
			currentReflector += new Vector2(xDif, zDif);
			currentReflecting = true;
		}
	}
}
