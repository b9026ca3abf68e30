// Stand-in of the fireworks asset's particle_controller: setting Play plays its ParticleSystem.
using UnityEngine;

public class particle_controller : MonoBehaviour
{
	public bool Play
	{
		get { return GetComponent<ParticleSystem>().isPlaying; }
		set { if (value) GetComponent<ParticleSystem>().Play(); }
	}
}
