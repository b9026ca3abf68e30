/*
 * Runs one player's water gun and flag handling. For the local player it turns input or
 * BotShooting into pressure and a ShootingAmount, refills water while standing low enough, spends
 * water per squirt and draws the water and pressure HUD; for a remote copy it fires whenever
 * PlayerManager has written a ShootingAmount above 0 and uses that value as the pressure. Each
 * fixed step, ShootController chains SquirtParticles through SquirtManager and starts or stops
 * weapon audio when shooting changes. _Start must run before SetLocalPlayer and the rotation
 * properties, since it fetches the MouseLook they use.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
	public float WaterGunPressure;
    public float MaxWaterInGun;
    public float WaterInGun;
	public float WaterGunMaxPressure;
	
	/// <summary>
	/// A local position y at or below this counts as standing in water and refills the gun.
	/// </summary>
	private float waterHeight = 3.25f;
	
	/// <summary>
	/// Time.time before which no new squirt is emitted.
	/// </summary>
	private float ShootTime = 0f;
	public SquirtManager squirtManager;
	public Camera MainCamera;
	public bool IsLocalPlayer = false;
	public bool IsBot = false;
	
	/// <summary>
	/// Pressure of the current stream, 0 when not firing; PlayerManager syncs this value.
	/// </summary>
	public float ShootingAmount = 0f;
	public Vector3 LastVelocity = new Vector3(0f, 0f, 0f);
	
	public GameObject Gun, Body, Head, LeftHand;
	public RigidBodyFPSController fpsController;
	private MouseLook mouseLook;
	/// <summary>
	/// Previous particle of the current stream, passed to AddParticle to chain onto; null starts a
	/// new stream.
	/// </summary>
	private Squirt lastSquirt;
	
	public int Team;
	
	public Flag HoldingFlag;
	
	private bool m_won = false;
	
	private float refillSpeed;
		
	public Texture2D WaterBarFilled;
	public Texture2D WaterBarEmpty;
	public Texture2D WaterPressure;
	
	public GameObject BodyMesh;
	public GameObject Weapon;
	public GameObject LocalWeapon;
	
	public Material BodyRedSkin;
	public Material BodyBlueSkin;
	
	public AudioClip JumpSound;
	
	/// <summary>
	/// Shoot state of the last step, so audio starts and stops only on a change.
	/// </summary>
	private bool wasShooting = false;
	public bool BotShooting = false;
	
	public void _Start() {
		
		WaterGunPressure = 25f;
		ShootTime = 0f;
		ShootingAmount = 0f;
		lastSquirt = null;
		BotShooting = false;
		
		// Attributes start at 1; each level adds 2 pressure, 1 refill and 1.5 capacity, so level 1
		// gives 50, 10 and 40, and capacity level 5 gives 46.
		WaterGunMaxPressure = 50f + 2f * (MultiplayerManager.instance.userStatistics.att_water_pressure - 1);
		refillSpeed = 10 + 1f * (MultiplayerManager.instance.userStatistics.att_refill_speed - 1);
		MaxWaterInGun = 40 + 1.5f * (MultiplayerManager.instance.userStatistics.att_water_capacity - 1);
		
		WaterInGun = MaxWaterInGun;
		
		mouseLook = GetComponent<MouseLook>();
		MainCamera = mouseLook.Camera.camera;
	}
	
	/// <summary>
	/// Bots lose their camera. The local human hides their own body and head. Remote players lose
	/// their camera; they and remote bots become kinematic, so only synced positions move them.
	/// </summary>
	public void SetLocalPlayer(bool local, bool bot) {
		IsLocalPlayer = local;
		IsBot = bot;
		mouseLook.SetLocal(local, bot);
		fpsController.isLocal = local;
		fpsController.isBot = bot;
		
		// Team 1 wears the red skin and every other value the blue one, so Team has to be set
		// before this call.
		if (Team == 1) {
			Body.renderer.material = BodyRedSkin;
		} else {
			Body.renderer.material = BodyBlueSkin;
		}
		
		if (bot) {
			MainCamera.gameObject.SetActive(false);
			if (!local) rigidbody.isKinematic = true;
		} else if (local) {
			Body.SetActive(false);
			Head.SetActive(false);
			MainCamera.gameObject.audio.Play();
		} else {
			MainCamera.gameObject.SetActive(false);
			rigidbody.isKinematic = true;
		}
	}
	
	void Update() {
		// A button-down lasts one rendered frame, which may run no physics step, so it is read here.
		if (IsLocalPlayer && !m_won && MultiplayerManager.instance.ShowMenu == false && !IsBot && Input.GetButtonDown("Fire2")) {
			DropObject();
		}
	}
	
	void FixedUpdate() {
		// Once the match is won, input stops for this player and ShootController ends its stream
		// and sound.
		if (IsLocalPlayer && !m_won) {
			LastVelocity = fpsController.Velocity;
		}
		ShootController();
	}
	
	/// <summary>
	/// Goes through MultiplayerManager.DropFlag with this player's number instead of calling
	/// DropFlag here.
	/// </summary>
	public void DropObject() {
		if (HoldingFlag != null)
			MultiplayerManager.instance.DropFlag(PlayerNumber);
	}
	
	public bool IsHoldingObject {
		get {
			return IsHoldingFlag;
		}
	}
	
	public bool IsHoldingFlag {
		get {
			return (HoldingFlag != null);
		}
	}
	
	/// <summary>
	/// Accepts only team 1 (red flag) or 2 (blue flag); the flag is parented to the left hand at a
	/// fixed local pose, recorded as HoldingFlag, and then told which team and controller hold it.
	/// </summary>
	public void GrabFlag(int team) {
		if (MyTerrain.instance == null) return;
		if (team != 1 && team != 2) return;
		
		Flag flag;
		if (team == 1) {
			flag = MyTerrain.instance.RedFlag;
		} else {
			flag = MyTerrain.instance.BlueFlag;
		}
		flag.transform.parent = LeftHand.transform;
		flag.transform.localPosition = new Vector3(-0.01152025f, 0.01454437f, -0.04765381f);
		flag.transform.localEulerAngles = new Vector3(-76.7074f, -0.0001220703f, 0.0001220703f);
		HoldingFlag = flag;
		
		flag.PickUpByPlayer(Team, this);
	}
	
	public void DropFlag() {
		if (MyTerrain.instance == null) return;
		if (HoldingFlag == null) return;
		// Drop is called on the flag before the reference is cleared.
		HoldingFlag.Drop();
		HoldingFlag = null;
	}
	
	public void ShootController() {
		bool shoot;
		if (IsLocalPlayer) {
			// The refill is scaled by fixedDeltaTime, so refillSpeed is water per second, capped
			// at MaxWaterInGun.
			if (transform.localPosition.y <= waterHeight) {
				WaterInGun += Time.fixedDeltaTime * refillSpeed;
				if (WaterInGun > MaxWaterInGun)
					WaterInGun = MaxWaterInGun;
			}
			if (!IsBot) {
				// The axis moves pressure by 15 per step; the increase and decrease buttons add ±1
				// only when the axis reads 0, and all input is ignored while the menu is open. The
				// result is clamped to 5..WaterGunMaxPressure, e.g. 48 plus a full axis of 15
				// gives 63, cut to the maximum.
				float pressureChange = MultiplayerManager.instance.ShowMenu ? 0 : Input.GetAxis("WaterPressure") * 15f;
				if (pressureChange == 0 && !MultiplayerManager.instance.ShowMenu) {
					if (Input.GetButton("IncreaseWaterPressure")) pressureChange += 1f;
					if (Input.GetButton("DecreaseWaterPressure")) pressureChange -= 1f;
				}
				if (pressureChange != 0) {
					WaterGunPressure += pressureChange;
					if (WaterGunPressure < 5)
						WaterGunPressure = 5;
					else if (WaterGunPressure > WaterGunMaxPressure)
						WaterGunPressure = WaterGunMaxPressure;
				}
			}
			
			bool tryShoot;
			if (IsBot)
				tryShoot = BotShooting;
			else
				tryShoot = (Input.GetButton("Fire1") && !MultiplayerManager.instance.ShowMenu);
			
			if (tryShoot) {
				// do shoot
				shoot = true;
				ShootingAmount = WaterGunPressure;
			} else {
				shoot = false;
				ShootingAmount = 0f;
			}
		} else {
			// On a remote copy, the synced ShootingAmount both triggers firing and becomes the
			// pressure.
			if (ShootingAmount > 0f) {
				shoot = true;
				WaterGunPressure = ShootingAmount;
			} else {
				shoot = false;
			}
		}
		
		if (m_won) shoot = false;
		
		if (shoot) {
			if (ShootTime <= Time.time) {
				if (IsLocalPlayer) {
					// Each emitted particle costs pressure/500 water, e.g. 0.05 at pressure 25, so
					// a 40-unit gun lasts 800 particles; reaching 0 ends the stream and zeroes
					// ShootingAmount.
					WaterInGun -= (WaterGunPressure / 500f);
					if (WaterInGun <= 0) {
						WaterInGun = 0;
						shoot = false;
						ShootingAmount = 0;
					}
				}
				
				if (shoot) {
					// FixedUpdate advances Time.time by whole steps, so with any fixed step longer
					// than 0.001 s this allows one particle per step.
					ShootTime = Time.time + 0.001f;
					Vector3 squirtPosition = Gun.transform.TransformPoint(new Vector3(-0.105f, 0.033112f, 0.0f));
					// Velocity is the gun's local left axis scaled by pressure, plus the player's
					// last movement velocity.
					Vector3 squirtVelocity = Gun.transform.TransformDirection(Vector3.left) * WaterGunPressure + LastVelocity;
					// Looked up by name on first use if the field was not assigned.
					if (squirtManager == null)
						squirtManager = GameObject.Find("Squirt Manager").GetComponent<SquirtManager>();
					lastSquirt = squirtManager.AddParticle(lastSquirt, new SquirtParticle(squirtPosition, squirtVelocity, Team));
				}
			}
		} else {
			// Clearing the chain makes the next burst start a separate stream.
			lastSquirt = null;
		}
		
		if (shoot && !wasShooting) {
			if (IsLocalPlayer)
				LocalWeapon.audio.Play();
			else
				Weapon.audio.Play();
			wasShooting = true;
		} else if (!shoot && wasShooting) {
			if (IsLocalPlayer)
				LocalWeapon.audio.Stop();
			else
				Weapon.audio.Stop();
			wasShooting = false;
		}
	}
	
	public void Hit(Vector3 force) {
		// Only the local copy applies knockback; remote copies take their position from the
		// network through PlayerManager.
		if (!IsLocalPlayer) return;
		fpsController.AddHit(force);
		
		if (IsHoldingFlag)
			MultiplayerManager.instance.DropFlag(PlayerNumber);
	}
	
	void OnLevelWasLoaded() {
		// Removes only this component on returning to the menu scene; PlayerManager removes the
		// whole object.
		if (Application.loadedLevelName == "menu")
			DestroyImmediate(this);
	}
	
	public Vector3 position {
		get {
			return gameObject.transform.localPosition;
		}
		set {
			gameObject.transform.localPosition = value;
		}
	}
	
	public Vector2 rotation {
		get {
			// Before _Start fetches MouseLook, reads return zero and writes are ignored.
			if (mouseLook == null) return new Vector2(0f, 0f);
			return mouseLook.rotation;
		}
		set {
			if (mouseLook == null) return;
			mouseLook.rotation = value;
		}
	}
	
	public Vector2 RotationVelocity {
		get {
			if (mouseLook == null) return new Vector2(0f, 0f);
			return mouseLook.RotationVelocity;
		}
	}
	
	/// <summary>
	/// Stops input and shooting through m_won and shows the local human's own body and head again,
	/// which SetLocalPlayer hid.
	/// </summary>
	public void Win(int team) {
		m_won = true;
		mouseLook.Win(team);
		fpsController.Win(team);
		if (IsLocalPlayer && !IsBot) {
			Body.SetActive(true);
			Head.SetActive(true);
		}
	}
	
	public void OnGUI() {
		if (!IsLocalPlayer || IsBot) return;
		if (m_won) return;
		
		// All HUD sizes scale with the shorter screen side, e.g. 1080 gives a bar at (108, 216)
		// that is 108 wide and 756 tall.
		float minScreenSize = Mathf.Min(Screen.width, Screen.height);
		
		// water fill bar
		float leftmost = (int)(minScreenSize * 0.1f);
		float topmost = (int)(minScreenSize * 0.2f);
		float barWidth = (int)(minScreenSize * 0.1f);
		float barHeight = (int)(minScreenSize * 0.7f);
		
		// The filled part grows from the bar's bottom and the empty part fills the rest; texture
		// coordinates are cropped to the same fraction so neither texture stretches.
		float waterFill = WaterInGun / MaxWaterInGun;
		float fillHeight = (int)(barHeight * waterFill);
		
		if (waterFill > 0)
			GUI.DrawTextureWithTexCoords(new Rect(leftmost, topmost + barHeight - fillHeight, barWidth, fillHeight), WaterBarFilled, new Rect(0f, 0f, 1f, waterFill));
		if (waterFill < 1)
			GUI.DrawTextureWithTexCoords(new Rect(leftmost, topmost, barWidth, barHeight - fillHeight), WaterBarEmpty, new Rect(0f, waterFill, 1f, 1f - waterFill));
		
		// water pressure slider
		float pressureProp = 1f - ((WaterGunPressure - 5) / (WaterGunMaxPressure - 5));
		float wcontainer = minScreenSize * 0.15f;
		float hcontainer = wcontainer * 0.26168224f;
		float leftOfSlider = leftmost - minScreenSize * 0.025f;
		float topOfSlider = topmost + barHeight * pressureProp - hcontainer / 2;
		GUI.DrawTexture(new Rect(leftOfSlider, topOfSlider, wcontainer, hcontainer), WaterPressure);
	}
	
	public void PlayJumpSound() {
		audio.PlayOneShot(JumpSound);
	}
	
	public PlayerManager playerManager;
	
	/// <summary>
	/// Reads through playerManager, which PlayerManager._Start assigns.
	/// </summary>
	public int PlayerNumber {
		get {
			return playerManager.MPPlayer.PlayerNumber;
		}
	}
}
