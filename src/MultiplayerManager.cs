/*
 * Keeps one match session alive across scenes. It hosts or joins a Unity legacy-network game, or
 * sets up a local single-player one, and keeps the shared roster in PlayerList. It relays team,
 * chat, spawn and flag state, and talks to a web service with AES-encrypted JSON for login and
 * statistics. Most actions follow one pattern: in single-player the Client_ method is called
 * directly, otherwise the server checks the request (clients reach it by RPC) and broadcasts a
 * Client_ RPC to every peer. Join requests hand out increasing player numbers, which later
 * identify players for spawning and flag holding. Login either reads ids from the page query, or
 * opens a browser page and polls by guid until a session arrives; RefreshStatistics then fills
 * userStatistics through ReadResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using JsonFx.Json;

public class MultiplayerManager : MonoBehaviour
{

	/// <summary>
	/// Every service request posts here, with the encrypted JSON in form field "a" and the action
	/// code inside the JSON.
	/// </summary>
	private string ServiceURL = "http://game-host.example/drenched/service.php?a=";
	public GameObject PlayerManagerPrefab;
	/// <summary>
	/// Set by Login from the page query or by ReadSessionResponse. Null means not logged in. Sent
	/// with every statistics request together with sessId.
	/// </summary>
	public string userId = string.Empty;
	public string sessId = string.Empty;
	private string wwwResponseText = string.Empty;
	public string ReturnToMenu = "Main";
	/// <summary>
	/// A hex string without dashes, made in Login when no session exists; PollSession_Timer sends
	/// it to ask whether the browser login has finished.
	/// </summary>
	private string guid = string.Empty;
	/// <summary>
	/// Every request payload is encrypted and every reply decrypted with this object, so Start must
	/// run before Login or any service call.
	/// </summary>
	private AES Aes;
	public MapSettings CurrentMap;
	public int oldPrefix;
	public bool IsMatchStarted = false;
	public MPPlayer MyPlayer;
	/// <summary>
	/// The roster, replicated on every peer through Client_AddPlayerToList and Client_RemovePlayer.
	/// Entries are looked up by PlayerNumber or by NetworkPlayer, and bots carry the host's
	/// NetworkPlayer.
	/// </summary>
	public List<MPPlayer> PlayerList = new List<MPPlayer>();
	/// <summary>
	/// SpawnPlayers indexes these in order, one point per member of that team, so each array needs
	/// at least as many entries as the team has players.
	/// </summary>
	public GameObject[] RedPoints;
	public GameObject[] BluePoints;
	public bool SinglePlayer = true;
	public Texture DrenchedLogo;
private string MatchName = string.Empty;
	private string MatchPassword = string.Empty;
	/// <summary>
	/// Total slots including the host. Half of it is the per-team cap, so 32 gives 16 per team.
	/// </summary>
	private int MatchMaxUsers = 32;
	public UserStatistics userStatistics = new UserStatistics();
	
	// Use this for initialization
	void Start ()
	{
		// A second copy, such as one from reloading a scene that holds this object, removes itself
		// before touching shared state.
		if (instance != null)
		{
			GameObject.DestroyImmediate (gameObject);
			return;
		}
		Application.runInBackground = true;
		instance = this;
		SinglePlayer = true;
		m_team = 0;
		Aes = new AES("AES_KEY_PLACEHOLDER", "AES_IV_PLACEHOLDER");
		loggedIn = false;
		// Keeps the roster, session and match flags alive across the menu and match scene loads.
		DontDestroyOnLoad (gameObject);

		// These styles draw the level star and the win-by-default banner in OnGUI; their fonts
		// come from the inspector.
		StarStyle = new GUIStyle ();
		StarStyle.font = StarFont;
		StarStyle.normal.textColor = Color.black;
		StarStyle.alignment = TextAnchor.MiddleCenter;
		
		StarStyleSmall = new GUIStyle ();
		StarStyleSmall.font = StarFontSmall;
		StarStyleSmall.normal.textColor = Color.black;
		StarStyleSmall.alignment = TextAnchor.MiddleCenter;

		MiddleText = new GUIStyle ();
		MiddleText.font = StarFont;
		MiddleText.normal.textColor = Color.red;
		MiddleText.alignment = TextAnchor.MiddleCenter;
	}
	
	public static MultiplayerManager instance = null;
	
	/// <summary>
	/// Returns the query parameters of the page URL the web player was loaded from. With no '?', or
	/// nothing after it, the result is empty. For example, "...?uid=5&amp;usess=ab" gives uid=5 and
	/// usess=ab.
	/// </summary>
	public static Dictionary<string, string> GetQueryParams() {
	    string query = Application.srcValue;
	 
	    if (query == string.Empty || query == null || query.IndexOf("?") == -1 || query.IndexOf("?") == query.Length - 1) {
	        return new Dictionary<string,string>();
	    }
	 
	    query = query.Substring(query.IndexOf("?") + 1);

	    return ParseQueryString(query);
	}

	/// <summary>
	/// Splits on '&amp;', then on '='. Keys and values are URL-unescaped, a pair without '=' gets
	/// an empty value, and text after a second '=' is dropped. So "a=1&amp;b" gives a="1" and b="",
	/// and "c=x=y" gives c="x". A repeated key makes Dictionary.Add throw.
	/// </summary>
	public static Dictionary<string, string> ParseQueryString(string query)
	{
	    Dictionary<string, string> map = new Dictionary<string, string>();
	 
	    string[] pairs = query.Split('&');
		for (int i = 0; i < pairs.Length; i++)
		{
	        string[] keyValuePair = pairs[i].Split('=');
	        string key = WWW.UnEscapeURL(keyValuePair[0]);
	        string val = keyValuePair.Length > 1 ? WWW.UnEscapeURL(keyValuePair[1]) : string.Empty;
	        map.Add(key, val);
	    }
	
	    return map;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The menu toggles only during a match. The cursor is locked while playing and released
		// while the menu shows.
		if (IsMatchStarted && Input.GetButtonDown ("ToggleMenu"))
		{
			if (ShowMenu)
			{
				Screen.lockCursor = true;
				ShowMenu = false;
			}
			else
			{
				Screen.lockCursor = false;
				ShowMenu = true;
			}
		}
	}
	
	void FixedUpdate ()
	{
		instance = this;
	}
	
	/// <summary>
	/// Hosts a match: resets the counters, makes a fresh map, opens the server and lists it with
	/// the master server as "Open". The host's own roster entry is added in OnServerInitialized.
	/// </summary>
	public void StartServer (string serverName, string serverPassword, int maxUsers)
	{
		SinglePlayer = false;
		MatchName = serverName;
		MatchPassword = serverPassword;
		MatchMaxUsers = maxUsers;
		CurrentMap = new MapSettings ();
		NextPlayerNumber = 0;
	
		if (serverPassword.Length == 0)
		{
			serverPassword = null;
		}
		redPlayers = 0;
		bluePlayers = 0;
		
		Network.incomingPassword = serverPassword;
		// The host takes one slot itself, so MatchMaxUsers - 1 peers may connect on port 19322,
		// with NAT punchthrough off.
		Network.InitializeServer (MatchMaxUsers - 1, 19322, false);
		MasterServer.RegisterHost ("CTF", MatchName, "Open");
	}
	
	void OnServerInitialized ()
	{
		SinglePlayer = false;
		m_team = 0;
		// The host joins its own roster by a direct call and lands in team 0, like any networked
		// join.
		Server_PlayerJoinRequest (userStatistics.name, userStatistics.username, userStatistics.level, userId, Network.player);
	}
	
	void OnConnectedToServer ()
	{
		SinglePlayer = false;
		m_team = 0;
		// The client asks the server to add it; the server assigns the player number and
		// broadcasts the entry to everyone.
		networkView.RPC ("Server_PlayerJoinRequest", RPCMode.Server, userStatistics.name, userStatistics.username, userStatistics.level, userId, Network.player);
	}
	
	void OnPlayerDisconnected (NetworkPlayer id)
	{
		// Leaving a started, unfinished match while on a team reports that player's ID through
		// Punish.
		if (IsMatchStarted && !GameOver && Network.isServer)
		{
			foreach (MPPlayer p in PlayerList)
			{
				if (p.PlayerNetwork == id && p.PlayerTeam != 0)
				{
					Punish (p.ID);
				}
			}
		}
		// The removal goes to every peer, so all rosters drop the player.
		networkView.RPC ("Client_RemovePlayer", RPCMode.All, id);
		m_team = 0;
	}
	
	void OnPlayerConnected (NetworkPlayer id)
	{
		// Sends the new peer the whole roster, one RPC per entry including bots, then the map
		// seed. Its own entry is added separately when its join request is handled.
		foreach (MPPlayer p in PlayerList)
		{
			networkView.RPC ("Client_AddPlayerToList", id, p.PlayerName, p.Username, p.Level, p.PlayerTeam, p.ID, p.PlayerNumber, p.Bot, p.PlayerNetwork);
		}
		networkView.RPC ("Client_GetMultiplayerMatchSettings", id, CurrentMap.Seed);
	}
	
	[RPC]
	void Client_GetMultiplayerMatchSettings (int seed)
	{
		CurrentMap = new MapSettings (seed);
	}
	
	void OnDisconnectedFromServer ()
	{
		PlayerList.Clear ();
		if (IsMatchStarted)
		{
			Application.LoadLevel ("menu");
		}
	}
	
	/// <summary>
	/// A local match with one human and players - 1 bots, all done by direct calls. The human joins
	/// first as number 0 on red, and bots take numbers from 1 up. With players = 4, bot 1 goes red
	/// (1 &lt; 2) and bots 2 and 3 go blue. OnLevelWasLoaded clears LoadGame again.
	/// </summary>
	public void StartSinglePlayer (int players)
	{
		SinglePlayer = true;
		m_team = 1;
		CurrentMap = new MapSettings ();
		NextPlayerNumber = 0;
		Server_PlayerJoinRequest (string.Empty, string.Empty, 0, string.Empty, Network.player);
		for (int i = 0; i < players - 1; i++)
		{
			ServerOnly_AddBot (players);
		}
		LoadGame = true;
	}
	
	public bool LoadGame = false;
	/// <summary>
	/// A bot takes the next player number and the host's NetworkPlayer. Single-player puts numbers
	/// below totalPlayers/2 on red; networked play uses a fixed cut at 16.
	/// </summary>
	void ServerOnly_AddBot (int totalPlayers)
	{
		int number = NextPlayerNumber;
		NextPlayerNumber++;
		if (SinglePlayer)
		{
			Client_AddPlayerToList (string.Empty, string.Empty, 0, (number < (totalPlayers/2) ? 1 : 2), string.Empty, number, true, Network.player);
		}
		else
		{
			networkView.RPC ("Client_AddPlayerToList", RPCMode.All, string.Empty, string.Empty, 0, (number < 16 ? 1 : 2), string.Empty, number, true, Network.player);
		}
		PlayerStatusChanged ("Bot has joined the game.");
	}
	
	/// <summary>
	/// Reset to 0 by StartServer and StartSinglePlayer and only ever increased in between, so
	/// numbers stay unique keys for GetPlayer within a match.
	/// </summary>
	private int NextPlayerNumber = 0;
	[RPC]
	void Server_PlayerJoinRequest (string playername, string username, int level, string id, NetworkPlayer view)
	{
		// Runs on the host. Networked joiners start in team 0 and must pick a side through MyTeam,
		// while the single-player human goes straight to red.
		int number = NextPlayerNumber;
		NextPlayerNumber++;
		if (SinglePlayer)
		{
			Client_AddPlayerToList (playername, username, level, 1, id, number, false, view);
		}
		else
		{
			networkView.RPC ("Client_AddPlayerToList", RPCMode.All, playername, username, level, 0, id, number, false, view);
		}
		PlayerStatusChanged (playername + " has joined the game.");
	}
	[RPC]
	void Client_AddPlayerToList (string playerName, string username, int level, int team, string id, int num, bool bot, NetworkPlayer view)
	{
		// Builds the roster entry on every peer. Only the peer whose NetworkPlayer equals view
		// spawns a PlayerManager for it, which on the host includes every bot. That peer also
		// records a non-bot entry as MyPlayer.
		MPPlayer tempplayer = new MPPlayer ();
		tempplayer.PlayerName = playerName;
		tempplayer.PlayerNetwork = view;
		tempplayer.PlayerTeam = 0;
		tempplayer.PlayerNumber = num;
		
		tempplayer.Username = username;
		tempplayer.Level = level;
		tempplayer.PlayerTeam = team;
		tempplayer.PlayerTexture = null;
		tempplayer.ID = id;
		tempplayer.Bot = bot;
		if (!SinglePlayer)
		{
			// Photos load only in networked games; PlayerTexture stays null until a download
			// succeeds.
			StartCoroutine (DownloadPhoto (tempplayer));
		}
		
		PlayerList.Add (tempplayer);
		if (Network.player == view)
		{
			if (!bot)
			{
				MyPlayer = tempplayer;
			}
			if (SinglePlayer)
			{
				GameObject prefabplayer = (GameObject)GameObject.Instantiate (PlayerManagerPrefab, Vector3.zero, Quaternion.identity);
				prefabplayer.GetComponent <PlayerManager>()._Start (num);
			}
			else
			{
				// Network.Instantiate copies the object to every peer under group 5.
				GameObject prefabplayer = (GameObject)Network.Instantiate (PlayerManagerPrefab, Vector3.zero, Quaternion.identity, 5);
				// Buffered, so that players who join later set up this copy too.
				prefabplayer.GetComponent<PlayerManager>().networkView.RPC ("_Start", RPCMode.AllBuffered, num);
			}
		}
	}
	
	/// <summary>
	/// Fetches a picture addressed by the player's Username; on any error the texture stays null.
	/// </summary>
	IEnumerator DownloadPhoto (MPPlayer tempplayer)
	{
		string url = "https://graph.facebook.com/" + tempplayer.Username + "/picture" ;
		WWW www = new WWW (url);
		// Wait until download is done
		yield return www;
		// assign texture
		if (www.error == null)
		{
			tempplayer.PlayerTexture = www.texture; 
		}
	}
	
	[RPC]
	void Client_RemovePlayer (NetworkPlayer view)
	{
		// When several entries share the NetworkPlayer, the last one found is the one removed.
		MPPlayer pl = null;
		foreach (MPPlayer p in PlayerList)
		{
			if (p.PlayerNetwork == view)
			{
				pl = p;
			}
		}
		if (pl != null)
		{
			PlayerList.Remove (pl);
			if (Network.isServer)
			{
				PlayerStatusChanged (pl.PlayerName + " has left the game.");
			}
			
			// During a match the leaver's carried flag is dropped and its state re-sent by the
			// authority, and its PlayerManager object is destroyed.
			if (IsMatchStarted)
			{
				PlayerController playerController = pl.PlayerManager._PlayerController;
				if (playerController.HoldingFlag != null)
				{
					playerController.DropFlag ();
					if (instance.SinglePlayer || Network.isServer)
					{
						ServerOnly_SendFlagStatuses ();
					}
				}
				if (pl.PlayerManager != null)
				{
					Destroy (pl.PlayerManager.gameObject);
				}
				// The host recounts teams from the remaining roster, and an empty side gives the
				// other a default win. If 3 reds remain after the last blue leaves, bluePlayers is
				// 0 and team 1 wins. If both sides are empty, both RPCs go out, blue's last.
				if (Network.isServer && !GameOver)
				{
					redPlayers = 0;
					bluePlayers = 0;
					foreach (MPPlayer p in PlayerList)
					{
						if (p.PlayerTeam == 1)
						{
							++redPlayers;
						}
						else if (p.PlayerTeam == 2)
						{
							++bluePlayers;
						}
					}
					if (bluePlayers == 0)
					{
						networkView.RPC ("Client_WinByDefault", RPCMode.All, 1);
					}
					if (redPlayers == 0)
					{
						networkView.RPC ("Client_WinByDefault", RPCMode.All, 2);
					}
				}
			}
		}
	}

	[RPC]
	void Client_LoadMultiplayerMap (int prefix)
	{
		// A player still without a team when the map loads disconnects instead of joining the
		// match; prefix is not used here.
		if (MyTeam == 0)
		{
			Network.Disconnect ();
			return;
		}
		LoadGame = true;
	}

	[RPC]
	void Client_SpawnPlayer (NetworkPlayer player, Vector3 position, Quaternion rotation, int team, int playerNo)
	{
		// Every peer receives this, but only the owner of that NetworkPlayer acts, and for bots
		// that is the host. Networked, the spawn then goes on as an RPC to all copies of the
		// PlayerManager.
		if (player == MyPlayer.PlayerNetwork)
		{
			MPPlayer pl = GetPlayer (playerNo);
			if (SinglePlayer)
			{
				pl.PlayerManager.Client_Spawned (position, rotation, team);
			}
			else
			{
				pl.PlayerManager.networkView.RPC ("Client_Spawned", RPCMode.All, position, rotation, team);
			}
		}
	}

	/// <summary>
	/// Static lookup by network identity through the singleton; returns the first entry that
	/// matches, or null.
	/// </summary>
	public static MPPlayer GetMPPlayer (NetworkPlayer player)
	{
		foreach (MPPlayer pl in instance.PlayerList)
		{
			if (pl.PlayerNetwork == player)
			{
				return pl;
			}
		}
		return null;
	}

	/// <summary>
	/// Entering ForestScene starts a match and resets the end-of-match flags; any other scene ends
	/// networking and clears the roster. ReturnToMenu records which menu screen to show if the
	/// match ends without a result: the server was killed for the host, a disconnect for a client.
	/// </summary>
	void OnLevelWasLoaded()
	{
		LoadGame = false;
		if (Application.loadedLevelName == "ForestScene")
		{
			GameOver = false;
			WonByDefault = false;
			IsMatchStarted = true;
			Screen.lockCursor = true;
      		if (!SinglePlayer)
      		{
	      		if (Network.isServer)
	      		{
		      		ReturnToMenu = "KilledServer";
		      		// AllBuffered, so clients that finish loading later still receive the
		      		// match-started signal.
		      		networkView.RPC ("Client_ServerLoaded", RPCMode.AllBuffered);
	      		}
		      	else
		      	{
			      	ReturnToMenu = "Disconnected";
		      	}
	      	}
	      	else
	      	{
		      	Client_ServerLoaded ();
	      	}
	     }
	     else
	     {
		     IsMatchStarted = false;
		     Screen.lockCursor = false;
		     Network.Disconnect ();
		     PlayerList.Clear ();
		     GameOver = false;
		     WonByDefault = false;
		     ShowMenu = false;
	     }
	}
	
	[RPC]
	void Client_ServerLoaded ()
	{
		IsMatchStarted = true;
	}

	void OnDisconnectedFromServer (NetworkDisconnection info)
	{
		if (IsMatchStarted)
		{
			Application.LoadLevel ("menu");
		}
	}

	/// <summary>
	/// Runs on the authority only. It walks the roster in order and gives the nth red player
	/// RedPoints[n] and the nth blue player BluePoints[n]; team 0 spawns nowhere. A roster of red,
	/// blue, red gets RedPoints[0], BluePoints[0] and RedPoints[1]. The point's local position and
	/// rotation are sent, not its world ones.
	/// </summary>
	public void SpawnPlayers ()
	{
		if (!Network.isServer && !SinglePlayer)
		{
			return;
		}
		int redspawn = 0;
		int bluespawn = 0;
		foreach (MPPlayer p in PlayerList)
		{
			Transform spawnPoint = null;
			if (p.PlayerTeam == 1)
			{
				spawnPoint = RedPoints [redspawn].transform;
				++redspawn;
			}
			else if (p.PlayerTeam == 2)
			{
				spawnPoint = BluePoints [bluespawn].transform;
				++bluespawn;
			}
			else
			{
				continue;
			}
			if (SinglePlayer)
			{
				Client_SpawnPlayer (p.PlayerNetwork, spawnPoint.localPosition, spawnPoint.localRotation, p.PlayerTeam, p.PlayerNumber);
			}
			else
			{
				networkView.RPC ("Client_SpawnPlayer", RPCMode.All, p.PlayerNetwork, spawnPoint.localPosition, spawnPoint.localRotation, p.PlayerTeam, p.PlayerNumber);
			}
		}
	}
	
	public void DropFlag (int playerNumber)
	{
		// Clients don't drop flags themselves. The server identifies them by their NetworkPlayer,
		// not by the playerNumber argument.
		if (SinglePlayer || Network.isServer)
		{
			Server_DropFlagLocal (playerNumber);
		}
		else
		{
			networkView.RPC ("Server_DropFlagRemote", RPCMode.Server, Network.player);
		}
	}
	
	void ServerOnly_DropFlag (MPPlayer pl)
	{
		PlayerController playerController = pl.PlayerManager._PlayerController;
		// Acts only if the player is carrying a flag, and then broadcasts the new flag state.
		if (!playerController.IsHoldingFlag)
		{
			return;
		}
		playerController.DropFlag ();
		ServerOnly_SendFlagStatuses ();
	}
	
	public void Server_DropFlagLocal (int playerNumber)
	{
		MPPlayer pl = GetPlayer (playerNumber);
		if (pl == null)
		{
			return;
		}
		ServerOnly_DropFlag (pl);
	}
	
	[RPC]
	public void Server_DropFlagRemote (NetworkPlayer n)
	{
		// Requests from outside a match, or from peers not on the roster, are ignored.
		if (!IsMatchStarted)
		{
			return;
		}
		MPPlayer pl = null;
		foreach (MPPlayer p in PlayerList)
		{
			if (p.PlayerNetwork == n)
			{
				pl = p;
			}
		}
		if (pl == null)
		{
			return;
		}
		ServerOnly_DropFlag (pl);
	}
	
	public void ServerOnly_SendPickUpFlag (PlayerController player, int team)
	{
		if (!IsMatchStarted)
		{
			return;
		}
		// The grab happens on the authority first; other peers learn of it only through the flag
		// status broadcast.
		player.GrabFlag (team);
		ServerOnly_SendFlagStatuses ();
	}

	public void ServerOnly_SendReturnFlagToBase (PlayerController player)
	{
		if (!IsMatchStarted)
		{
			return;
		}
		if (player.HoldingFlag == null)
		{
			return;
		}
		player.HoldingFlag.ReturnToBase ();
		ServerOnly_SendFlagStatuses ();
	}

	public void ServerOnly_SendWin (PlayerController player, int team)
	{
		if (!IsMatchStarted)
		{
			return;
		}
		// The win itself is applied by Client_SendWin, on every peer including the host.
		int number = player.PlayerNumber;
		if (SinglePlayer)
		{
			Client_SendWin (number, team);
		}
		else
		{
			networkView.RPC ("Client_SendWin", RPCMode.All, number, team);
		}
	}

	public void ServerOnly_SendFlagStatuses ()
	{
		// Each flag becomes one int: -2 when docked at base, -1 when loose, otherwise its holder's
		// PlayerNumber. Positions are sent as well so loose flags can be placed.
		Flag redf = MyTerrain.instance.RedFlag;
		Flag bluef = MyTerrain.instance.BlueFlag;
		int redFlagPlayer;
		int blueFlagPlayer;
		if (redf.IsDocked)
		{
			redFlagPlayer = -2;
		}
		else if (redf.BeingHeld != 0 && redf.Holder != null)
		{
			redFlagPlayer = redf.Holder.PlayerNumber;
		}
		else
		{
			redFlagPlayer = -1;
		}
		if (bluef.IsDocked)
		{
			blueFlagPlayer = -2;
		}
		else if (bluef.BeingHeld != 0 && bluef.Holder != null)
		{
			blueFlagPlayer = bluef.Holder.PlayerNumber;
		}
		else
		{
			blueFlagPlayer = -1;
		}
		if (SinglePlayer)
		{
			Client_UpdateFlags (redFlagPlayer, blueFlagPlayer, redf.transform.position, bluef.transform.position);
		}
		else
		{
			// Goes to Others, because the host already holds the true state.
			networkView.RPC ("Client_UpdateFlags", RPCMode.Others, redFlagPlayer, blueFlagPlayer, redf.transform.position, bluef.transform.position);
		}
	}
	
	[RPC]
	public void Client_UpdateFlags (int redFlagPlayer, int blueFlagPlayer, Vector3 redFlagPos, Vector3 blueFlagPos)
	{
		// Reconciles each local flag with the host's code. -2 returns it to base unless already
		// docked. -1 drops it if held, else moves it to the sent position. A player number hands
		// the flag to that player, after dropping it from anyone else holding it here. Red code 7
		// with local holder 4 makes 4 drop and 7 grab. A number missing from the roster causes
		// only the drop.
		if (!IsMatchStarted)
		{
			return;
		}
		Flag redf = MyTerrain.instance.RedFlag;
		Flag bluef = MyTerrain.instance.BlueFlag;

		if (redFlagPlayer == -2)
		{
			if (!redf.IsDocked)
			{
				redf.ReturnToBase ();
			}
		}
		else if (redFlagPlayer == -1)
		{
			if (redf.BeingHeld != 0)
			{
				redf.Holder.DropFlag ();
			}
			else
			{
				redf.SetPosition (redFlagPos);
			}
		}
		else if (redf.BeingHeld != 0)
		{
			if (redf.Holder.PlayerNumber != redFlagPlayer)
			{
				redf.Holder.DropFlag ();
				MPPlayer pl = GetPlayer (redFlagPlayer);
				if (pl != null)
				{
					pl.PlayerManager._PlayerController.GrabFlag(1);
				}
			}
		}
		else
		{
			MPPlayer pl = GetPlayer (redFlagPlayer);
			if (pl != null)
			{
				pl.PlayerManager._PlayerController.GrabFlag(1);
			}
		}
		
		// The blue flag follows the same rules, with GrabFlag(2).
		if (blueFlagPlayer == -2)
		{
			if (!bluef.IsDocked)
			{
				bluef.ReturnToBase ();
			}
		}
		else if (blueFlagPlayer == -1)
		{
			if (bluef.BeingHeld != 0)
			{
				bluef.Holder.DropFlag ();
			}
			else
			{
				bluef.SetPosition (blueFlagPos);
			}
		}
		else if (bluef.BeingHeld != 0)
		{
			if (bluef.Holder.PlayerNumber != blueFlagPlayer)
			{
				bluef.Holder.DropFlag ();
				MPPlayer pl = GetPlayer (blueFlagPlayer);
				if (pl != null)
				{
					pl.PlayerManager._PlayerController.GrabFlag(2);
				}
			}
		}
		else
		{
			MPPlayer pl = GetPlayer (blueFlagPlayer);
			if (pl != null)
			{
				pl.PlayerManager._PlayerController.GrabFlag(2);
			}
		}
	}
	
	/// <summary>
	/// Linear lookup by PlayerNumber; returns null when no entry has that number.
	/// </summary>
	public MPPlayer GetPlayer (int p)
	{
		foreach (MPPlayer pl in PlayerList)
		{
			if (pl.PlayerNumber == p)
			{
				return pl;
			}
		}
		return null;
	}
	
	public bool GameOver = false;
	[RPC]
	public void Client_SendWin (int p, int team)
	{
		// Reset so that leaving after a result goes back to the main menu.
		ReturnToMenu = "Main";
		GameOver = true;
		MyTerrain.instance.Win (team);
		if (team == 1)
		{
			MyTerrain.instance.RedBase.Win ();
		}
		else if (team == 2)
		{
			MyTerrain.instance.BlueBase.Win ();
		}
		foreach (MPPlayer pl in PlayerList)
		{
			pl.PlayerManager.Win (team);
		}
		if (team == MyTeam && !SinglePlayer)
		{
			JSONClass json = new JSONClass ();
			json ["action"] = "1";
			json ["id"] = userId;
			json ["sessid"] = sessId;
			// The salt is one above the last one the service returned; ReadResponse stores the new
			// lastsalt from the reply.
			json ["salt"] = (userStatistics.lastsalt + 1).ToString ();
			string encryptedText = Aes.Encrypt(json.ToString ());
			WWWForm form = new WWWForm ();
			form.AddField ("a", encryptedText);
			WWW www = new WWW (ServiceURL, form);
			StartCoroutine (ReadResponse(www));
		}
	}
	
	[RPC]
	public void Client_WinByDefault (int team)
	{
		// Reuses the normal win path with no scoring player, then raises the banner drawn in
		// OnGUI.
		Client_SendWin (-1, team);
		WonByDefault = true;
	}
	
	public bool WonByDefault = false;
	
	public Texture StarFilled;
	public Texture StarUnfilled;
	public Font StarFont;
	public Font StarFontSmall;
	private GUIStyle StarStyle;
	private GUIStyle StarStyleSmall;
	private GUIStyle MiddleText;
	public AudioClip ClickedSound;
	/// <summary>
	/// The local team as last confirmed by the host. MyTeam's setter only sends a request; this
	/// changes when Client_SetPlayerTeam arrives.
	/// </summary>
	public int m_team;
	public int redPlayers;
	public int bluePlayers;
	public GUISkin guiSkin;
	public bool ShowMenu = false;
	public Texture InGameMenuBackground;
	public bool hasStats = false;
	
	public string PlayerName
	{
		get
		{
			return userStatistics.name;
		}
	}
	
	public void OnGUI ()
	{
		// The logo is 30% of the shorter screen side wide, with its height set by a fixed
		// height-to-width ratio.
		float sWidth = Mathf.Min (Screen.width, Screen.height);
		float logoWidth = sWidth * 0.3f;
		float logoHeight = logoWidth * (673f/1506f);
		
		GUI.DrawTexture (new Rect (Screen.width * 0.015f, Screen.height * 0.03f, logoWidth, logoHeight), DrenchedLogo);
		
		if (hasStats)
		{
			int curlevel = userStatistics.level;
			int winsthislevel = userStatistics.winsthislevel;
			// A level needs current level + 1 wins to pass.
			int winstonextlevel = curlevel + 1;
			// Maps progress onto the fraction of the star texture drawn filled, from 0.325 at zero
			// wins to 0.9605 at full. Level 3 with 2 wins gives 0.325 + (2/4) * 0.6355 ≈ 0.643.
			float starLevel = 0.325f + ((float)winsthislevel / winstonextlevel) * 0.6355f;
			float starHeight = 64f;
			float starWidth = starHeight * (1097f/459f);
			float starX = logoWidth + Screen.width * 0.015f + 10;
			float starY = (Screen.height * 0.03f + logoHeight) / 2 - starHeight / 2;
			// The filled texture is drawn left of clipX and the unfilled one right of it, each
			// sampling the matching slice so the two meet at the same point.
			float clipX = Mathf.Round (starLevel * starWidth);
			GUI.DrawTextureWithTexCoords (new Rect (starX, starY, clipX, starHeight), StarFilled, new Rect (0, 0, starLevel, 1));
			GUI.DrawTextureWithTexCoords (new Rect (starX + clipX, starY, starWidth - clipX, starHeight), StarUnfilled, new Rect (starLevel, 0, 1 - starLevel, 1));
			GUI.Label (new Rect (starX, starY + 2, 67, starHeight), curlevel.ToString (), StarStyle);
			GUI.Label (new Rect (starX + 20, starY + 4, starWidth - 14, starHeight), winsthislevel + "/" + winstonextlevel, StarStyleSmall);
		}
		
		if (IsMatchStarted)
		{
			if (GameOver && WonByDefault)
			{
				float centerx = Screen.width / 2f;
				float centery = Screen.height / 2f;
				GUI.Label (new Rect (centerx-100, centery-100, 200, 200), "All opponents have disconnected.", MiddleText);
			}
			
			if (ShowMenu)
			{
				GUI.skin = guiSkin;
				float centerx = Screen.width / 2f;
				float x = centerx - 301f/2;
				float y = Screen.height / 2f - 156f/2;
				GUI.DrawTexture (new Rect (x, y, 301, 156), InGameMenuBackground);
				
				if (GUI.Button (new Rect (centerx - 60, y + 45, 120, 30), "Resume"))
				{
					PlayClickedSound ();
					ShowMenu = false;
					Screen.lockCursor = true;
				}
				
				if (Screen.fullScreen)
				{
					if (GUI.Button (new Rect (centerx - 60, y + 45 + 30 + 3, 120, 30), "Window"))
					{
						PlayClickedSound ();
						Screen.fullScreen = false;
					}
				}
				else
				{
					if (GUI.Button (new Rect (centerx - 60, y + 45 + 30 + 3, 120, 30), "Full Screen"))
					{
						PlayClickedSound ();
						Screen.fullScreen = true;
					}
				}
				
				// The host or a single-player ends the match; a client disconnects instead, with
				// ReturnToMenu set to LostPoint. Loading the menu scene makes OnLevelWasLoaded
				// shut networking down.
				if (GUI.Button (new Rect (centerx - 60, y + 45 + 66, 120, 30), Network.isServer || SinglePlayer ? "End Match" : "Disconnect"))
				{
					PlayClickedSound ();
					if (!Network.isServer && !SinglePlayer)
					{
						ReturnToMenu = "LostPoint";
					}
					Application.LoadLevel ("menu");
				}
			}
		}
	}
	
	public void RefreshStatistics ()
	{
		JSONClass json = new JSONClass ();
		// Action 0 needs only the id and session; its reply goes through ReadResponse, like every
		// action that changes statistics.
		json ["action"] = "0";
		json ["id"] = userId;
		json ["sessid"] = sessId;
		string encryptedText = Aes.Encrypt(json.ToString ());
		WWWForm form = new WWWForm ();
		form.AddField ("a", encryptedText);
		WWW www = new WWW (ServiceURL, form);
		StartCoroutine (ReadResponse(www));
	}
	
	/// <summary>
	/// Decrypts and parses the reply. A nonzero error field stops without touching the statistics
	/// and, outside a match, shows the invalid-session screen. On success it overwrites each stat
	/// field, sets hasStats so OnGUI draws the star, and returns the menu to Main when no match is
	/// running.
	/// </summary>
	private IEnumerator ReadResponse (WWW www)
	{
		yield return www;
		if (www.error == null)
		{
			wwwResponseText = www.data;
			JSONNode json = JSON.Parse(Aes.Decrypt(wwwResponseText));
			if (json ["error"].AsInt != 0)
			{
				if (!IsMatchStarted)
				{
					MenuManager.instance.error = "Invalid session. Please reload the game.";
					MenuManager.instance.NavigateTo ("Error");
				}
				yield break;
			}
			userStatistics.username = (string)json ["username"];
			userStatistics.name = (string)json ["name"];
			// The next request's salt is built from this value, so a request sent before this
			// reply arrives uses the same salt as the one before it.
			userStatistics.lastsalt = json ["lastsalt"].AsInt;
			userStatistics.wins = json ["wins"].AsInt;
			userStatistics.winsthislevel = json ["winsthislevel"].AsInt;
			userStatistics.level = json ["level"].AsInt;
			userStatistics.attribute_points = json ["attribute_points"].AsInt;
			userStatistics.att_jumpheight = json ["att_jumpheight"].AsInt;
			userStatistics.att_water_capacity = json ["att_water_capacity"].AsInt;
			userStatistics.att_water_pressure = json ["att_water_pressure"].AsInt;
			userStatistics.att_build_money = json ["att_build_money"].AsInt;
			userStatistics.att_refill_speed = json ["att_refill_speed"].AsInt;
			userStatistics.waterbottles = json ["waterbottles"].AsInt;
			userStatistics.waterbombs = json ["waterbombs"].AsInt;
			userStatistics.radar = json ["radar"].AsInt;
			userStatistics.customuniform = json ["customuniform"].AsInt;
			hasStats = true;
			if (!IsMatchStarted)
			{
				MenuManager.instance.NavigateTo ("Main");
			}
		}
		else
		{
			// Network errors show their text on the Error screen, but only outside a match.
			if (!IsMatchStarted)
			{
				MenuManager.instance.error = www.error;
				MenuManager.instance.NavigateTo ("Error");
			}
		}
	}
	
	public void SpendAttributePoint (string att)
	{
		// Skipped when no points remain. The local count is not lowered here; it changes only when
		// ReadResponse applies the reply.
		if (userStatistics.attribute_points <= 0)
		{
			return;
		}
		JSONClass json = new JSONClass ();
		json ["action"] = "2";
		json ["id"] = userId;
		json ["sessid"] = sessId;
		json ["item"] = att;
		json ["salt"] = (userStatistics.lastsalt + 1).ToString ();
		string encryptedText = Aes.Encrypt(json.ToString ());
		WWWForm form = new WWWForm ();
		form.AddField ("a", encryptedText);
		WWW www = new WWW (ServiceURL, form);
		StartCoroutine (ReadResponse(www));
	}
	
	[RPC]
	public void Server_RequestTeam (NetworkPlayer player, int team, NetworkMessageInfo info)
	{
		// A player may only ask for its own team. The server's own call passes an empty info,
		// which names the server.
		if (info.sender != player)
		{
			return;
		}
		// Only team 0 (none), 1 (red) and 2 (blue) are accepted.
		if (team != 0 && team != 1 && team != 2)
		{
			return;
		}
		MPPlayer p = null;
		foreach (MPPlayer pl in PlayerList)
		{
			if (pl.PlayerNetwork == player)
			{
				p = pl;
			}
		}
		if (p == null)
		{
			return;
		}
		// Leaving a team is always granted.
		if (team == 0)
		{
			networkView.RPC ("Client_SetPlayerTeam", RPCMode.All, player, team);
			p.PlayerTeam = 0;
			PlayerStatusChanged (p.PlayerName + " has left their team.");
		}
		else
		{
			// Counts the other players already on the team and allows the join only while that
			// count is below half of MatchMaxUsers. With 32 slots and 16 reds, a 17th request for
			// red gets no reply and changes nothing.
			int maxperteam = MatchMaxUsers / 2;
			int teammem = 0;
			foreach (MPPlayer pl in PlayerList)
			{
				if (pl.PlayerNetwork == player)
				{
					p = pl;
				}
				else if (pl.PlayerTeam == team)
				{
					teammem++;
				}
			}
			if (teammem < maxperteam)
			{
				p.PlayerTeam = team;
				networkView.RPC ("Client_SetPlayerTeam", RPCMode.All, player, team);
				if (team == 1)
				{
					PlayerStatusChanged (p.PlayerName + " has joined the red team.");
				}
				else
				{
					PlayerStatusChanged (p.PlayerName + " has joined the blue team.");
				}
			}
		}
	}
	
	[RPC]
	public void Client_SetPlayerTeam (NetworkPlayer player, int team)
	{
		// Sets m_team only on the peer the change belongs to, then updates the first roster entry
		// with that NetworkPlayer.
		if (team != 0 && team != 1 && team != 2)
		{
			return;
		}
		if (player == Network.player)
		{
			m_team = team;
		}
		foreach (MPPlayer pl in PlayerList)
		{
			if (pl.PlayerNetwork == player)
			{
				pl.PlayerTeam = team;
				return;
			}
		}
	}
	
	/// <summary>
	/// Reading gives the confirmed team. Writing sends a request the host may refuse, so the getter
	/// doesn't change until the answer arrives. The host calls the handler directly, with an empty
	/// message info.
	/// </summary>
	public int MyTeam
	{
		get
		{
			return m_team;
		}
		set
		{
			if (Network.isServer)
			{
				Server_RequestTeam (Network.player, value, new NetworkMessageInfo ());
			}
			else
			{
				networkView.RPC ("Server_RequestTeam", RPCMode.Server, Network.player, value);
			}
		}
	}
	
	public void StartMatchServer ()
	{
		// Refuses further connections and relists the game as "Closed".
		Network.maxConnections = 0;
		MasterServer.RegisterHost ("CTF", MatchName, "Closed");
	}
	
	public void SendChatMessage (string str)
	{
		// The host calls the handler directly; clients send it by RPC, naming themselves.
		if (Network.isServer)
		{
			Server_SendMessage (Network.player, str, new NetworkMessageInfo ());
		}
		else
		{
			networkView.RPC ("Server_SendMessage", RPCMode.Server, Network.player, str);
		}
	}
	
	[RPC]
	public void Server_SendMessage (NetworkPlayer player, string str, NetworkMessageInfo info)
	{
		// A player may only speak under its own name, as in Server_RequestTeam.
		if (IsMatchStarted || info.sender != player)
		{
			return;
		}
		// Prefixes the sender's roster name. Chat is relayed only before a match starts.
		foreach (MPPlayer p in PlayerList)
		{
			if (p.PlayerNetwork == player)
			{
				networkView.RPC ("Client_SendMessage", RPCMode.All, p.PlayerName + ": " + str);
			}
		}
	}
	
	[RPC]
	public void Client_SendMessage (string str)
	{
		// Chat lines land in the menu's chat only while no match is running and a MenuManager
		// exists.
		if (IsMatchStarted)
		{
			return;
		}
		if (MenuManager.instance == null)
		{
			return;
		}
		MenuManager.instance.AddChatMessage (str);
	}
	
	public void Punish (string id)
	{
		// Builds action 3, naming the reported player's ID as meanie, with the usual salt of
		// lastsalt + 1.
		JSONClass json = new JSONClass ();
		json ["action"] = "3";
		json ["id"] = userId;
		json ["sessid"] = sessId;
		json ["meanie"] = id;
		json ["salt"] = (userStatistics.lastsalt + 1).ToString ();
		string encryptedText = Aes.Encrypt(json.ToString ());
		WWWForm form = new WWWForm ();
		form.AddField ("a", encryptedText);
		WWW www = new WWW (ServiceURL, form);
	}
	
	private void PlayerStatusChanged (string str)
	{
		// Recounts teams into redPlayers and bluePlayers, and in networked play broadcasts the
		// event with a tally. With 32 slots, 3 red, 2 blue and 1 unassigned the text ends "Red:
		// 3/16 Blue: 2/16 None: 1 Total: 6/32".
		int redc = 0;
		int bluec = 0;
		int newc = 0;
		foreach (MPPlayer pl in PlayerList)
		{
			if (pl.PlayerTeam == 1)
			{
				++redc;
			}
			else if (pl.PlayerTeam == 2)
			{
				++bluec;
			}
			else
			{
				++newc;
			}
		}
		int maxperteam = MatchMaxUsers / 2;
		redPlayers = redc;
		bluePlayers = bluec;
		string message = str + " Red: " + redc + "/" + maxperteam + " Blue: " + bluec + "/" + maxperteam + " None: " + newc + " Total: " + (redc + bluec + newc) + "/" + MatchMaxUsers;
		if (!SinglePlayer)
		{
			networkView.RPC ("Client_SendMessage", RPCMode.All, message);
		}
	}
	
	public void PlayClickedSound ()
	{
		audio.PlayOneShot (ClickedSound);
	}
	
	public void PollSession ()
	{
		StartCoroutine (PollSession_Timer ());
	}
	
	IEnumerator PollSession_Timer ()
	{
		// After 4 seconds, asks the service with action 4 whether a session is linked to guid.
		yield return new WaitForSeconds (4);
		JSONClass json = new JSONClass ();
		json ["action"] = "4";
		json ["guid"] = guid;
		string encryptedText = Aes.Encrypt(json.ToString ());
		WWWForm form = new WWWForm ();
		form.AddField ("a", encryptedText);
		WWW www = new WWW (ServiceURL, form);
		StartCoroutine (ReadSessionResponse(www));
	}

	IEnumerator ReadSessionResponse (WWW www)
	{
		yield return www;
		if (www.error == null)
		{
			wwwResponseText = www.data;
			JSONNode json = JSON.Parse(Aes.Decrypt(wwwResponseText));
			// 0 means the browser login finished and carries the id and session. 1 means not yet,
			// so another poll is scheduled. Any other code is treated as an invalid session.
			switch (json ["error"].AsInt)
			{
			case 0:
				userId = (string)json ["id"];
				sessId = (string)json ["sess"];
				loggedIn = true;
				RefreshStatistics ();
				break;
			case 1:
				StartCoroutine (PollSession_Timer ());
				break;
			default:
				if (!IsMatchStarted)
				{
					MenuManager.instance.error = "Invalid session. Please reload the game.";
					MenuManager.instance.NavigateTo ("Error");
				}
				break;
			}
		}
		else
		{
			if (!IsMatchStarted)
			{
				MenuManager.instance.error = www.error;
				MenuManager.instance.NavigateTo ("Error");
			}
		}
	}
	
	private bool loggedIn = false;
	/// <summary>
	/// Web player builds read uid and usess from the page URL. A missing key makes the indexer
	/// throw and both become null, and "0" or empty also counts as absent. With both present,
	/// statistics load at once. Otherwise a new guid goes, encrypted, to a login page opened in the
	/// browser, and polling waits until the service links a session to it.
	/// </summary>
	public void Login ()
	{
		if (Application.isWebPlayer)
		{
			// Try to log in
			Dictionary<string, string> d = GetQueryParams ();
			try
			{
				userId = d ["uid"];
				sessId = d ["usess"];
			}
			catch
			{
				userId = null;
				sessId = null;
			}
		}
		else
		{
			userId = null;
			sessId = null;
		}
		
		if (userId != null)
		{
			if (userId == "0" || userId == string.Empty)
			{
				userId = null;
			}
		}
		if (sessId != null)
		{
			if (sessId == "0" || sessId == string.Empty)
			{
				sessId = null;
			}
		}
		if (userId != null && sessId != null)
		{
			loggedIn = true;
			RefreshStatistics ();
		}
		else
		{
			guid = Guid.NewGuid ().ToString ().Replace ("-", string.Empty);
			JSONClass json = new JSONClass ();
			json ["guid"] = guid;
			string encryptedText = Aes.Encrypt(json.ToString ());
			Application.OpenURL ("http://game-host.example/drenched/canvasless.php?a=" + WWW.EscapeURL (encryptedText));
			PollSession ();
		}
	}
	
	/// <summary>
	/// True once the ids come from the URL or a poll succeeds; it doesn't wait for the statistics
	/// reply.
	/// </summary>
	public bool isLoggedIn
	{
		get
		{
			return loggedIn;
		}
	}
}
