/*
 * Turns on the Fireworks particle controller when Win is called on this base.
 */
using UnityEngine;

public class Base : MonoBehaviour {
	public particle_controller Fireworks;
	
	public void Win () {
		Fireworks.Play = true;
	}
}
