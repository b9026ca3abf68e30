 /*
  * Turns mouse input into body yaw and a clamped spine-bone pitch for the local human player, and
  * after a win circles the camera around a team base. Update reads the mouse axes, which are
  * zeroed while the menu is shown, turns the object, adds up pitch and records per-second angular
  * velocity. LateUpdate then applies that pitch to the spine bone about an axis that Start
  * computes once. SetLocal decides whether input is read and, for a local non-bot, hands the
  * weather effect objects to the weather component. Win switches both update loops into the orbit
  * mode.
  */
 using UnityEngine; 
 
 public class MouseLook : MonoBehaviour 
 { 
     public GameObject SpineBone; 
     public GameObject Camera; 
 
     private Vector3 rotationAxis; 
     /// <summary>
     /// The spine's starting local rotation; LateUpdate composes the pitch onto it each frame, so
     /// pitch is applied absolutely rather than compounded.
     /// </summary>
     private Quaternion origionalRotation; 
     private float lastRotationY; 
     private float lastRotationX; 
 
     /// <summary>
     /// Accumulated pitch in degrees, kept within minimumY..maximumY by Update and read by
     /// LateUpdate for every instance.
     /// </summary>
     private float rotationY = 0F; 
     private float rotationX = 0F; 
 
     private Vector2 rotationVelocity = Vector2.zero; 
 
     public float sensitivityX = 15F; 
     public float sensitivityY = 15F; 
 
     public float minimumX = -360F; 
     public float maximumX = 360F; 
 
     public float minimumY = -60F; 
     public float maximumY = 60F; 
 
     private bool m_isLocal; 
     private bool m_isBot; 
 
     float rotationSpeed = 0.1f; 
 
     public GameObject Butterflies; 
     public GameObject MistCloud; 
     public GameObject RainSystem; 
     public GameObject SnowDust; 
     public GameObject SnowSystem; 
     public GameObject WindyLeaves; 
 
     void Update() 
     { 
         if (m_isLocal && !m_isBot) 
         { 
             if (Won) 
             { 
                 // Orbit angle in radians, advancing at rotationSpeed per second and wrapped into
                 // 0..2π; for example 6.30 becomes about 0.017.
                 m_endRotation += Time.deltaTime * rotationSpeed; 
                 while (m_endRotation >= Mathf.PI * 2) 
                     m_endRotation -= Mathf.PI * 2; 
 
                 // Zeroed so that RotationVelocity reports no motion while orbiting.
                 rotationVelocity = Vector2.zero; 
             } 
             else 
             { 
                 float mouseX, mouseY; 
 
                 if (MultiplayerManager.instance.ShowMenu) 
                 { 
                     mouseX = 0; 
                     mouseY = 0; 
                 } 
                 else 
                 { 
                     mouseX = Input.GetAxis("Mouse X"); 
                     mouseY = Input.GetAxis("Mouse Y"); 
                 } 
 
                 // Yaw is rebuilt from the transform's current angle, which lies in 0..360, so a
                 // change made to the transform elsewhere carries over.
                 rotationX = transform.localEulerAngles.y + mouseX * sensitivityX; 
 
                 rotationY += mouseY * sensitivityY; 
                 // For example, mouseY 2 with sensitivity 15 adds 30 degrees, and a total of 75 is
                 // clamped to 60.
                 rotationY = Mathf.Clamp(rotationY, minimumY, maximumY); 
 
                 transform.localEulerAngles = new Vector3(0f, rotationX, 0); 
 
                 float dt = Time.deltaTime; 
                 // A zero delta time, for example when the time scale is 0, would divide by zero.
                 // DeltaAngle takes the short way around, so going from 359 to 1 gives +2 degrees,
                 // not -358.
                 if (dt == 0) 
                     rotationVelocity = Vector2.zero; 
                 else 
                     rotationVelocity = new Vector2(Mathf.DeltaAngle(lastRotationX, rotationX) / dt, (rotationY - lastRotationY) / dt); 
 
                 // Kept so that the next frame's velocity is measured against this frame.
                 lastRotationX = rotationX; 
                 lastRotationY = rotationY; 
             } 
         } 
     } 
 
     void LateUpdate() 
     { 
         // Set spine bone to the origional rotation, then rotate about the current 
         // rotation axis by the current rotation amount. If the rotation axis is 
         // not kept in sync, there will be some roll-like rotation. 
         SpineBone.transform.localRotation = origionalRotation * Quaternion.AngleAxis(-rotationY, rotationAxis); 
 
         // The camera sits on a circle of radius WinRadius at height WinYOffset around the base
         // and looks at a point WinLookAtY above it; angle 0 puts it at base + (17.4, 3, 0).
         if (m_isLocal && Won) 
         { 
             float x = Mathf.Cos(m_endRotation); 
             float y = Mathf.Sin(m_endRotation); 
 
             float tx = WinRadius * x; 
             float ty = WinRadius * y; 
             Camera.transform.position = new Vector3(m_basePosition.x + tx, m_basePosition.y + WinYOffset, m_basePosition.z + ty); 
 
             Camera.transform.LookAt(new Vector3(m_basePosition.x, m_basePosition.y + WinLookAtY, m_basePosition.z)); 
         } 
     } 
 
     public float WinRadius = 17.4f; 
     public float WinYOffset = 3f; 
     public float WinLookAtY = 10.7f; 
 
     void Start() 
     { 
         // Make the rigid body not change rotation 
         rigidbody.freezeRotation = true; 
 
         // The fixed roll is set before the camera matrix is read below, so it feeds into the
         // derived rotation axis.
         Vector3 av = Camera.transform.localEulerAngles; 
         av.z = 108.2f; 
         Camera.transform.localEulerAngles = av; 
 
         origionalRotation = SpineBone.transform.localRotation; 
 
         // Ignore the translational component of the conversion 
         Matrix4x4 invMat = Camera.transform.localToWorldMatrix; 
         // Only the rotation and scale part of the matrix is kept.
         invMat.m03 = invMat.m13 = invMat.m23 = invMat.m30 = invMat.m31 = invMat.m32 = 0; 
         invMat.m33 = 1; 
 
         // Note the rotation axis is the x axis because from the camera's perspective, 
         // rotating about this axis affects the Y looking angle. 
         rotationAxis = invMat.MultiplyVector(Vector3.right); 
         // Scale in the matrix can change the vector's length.
         rotationAxis.Normalize(); 
 
         // Create a parent invalidation matrix 
         invMat = SpineBone.transform.worldToLocalMatrix; 
         // Moves the world-space axis into the bone's local space, because LateUpdate composes it
         // with the bone's local rotation.
         invMat.m03 = invMat.m13 = invMat.m23 = invMat.m30 = invMat.m31 = invMat.m32 = 0; 
         invMat.m33 = 1; 
 
         // Multiply the bone's rotation axis by the parent's rotation invalidation matrix. 
         // This makes the bone correct align with the camera. 
         rotationAxis = invMat.MultiplyVector(rotationAxis); 
         rotationAxis.Normalize(); 
     } 
 
     /// <summary>
     /// x is yaw and y is pitch, in degrees; the setter turns the object at once and the new pitch
     /// reaches the spine in the next LateUpdate.
     /// </summary>
     public Vector2 rotation 
     { 
         get { return new Vector2(rotationX, rotationY); } 
 
         // Externally set the rotation 
         set 
         { 
             rotationX = value.x; 
             rotationY = value.y; 
 
             transform.localEulerAngles = new Vector3(0f, rotationX, 0); 
         } 
     } 
 
     public Vector2 RotationVelocity 
     { 
         get { return rotationVelocity; } 
     } 
 
     /// <summary>
     /// Only a local non-bot gets mouse control and the weather hookup; if the weather object is
     /// not found, the method logs and returns without assigning anything.
     /// </summary>
     public void SetLocal(bool local, bool bot) 
     { 
         m_isLocal = local; 
         m_isBot = bot; 
 
         if (m_isLocal && !m_isBot) 
         { 
             GameObject go = GameObject.Find("UniStormSystemEditor"); 
             if (go == null) 
             { 
                 print("No Unistorm prefab"); 
                 return; 
             } 
 
             UniStormWeatherSystem_C uwsc = go.GetComponent<UniStormWeatherSystem_C>(); 
             uwsc.butterflies = Butterflies; 
             uwsc.mistFog = MistCloud; 
             uwsc.rain = RainSystem; 
             uwsc.snowMistFog = SnowDust; 
             uwsc.snow = SnowSystem; 
             uwsc.windyLeaves = WindyLeaves; 
             uwsc.cameraThing = Camera.gameObject; 
         } 
     } 
 
     /// <summary>
     /// Set only by Win; nothing shown clears it.
     /// </summary>
     bool Won = false; 
 
     Vector3 m_basePosition; 
     float m_endRotation; 
 
     /// <summary>
     /// Any team value other than Blue picks the red base, and the orbit starts at a random angle
     /// in 0..2π.
     /// </summary>
     public void Win(int team) 
     { 
         Won = true; 
 
         // The camera orbits the winning team's base, where the fireworks play.
         if (team == (int)TileService.TeamType.Blue) 
             m_basePosition = MyTerrain.instance.BlueBase.transform.position; 
         else 
             m_basePosition = MyTerrain.instance.RedBase.transform.position; 
 
         m_endRotation = Random.Range(0f, Mathf.PI * 2); 
     } 
 } 
