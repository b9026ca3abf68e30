/*
 * Networked wrapper for one player's avatar. The _Start RPC links it to its MPPlayer and keeps the
 * controller and bot inactive until the Client_Spawned RPC activates them and decides whether this
 * copy is local. Each fixed step, a local copy takes position, rotation, shooting, velocity and
 * jump state from PlayerController into its fields, which OnSerializeNetworkView sends; a remote
 * copy receives them, extrapolates position and rotation by velocity in Update and writes them
 * into the controller. Update also plays jump sounds and toggles the run animation, and OnGUI
 * shows the objective or the result.
 */
using UnityEngine;
using System;

public class PlayerManager : MonoBehaviour
{
	public Vector3 CurrentPosition = Vector3.zero;
	public Vector2 CurrentRotation = Vector2.zero;
	public float Shooting = 0f;
	public Vector3 Velocity = Vector3.zero;
	public Vector2 RotationVelocity = Vector2.zero;
	
	public GameObject OutsideView;
	public PlayerController _PlayerController;
	
	/// <summary>
	/// 1 while the controller reports jumping, 0 otherwise; synced so remote copies play the jump
	/// sound too.
	/// </summary>
	public int Action;
	public bool localPlayer;
	
	private bool wasRunning = false;
	private bool wasShooting = false;
	private bool wasJumping = false;
	public int Team = 0;
	
	public Font font;
	
	private GUIStyle bottomStatusTextStyle;
	
	public MPPlayer MPPlayer;
	
	public bool IsBot = false;
	public BotMind Bot;

	/// <summary>
	/// Winning team number once Win runs, 0 before; a nonzero value stops Update.
	/// </summary>
	private int m_won = 0;
	
	[RPC]
	public void _Start(int playerNumber) {
		_PlayerController.gameObject.SetActive(false);
		Bot.gameObject.SetActive(false);
		_PlayerController.playerManager = this;
		MPPlayer = MultiplayerManager.instance.GetPlayer(playerNumber);
		// The object survives scene loads only when a matching MPPlayer exists; OnLevelWasLoaded
		// destroys it on the menu scene.
		if (MPPlayer != null) {
			MPPlayer.PlayerManager = this;		
			DontDestroyOnLoad(gameObject);
		}
		Action = 0;
		
		bottomStatusTextStyle = new GUIStyle();
 		bottomStatusTextStyle.font = font;
		bottomStatusTextStyle.normal.textColor = Color.white;
		bottomStatusTextStyle.alignment = TextAnchor.MiddleCenter;
	}
	
	public int PlayerNumber {
		get {
			return MPPlayer.PlayerNumber;
		}
	}
	
	void FixedUpdate() {
		
		if (!MultiplayerManager.instance.IsMatchStarted) return;
		if (_PlayerController == null) return;
		
		// A local copy is the source of the synced fields; a remote copy's fields, received from
		// the network and extrapolated in Update, drive the controller instead.
		if (localPlayer) {
			CurrentPosition = _PlayerController.position;
			CurrentRotation = _PlayerController.rotation;
			Shooting = _PlayerController.ShootingAmount;
			Velocity = _PlayerController.LastVelocity;
			RotationVelocity = _PlayerController.RotationVelocity;
			Action = _PlayerController.fpsController.isJumping ? 1 : 0;
		} else {
			_PlayerController.position = CurrentPosition;
			_PlayerController.rotation = CurrentRotation;
			_PlayerController.ShootingAmount = Shooting;
			_PlayerController.LastVelocity = Velocity;
		}
    }
	
	void Update() {
		
		if (!MultiplayerManager.instance.IsMatchStarted) return;
		if (_PlayerController == null) return;
		
		if (m_won != 0) return;
		
		bool jumping;
		if (localPlayer) {
			if (_PlayerController.fpsController != null)
				jumping = _PlayerController.fpsController.isJumping;
			else
				jumping = false;
		} else {
			// Dead reckoning between packets: e.g. velocity (4, 0, 0) over a 0.02 s frame moves
			// the stored position 0.08 along x.
			float deltaTime = Time.deltaTime;
			CurrentPosition += Velocity * deltaTime;
			CurrentRotation += RotationVelocity * deltaTime;
			jumping = Action == 1;
		}
		
		// The sound plays only on the frame jumping turns on.
		if (jumping && !wasJumping) {
			_PlayerController.PlayJumpSound();
		}
		
		wasJumping = jumping;
		// Running needs a speed above √2, about 1.41, and no jump; the clip keeps playing and its
		// speed is set to 1 or 0 only when that state changes.
		bool run = (Velocity.sqrMagnitude > 2f && !jumping);
		
		if (run && !wasRunning) {
			_PlayerController.animation["player_auto_run"].speed = 1f;
			wasRunning = true;
		} else if (!run && wasRunning) {
			_PlayerController.animation["player_auto_run"].speed = 0f;
			wasRunning = false;
		}
	}

	/// <summary>
	/// Both branches handle the same twelve values in the same order; the reader decodes by
	/// position, so any change must be made to both branches alike.
	/// </summary>
	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
        if (stream.isWriting) {	
            stream.Serialize(ref CurrentPosition.x);
            stream.Serialize(ref CurrentPosition.y);
            stream.Serialize(ref CurrentPosition.z);
            stream.Serialize(ref CurrentRotation.x);
            stream.Serialize(ref CurrentRotation.y);
			stream.Serialize(ref Shooting);
			stream.Serialize(ref Velocity.x);
			stream.Serialize(ref Velocity.y);
			stream.Serialize(ref Velocity.z);
			stream.Serialize(ref RotationVelocity.x);
			stream.Serialize(ref RotationVelocity.y);
			stream.Serialize(ref Action);
        } else {
            stream.Serialize(ref CurrentPosition.x);
            stream.Serialize(ref CurrentPosition.y);
            stream.Serialize(ref CurrentPosition.z);
            stream.Serialize(ref CurrentRotation.x);
            stream.Serialize(ref CurrentRotation.y);
			stream.Serialize(ref Shooting);
			stream.Serialize(ref Velocity.x);
			stream.Serialize(ref Velocity.y);
			stream.Serialize(ref Velocity.z);
			stream.Serialize(ref RotationVelocity.x);
			stream.Serialize(ref RotationVelocity.y);
			stream.Serialize(ref Action);
        }
    }
	
	[RPC]
	public void Client_Spawned(Vector3 position, Quaternion rotation, int team) {
		_PlayerController.gameObject.SetActive(true);
		_PlayerController._Start();
		// _Start must precede these lines, as it fetches the MouseLook that the rotation setter
		// needs; the rotation is stored as (−yaw, pitch).
		_PlayerController.position = position;
		_PlayerController.rotation = new Vector2(-rotation.eulerAngles.y, rotation.eulerAngles.x);
		
		// The run clip starts paused at speed 0; Update only changes its speed.
		_PlayerController.animation.Play("player_auto_run");
		_PlayerController.animation["player_auto_run"].speed = 0f;
		
		// Team is set before SetLocalPlayer, which picks the body skin from it.
		_PlayerController.Team = team;
		
		wasRunning = false;
		wasShooting = false;
		
		Shooting = 0f;
		Velocity = Vector3.zero;
		
		// In single player every copy counts as local; otherwise only the owner of the network
		// view does.
		localPlayer = MultiplayerManager.instance.SinglePlayer || networkView.isMine;
		
		IsBot = MPPlayer.Bot;
		if (IsBot) {
		    Bot.gameObject.SetActive(true);
			Bot.StartMatch(team, _PlayerController.gameObject);
		}
		
		_PlayerController.SetLocalPlayer(localPlayer, MPPlayer.Bot);
		
		Team = team;
		
		this.transform.position = Vector3.zero;
	}
	
	public void Win(int team) {
		// Bots are stopped first; m_won then freezes Update.
		if (IsBot) {
			Bot.EndMatch();
		}
		_PlayerController.Win(team);
		_PlayerController.animation["player_auto_run"].speed = 0f;
		m_won = team;
	}

	void OnGUI() {
		// Team 0 means the player has not spawned yet.
		if (!localPlayer || IsBot || Team == 0) return;

		string status = null;
		if (m_won != 0) {
			if (m_won == Team) {
				status = "Congratulations. Your team won!\nPress Escape to leave the game.";
			} else {
				status = "Your team lost! Try better next time.\nPress Escape to leave the game.";
			}
		} else {
			// The objective shows for the first 10 seconds after the level loads; after that a
			// hint appears only while holding a flag, worded by whether it is the own team's flag
			// or the enemy's.
			if (Time.timeSinceLevelLoad < 10f) {
				status = "Find and steal the " + (Team == 1 ? "blue" : "red") + " flag from across the river and return it to our base.";
			} else if (_PlayerController.HoldingFlag != null) {
				if (_PlayerController.HoldingFlag.Team == Team) {
					status = "Keep our " + (Team == 1 ? "red" : "blue") + " flag away from our enemies.";
				} else {
					status = "Return the " + (Team == 1 ? "blue" : "red") + " flag to our base to win.";
				}
			}
		}
		
		if (status != null)
			GUI.Label(new Rect(0, Screen.height - 75, Screen.width, 75), status, bottomStatusTextStyle);
	}
	
	void OnLevelWasLoaded() {
		if (Application.loadedLevelName == "menu")
			DestroyImmediate(this.gameObject);
	}
}
