// Stand-in of the UniStorm weather asset: the scripts only hand it the camera's weather objects.
using UnityEngine;

public class UniStormWeatherSystem_C : MonoBehaviour
{
	public GameObject butterflies;
	public GameObject mistFog;
	public GameObject rain;
	public GameObject snowMistFog;
	public GameObject snow;
	public GameObject windyLeaves;
	public GameObject cameraThing;
}
