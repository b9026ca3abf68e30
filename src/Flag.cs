/*
 * Tracks a capture-the-flag flag: whether it is docked at its base and which team holds it.
 * Trigger pickups are handled only on the server or in single player and are sent on through
 * MultiplayerManager. Setting Team moves the base trigger off the flag, colours the cloth and
 * picks the opposing base. FixedUpdate keeps a held flag at a fixed pose under its parent.
 */
using UnityEngine;

public class Flag : MonoBehaviour {
	/// <summary>
	/// Team number of the holder; 0 means nobody holds the flag.
	/// </summary>
	public int BeingHeld;
	private int m_team;
	
	public float TimeWhenDropped;
	
	public GameObject FlagCloth;
	public GameObject BaseTrigger;
	
	public Material RedFlagMat;
	public Material BlueFlagMat;
	
	private Vector3 m_origionalPos;
	Vector3 m_clothLocalPos;
	Vector3 m_clothEular;
	
	bool m_docked;
	public bool IsDocked {
		get {
			return m_docked;
		}
	}
	
	public PlayerController Holder = null;

	public Vector2 DirFromBase;
	/// <summary>
	/// Position of the opposing base, set by the Team setter and used for DirFromBase.
	/// </summary>
	Vector3 otherBase;
	
	// Use this for initialization
	void Start () {
		BeingHeld = 0;
		TimeWhenDropped = 0;
		m_docked = true;
		
		Holder = null;
		
		m_origionalPos = transform.position;
		DirFromBase = new Vector2(0, 0);
	}
	
	void OnTriggerEnter(Collider other) {
		if(!MultiplayerManager.instance.SinglePlayer && !Network.isServer) {
			return;
		}
		if(BeingHeld != 0) {
			return;
		}
		
		// One second pickup cooldown: a flag dropped at 10.0 is ignored until 11.0.
		if(TimeWhenDropped + 1.0f > Time.time) {
			return; //give time for the dropper to get out
		}
		
		if(other.tag == "Player") {
			PlayerController pc = other.GetComponent<PlayerController>();
			if(pc.IsHoldingObject) {
				return;
			}
			
			// A team cannot take its own docked flag, but can pick it up once it is away from
			// base.
			if(m_docked && pc.Team == this.m_team) {
				return;
			}
			
			MultiplayerManager.instance.ServerOnly_SendPickUpFlag(pc, m_team);
		}
	}

	public void PickUpByPlayer(int team, PlayerController who) {
		m_docked = false;
		BeingHeld = team;
		Holder = who;
	}
	public void Drop() {
		// Zeroing the local position before unparenting leaves the flag at the holder's origin in
		// world space.
		transform.localPosition = new Vector3(0, 0, 0);
		transform.parent = null;
		transform.eulerAngles = new Vector3(0, 0, 0);
		BeingHeld = 0;
		
		Holder = null;
		
		TimeWhenDropped = Time.time;
	}
	public void ReturnToBase() {
		if(Holder != null) {
			Holder.HoldingFlag = null;
		}
		transform.parent = null;
		
		transform.position = m_origionalPos;
		transform.eulerAngles = new Vector3(0, 0, 0);
		BeingHeld = 0;
		
		m_docked = true;
		Holder = null;
		
		TimeWhenDropped = Time.time;
	}
	
	public int Team {
		set {
			m_team = value;
			
			// Keeps the base trigger's world position while moving it up to the flag's parent, so
			// it stays at the base when the flag moves.
			Vector3 holdingPos = BaseTrigger.transform.position;
			BaseTrigger.transform.parent = transform.parent;
			BaseTrigger.transform.position = holdingPos;
			
			BaseTrigger.GetComponent<FlagBaseTrigger>().Team = m_team;
			
			m_clothLocalPos = FlagCloth.transform.localPosition;
			m_clothEular = FlagCloth.transform.localEulerAngles;
			FlagCloth.GetComponent<InteractiveCloth>().AttachToCollider(GetComponent<CapsuleCollider>(), false, false);
			
			if(m_team == 1) {
				FlagCloth.GetComponent<ClothRenderer>().material = RedFlagMat;
				otherBase = MyTerrain.instance.BlueBase.transform.position;
			}
			else if(m_team == 2) {
				FlagCloth.GetComponent<ClothRenderer>().material = BlueFlagMat;
				otherBase = MyTerrain.instance.RedBase.transform.position;
			}
			else {
				print("Bad team in flag: " + m_team);
			}
		}
		
		get { return m_team; }
	}
	
	void FixedUpdate() {
		if(BeingHeld != 0) {
			// Fixed pose relative to the parent, reapplied every physics step while the flag is
			// held.
			transform.localPosition = new Vector3(-0.01152025f, 0.01454437f, -0.04765381f);
			transform.localEulerAngles = new Vector3(-76.7074f, -0.0001220703f, 0.0001220703f);
		}

		// Restores the cloth's pose captured in the Team setter.
		FlagCloth.transform.localPosition = m_clothLocalPos;
		FlagCloth.transform.localEulerAngles = m_clothEular;
		
		if(!IsDocked && MultiplayerManager.instance.SinglePlayer) {
			Vector3 myPos = transform.position;
			
			// Horizontal unit direction from the opposing base to the flag, updated only when the
			// flag is away from base in single player.
			DirFromBase = new Vector2(myPos.x - otherBase.x, myPos.z - otherBase.z);
			DirFromBase.Normalize();
		}
	}

	public void SetPosition(Vector3 position) {
		// A held flag is dropped by its holder before being moved, and it is never docked
		// afterwards.
		if(BeingHeld != 0 && Holder != null) {
			Holder.DropFlag();
		}
		m_docked = false;
		transform.position = position;
	}
}
