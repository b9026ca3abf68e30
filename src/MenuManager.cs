/*
 * Draws the game's pre-match menus with Unity's immediate-mode GUI. The string CurrentMenu picks
 * which screen OnGUI draws on each GUI pass, and buttons change it through NavigateTo. The screens
 * read and write shared state on MultiplayerManager.instance (statistics, login flag, team, player
 * list) and call it to start servers, training, chat and attribute spending. Unity network
 * callbacks move the menu to Lobby or Main and reset lobby state. Update watches the manager's
 * LoadGame flag and switches to Loading, which counts down GUI passes before loading the game
 * scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MenuManager : MonoBehaviour
{
	/// <summary>
	/// Set in Start, so it points at the most recently started MenuManager; other scripts reach
	/// AddChatMessage and NavigateTo through it.
	/// </summary>
	public static MenuManager instance;
	/// <summary>
	/// Key compared in OnGUI; a value matching no branch draws only the fullscreen and Help
	/// buttons.
	/// </summary>
	public string CurrentMenu;
	
	public string MatchName = string.Empty;
	public string MatchPassword = string.Empty;
	/// <summary>
	/// Changed in steps of 2 by Menu_Host: "-" is shown only at 4 or more and "+" only at 30 or
	/// less, so from 32 it stays even, between 2 and 32.
	/// </summary>
	public int MatchMaxPlayers = 32;
	
	public Texture MainMenuBackdrop;
	public Texture HostGameBackdrop;
	public Texture LobbyBackdrop;
	public Texture JoinBackdrop;
	public Texture PasswordBackdrop;
	public Texture GenericBackdrop;
	public Texture HelpBackdrop;
	
	public GUISkin guiSkin;
	/// <summary>
	/// These three styles are built in Start from the skin's label style, so guiSkin must be
	/// assigned before Start runs.
	/// </summary>
	private GUIStyle centeredLargeText;
	private GUIStyle centeredText;
	private GUIStyle lobbyText;
	public Font LargeFont;
	
	Vector2 ScrollLobby = Vector2.zero;
	/// <summary>
	/// Address typed on the Join screen for a direct connection on port 19322.
	/// </summary>
	string iptemp = string.Empty;
	
	// Join
	private bool JoinFilterAvaliable;
	/// <summary>
	/// Each scroll position is reset by whatever code navigates to its screen, because NavigateTo
	/// does no setup.
	/// </summary>
	Vector2 JoinGameScroll = Vector2.zero;
	
	// Lobby
	Vector2 BlueLobbyScroll = Vector2.zero;
	Vector2 RedLobbyScroll = Vector2.zero;
	Vector2 ChatLobbyScroll = Vector2.zero;
	/// <summary>
	/// Filled by AddChatMessage and cleared whenever a server starts, a connection opens or the
	/// connection drops.
	/// </summary>
	List<string> ChatMessages = new List<string>();
	/// <summary>
	/// Stays odd because the Training buttons change it by 2: "-" needs 3 or more and "+" needs 29
	/// or less, so it ranges over 1 to 31.
	/// </summary>
	private int singlePlayerBots = 11;
	private string TextChatToSend = string.Empty;
	
	// Password
	HostData passwordProtectedMatch;
	/// <summary>
	/// Not cleared on Back, so it is prefilled the next time the Password screen opens.
	/// </summary>
	string passwordProtectedMatchPassword = string.Empty;
	
	// Help
	Vector2 HelpScroll = Vector2.zero;
	/// <summary>
	/// Filled by the Help button so Menu_Help's Back can return to the screen Help was opened from.
	/// </summary>
	string PreviousMenuBeforeHelp;
	
	// Loading
	int loadingCounter = 0;
	
	/// <summary>
	/// Each time this menu scene starts, the default Login screen is replaced with whatever screen
	/// MultiplayerManager asks for, if that manager exists.
	/// </summary>
	private void Start()
	{
		instance = this;
		CurrentMenu = "Login";
		MatchName = "Untitled Match";
		
		// Setup some stuff.
		
		centeredLargeText = new GUIStyle(guiSkin.GetStyle("label"));
		centeredLargeText.alignment = TextAnchor.MiddleCenter;
		centeredLargeText.font = LargeFont;
		
		centeredText = new GUIStyle(guiSkin.GetStyle("label"));
		centeredText.alignment = TextAnchor.MiddleCenter;
		centeredText.wordWrap = true;
		
		lobbyText = new GUIStyle(guiSkin.GetStyle("label"));
		lobbyText.alignment = TextAnchor.UpperLeft;
		lobbyText.wordWrap = true;
		
		if (MultiplayerManager.instance != null)
		{
			// If returning back to main menu, test to see if we should display a custom page.
			
			MultiplayerManager.instance.RefreshStatistics();
			// Any string can arrive here; screens such as LostPoint, KilledServer, NoTeam or
			// Disconnected are entered this way.
			CurrentMenu = MultiplayerManager.instance.ReturnToMenu;
		}
	}
	
	/// <summary>
	/// Checking CurrentMenu stops Update from re-arming the counter on every frame, so
	/// Menu_Loading's countdown can reach zero.
	/// </summary>
	void Update()
	{
		if (MultiplayerManager.instance.LoadGame && CurrentMenu != "Loading")
		{
			NavigateTo("Loading");
			loadingCounter = 2;
		}
	}
	
	/// <summary>
	/// Unity may call this several times per frame, once for each GUI event, so every screen and
	/// the state it changes, such as loadingCounter, runs once per pass, not once per frame.
	/// </summary>
	private void OnGUI()
	{
		GUI.skin = guiSkin;
		
		bool drawHelpButton = true;
		if (CurrentMenu == "Main")
		{
			Menu_Main();
		}
		else if (CurrentMenu == "Lobby")
		{
			Menu_Lobby();
		}
		else if (CurrentMenu == "Host")
		{
			Menu_Host();
		}
		else if (CurrentMenu == "Join")
		{
			Menu_Join();
		}
		else if (CurrentMenu == "Password")
		{
			Menu_Password();
		}
		else if (CurrentMenu == "NoTeam")
		{
			Menu_NoTeam();
		}
		else if (CurrentMenu == "Disconnected")
		{
			Menu_Disconnected();
		}
		else if (CurrentMenu == "Help")
		{
			Menu_Help();
		}
		else if (CurrentMenu == "LostPoint")
		{
			Menu_LostPoint();
		}
		else if (CurrentMenu == "KilledServer")
		{
			Menu_KilledServer();
		}
		else if (CurrentMenu == "Error")
		{
			Menu_Error();
			// Error, DownloadStatistics and Loading hide Help, so nothing on those screens can
			// leave them.
			drawHelpButton = false;
		}
		else if (CurrentMenu == "DownloadStatistics")
		{
			Menu_DownloadStatistics();
			drawHelpButton = false;
		}
		else if (CurrentMenu == "Loading")
		{
			Menu_Loading();
			drawHelpButton = false;
		}
		else if (CurrentMenu == "Training")
		{
			Menu_Training();
		}
		else if (CurrentMenu == "Login")
		{
			Menu_Login();
		}
		
		// Draw toggle fullscreen.
		if (Screen.fullScreen)
		{
			// The Help button runs from Screen.width - 130 to Screen.width - 10; this button ends
			// 10 pixels to its left. On a 1024-wide screen Help starts at x 894 and this one at
			// 764.
			if (GUI.Button(new Rect(Screen.width - 130 - 120 - 10, Screen.height - 40, 120, 30), "Window"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				Screen.fullScreen = false;
			}
		}
		else
		{
			if (GUI.Button(new Rect(Screen.width - 130 - 120 - 10, Screen.height - 40, 120, 30), "Full Screen"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				Screen.fullScreen = true;
			}
		}
		
		// Draw help button.
		if (drawHelpButton)
		{
			if (GUI.Button(new Rect(Screen.width - 130, Screen.height - 40, 120, 30), "Help"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				// Don't go into help menu from help menu.
				if (CurrentMenu != "Help")
				{
					// The guard above keeps "Help" from being saved here, which would leave Back
					// with nowhere else to go.
					PreviousMenuBeforeHelp = CurrentMenu;
					HelpScroll = Vector2.zero;
					NavigateTo("Help");
				}
			}
		}
	}
	
	/// <summary>
	/// Only assigns the key; callers reset scroll positions or request data themselves before or
	/// after calling it.
	/// </summary>
	public void NavigateTo(string nextmenu)
	{
		CurrentMenu = nextmenu;
	}
	
	
	
	
	
	// Main Menu.
	
	public void Menu_Main()
	{
		// Centres the 433×326 backdrop; on a 1024×768 screen left = Round(512 - 216.5) = 296
		// (Mathf.Round takes the even integer at .5) and top = Round(384 - 163) = 221.
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 433f / 2f);
		float top = Mathf.Round(centerheight - 326f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 433f, 326f), MainMenuBackdrop);
		
		// Attribute Points.
		UserStatistics us = MultiplayerManager.instance.userStatistics;
		// Five attribute rows, each 15 pixels below the last; a "+" appears only while unspent
		// points remain and sends its key to SpendAttributePoint.
		int attp = us.attribute_points;
		float currenttop = top + 30f;
		float atttextleft = left + 15f;
		float attnumleft = atttextleft + 100f + 10f;
		// Works out to left + 171: 15 for the name column, 100 + 10 to the level text, then 46
		// more.
		float addbuttonleft = attnumleft + 46f;
		
		GUI.Label(new Rect(atttextleft, currenttop, 100f, 25f), "Water Capacity");
		GUI.Label(new Rect(attnumleft, currenttop, 100f, 25f), "Lvl " + us.att_water_capacity);
		if (attp > 0 && GUI.Button(new Rect(addbuttonleft, currenttop + 3f, 25f, 19f), "+"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			SpendAttributePoint("water_capacity");
		}
		
		currenttop += 15f;
		GUI.Label(new Rect(atttextleft, currenttop, 100f, 25f), "Water Pressure");
		GUI.Label(new Rect(attnumleft, currenttop, 100f, 25f), "Lvl " + us.att_water_pressure);
		if (attp > 0 && GUI.Button(new Rect(addbuttonleft, currenttop + 3f, 25f, 19f), "+"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			SpendAttributePoint("water_pressure");
		}
		
		currenttop += 15f;
		GUI.Label(new Rect(atttextleft, currenttop, 100f, 25f), "Refill Speed");
		GUI.Label(new Rect(attnumleft, currenttop, 100f, 25f), "Lvl " + us.att_refill_speed);
		if (attp > 0 && GUI.Button(new Rect(addbuttonleft, currenttop + 3f, 25f, 19f), "+"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			SpendAttributePoint("refill_speed");
		}
		
		currenttop += 15f;
		GUI.Label(new Rect(atttextleft, currenttop, 100f, 25f), "Jump Height");
		GUI.Label(new Rect(attnumleft, currenttop, 100f, 25f), "Lvl " + us.att_jumpheight);
		if (attp > 0 && GUI.Button(new Rect(addbuttonleft, currenttop + 3f, 25f, 19f), "+"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			SpendAttributePoint("jumpheight");
		}
		
		currenttop += 15f;
		GUI.Label(new Rect(atttextleft, currenttop, 100f, 25f), "Build Money");
		GUI.Label(new Rect(attnumleft, currenttop, 100f, 25f), "Lvl " + us.att_build_money);
		if (attp > 0 && GUI.Button(new Rect(addbuttonleft, currenttop + 3f, 25f, 19f), "+"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			SpendAttributePoint("build_money");
		}
		
		// The count of unspent points, in the large centred style near the bottom of the backdrop.
		GUI.Label(new Rect(attnumleft, top + 291f, 70, 20), attp.ToString(), centeredLargeText);
		
		
		if (GUI.Button(new Rect(left + 25, top + 326 + 5, 120, 30), "Training"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			NavigateTo("Training");
		}
		
		// Guests get a single wide button back to the Login screen in place of Host and Join.
		if (MultiplayerManager.instance.isLoggedIn)
		{
			if (GUI.Button(new Rect(centerwidth - (120/2), top + 326 + 5, 120, 30), "Host Game"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				NavigateTo("Host");
			}
			
			if (GUI.Button(new Rect(left + 453f - 120 - 45, top + 326 + 5, 120, 30), "Join Game"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				NavigateTo("Join");
				JoinGameScroll = Vector2.zero;
				// The host list request is asynchronous; Menu_Join reads whatever has arrived
				// through PollHostList on each pass, and Refresh asks again.
				MasterServer.RequestHostList("CTF");
			}
		}
		else
		{
			if (GUI.Button(new Rect(left + 453f - 120 - 45 - 120, top + 326 + 5, 240, 30), "Log in to play against other people."))
			{
				MultiplayerManager.instance.PlayClickedSound();
				NavigateTo("Login");
			}
		}
	}
	
	
	
	
	
	// Host Game Menu
	
	public void Menu_Host()
	{
		// Centres a 426×322 backdrop; the name, password and player limit edited here persist
		// across visits because they are fields.
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 426f / 2f);
		float top = Mathf.Round(centerheight - 322f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 426f, 322f), HostGameBackdrop);
		
		MatchName = GUI.TextField(new Rect(left + 175, top + 16, 220, 26), MatchName);
		MatchPassword = GUI.PasswordField(new Rect(left + 175, top + 16 + 50, 220, 26), MatchPassword, '*');
		
		GUI.Label(new Rect(left + 175 + 25, top + 16 + 110, 50, 29), MatchMaxPlayers.ToString(), centeredLargeText);
		if (MatchMaxPlayers >= 4 && GUI.Button(new Rect(left + 175, top + 16 + 115, 25, 19), "-"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			MatchMaxPlayers -= 2;
		}
		if (MatchMaxPlayers <= 30 && GUI.Button(new Rect(left + 250, top + 16 + 115, 25, 19), "+"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			MatchMaxPlayers += 2;
		}
		
		if (GUI.Button(new Rect(left + 45, top + 263, 120, 30), "Start Server"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			// This screen does not navigate; the Lobby is entered from OnServerInitialized once
			// the server comes up.
			MultiplayerManager.instance.StartServer(MatchName, MatchPassword, MatchMaxPlayers);
		}
		
		if (GUI.Button(new Rect(left + 433f - 120 - 45, top + 263, 120, 30), "Cancel"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			NavigateTo("Main");
		}
	}
	
	
	
	
	
	// Lobby Menu
	
	public void Menu_Lobby()
	{
		// Same centring as the other screens, lifted 25 pixels so the 475-pixel-tall backdrop plus
		// the bottom-right buttons fit.
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 444f / 2f);
		float top = Mathf.Round(centerheight - 475f / 2f - 25f);
		
		GUI.DrawTexture(new Rect(left, top, 444f, 475f), LobbyBackdrop);
		
		
		// RED TEAM
		GUILayout.BeginArea(new Rect(left + 10, top + 135, 200, 165));
		RedLobbyScroll = GUILayout.BeginScrollView(RedLobbyScroll, false, true, GUILayout.MaxWidth(200));
		// Red team is PlayerTeam 1 in the left list and blue is 2 in the right; players with team
		// 0 appear in neither list.
		foreach (MPPlayer mpp in MultiplayerManager.instance.PlayerList)
		{
			if (mpp.PlayerTeam == 1)
			{
				GUILayout.BeginHorizontal("Box", GUILayout.Width(176));
				if (mpp.PlayerTexture != null)
				{
					GUILayout.Box(mpp.PlayerTexture);
				}
				// The player's level in brackets, in the wrapping top-left lobby style.
				GUILayout.Box(mpp.PlayerName + " (" + mpp.Level + ")", lobbyText);
				GUILayout.EndHorizontal();
			}
		}
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		// BLUE TEAM
		GUILayout.BeginArea(new Rect(left + 234, top + 135, 200, 165));
		BlueLobbyScroll = GUILayout.BeginScrollView(BlueLobbyScroll, false, true, GUILayout.MaxWidth(200));
		foreach (MPPlayer mpp in MultiplayerManager.instance.PlayerList)
		{
			if (mpp.PlayerTeam == 2)
			{
				GUILayout.BeginHorizontal("Box", GUILayout.Width(176));
				if (mpp.PlayerTexture != null)
				{
					GUILayout.Box(mpp.PlayerTexture);
				}
				GUILayout.Box(mpp.PlayerName + " (" + mpp.Level + ")", lobbyText);
				GUILayout.EndHorizontal();
			}
		}
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		// CHAT
		GUILayout.BeginArea(new Rect(left + 10, top + 353, 424, 59));
		ChatLobbyScroll = GUILayout.BeginScrollView(ChatLobbyScroll, false, true, GUILayout.MaxWidth(424));
		foreach (string msg in ChatMessages)
		{
			GUILayout.Box(msg, lobbyText, GUILayout.Width(400));
		}
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		TextChatToSend = GUI.TextField(new Rect(left + 12, top + 412, 360, 30), TextChatToSend);
		// Typed text is cut to 256 characters on each pass, so pasted longer text is truncated.
		if (TextChatToSend.Length > 256)
		{
			TextChatToSend = TextChatToSend.Substring(0, 256);
		}
		
		if (GUI.Button(new Rect(left + 12 + 420 - 58, top + 412, 54, 30), "Send"))
		{
			// An empty box does nothing, not even the click sound.
			if (TextChatToSend.Length > 0)
			{
				MultiplayerManager.instance.PlayClickedSound();
				MultiplayerManager.instance.SendChatMessage(TextChatToSend);
				TextChatToSend = string.Empty;
			}
		}
		
		
		
		// Team 0 means no team, which offers both Join buttons; any other value offers Leave Team.
		int myteam = MultiplayerManager.instance.MyTeam;
		if (myteam == 0)
		{
			if (GUI.Button(new Rect(left + 45, top + 310, 120, 30), "Join Red Team"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				MultiplayerManager.instance.MyTeam = 1;
			}
			if (GUI.Button(new Rect(left + 433f - 120 - 45, top + 310, 120, 30), "Join Blue Team"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				MultiplayerManager.instance.MyTeam = 2;
			}
		}
		else if (GUI.Button(new Rect(centerwidth - 140 / 2, top + 310, 140, 30), "Leave Team"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			MultiplayerManager.instance.MyTeam = 0;
		}
		
		// Only the host sees Start Match, and only once the host has a team and both redPlayers
		// and bluePlayers are non-zero; otherwise a hint label takes its place.
		if (Network.isServer)
		{
			// Start match.
			if (MultiplayerManager.instance.MyTeam == 0)
			{
				GUI.Label(new Rect(left + 45, top + 450, 120, 30), "Join a team.");
			}
			else if (MultiplayerManager.instance.redPlayers == 0 || MultiplayerManager.instance.bluePlayers == 0)
			{
				GUI.Label(new Rect(left + 45, top + 450, 160, 30), "A team may not be empty.");
			}
			else if (GUI.Button(new Rect(left + 45, top + 450, 120, 30), "Start Match"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				// AllBuffered keeps the call for clients that connect later, and oldPrefix++ sends
				// the current value and then increments it, so each start sends a new number.
				MultiplayerManager.instance.networkView.RPC("Client_LoadMultiplayerMap", RPCMode.AllBuffered, MultiplayerManager.instance.oldPrefix++);
				MultiplayerManager.instance.IsMatchStarted = true;
				MultiplayerManager.instance.StartMatchServer();
			}
		}
		if (GUI.Button(new Rect(left + 433f - 120 - 45, top + 450, 120, 30), "Disconnect"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			// Returning to Main is left to OnDisconnectedFromServer.
			Network.Disconnect();
		}
	}
	
	
	
	
	
	// Join Menu
	
	private void Menu_Join()
	{
		// Centres a 436×331 backdrop; the list below is rebuilt from PollHostList on each pass, so
		// it shows new results as they arrive.
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 436 / 2f);
		float top = Mathf.Round(centerheight - 331 / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 436, 331), JoinBackdrop);
		
		GUILayout.BeginArea(new Rect(left + 15, top + 81, 403, 113));
		JoinGameScroll = GUILayout.BeginScrollView(JoinGameScroll, false, true, GUILayout.MaxWidth(403));
		foreach (HostData hostdata in MasterServer.PollHostList())
		{
			// Only hosts whose comment is exactly "Open" are listed.
			if (hostdata.comment != "Open")
				continue;
				
			// With the filter on, password-protected hosts and hosts with connectedPlayers at or
			// above playerLimit are hidden too.
			if (JoinFilterAvaliable && (hostdata.passwordProtected || hostdata.connectedPlayers >= hostdata.playerLimit))
				continue;
				
			GUILayout.BeginHorizontal("Box");
				if (GUILayout.Button(hostdata.gameName, GUILayout.Width(162)))
				{
					// Protected hosts go through the Password screen with this host remembered;
					// others connect at once, and OnConnectedToServer opens the Lobby on success.
					if (hostdata.passwordProtected)
					{
						passwordProtectedMatch = hostdata;
						NavigateTo("Password");
					}
					else
					{
						Network.Connect(hostdata);
					}
				}
				GUILayout.Label(hostdata.passwordProtected ? "Yes" : "No", centeredText, GUILayout.Width(105));
				GUILayout.Label(hostdata.connectedPlayers + "/" + hostdata.playerLimit, centeredText, GUILayout.Width(96));
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		iptemp = GUI.TextField(new Rect(left + 160, top + 217, 150, 30), iptemp);
		if (GUI.Button(new Rect(left + 160 + 150 + 10, top + 217, 100, 30), "Connect"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			// Connects to the typed address on port 19322, the port the Help text says hosting
			// needs.
			Network.Connect(iptemp, 19322);	
		}
		
		if (GUI.Button(new Rect(left + 20, top + 266, 120, 30), "Refresh"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			MasterServer.RequestHostList("CTF");
		}
		
		// One button toggles the filter; its label names the mode a click will switch to.
		if (JoinFilterAvaliable == false)
		{
			if (GUI.Button(new Rect(centerwidth - 120 / 2, top + 266, 120, 30), "Show Avaliable"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				JoinFilterAvaliable = true;
			}
		}
		else
		{
			if (GUI.Button(new Rect(centerwidth - 120 / 2, top + 266, 120, 30), "Show All"))
			{
				MultiplayerManager.instance.PlayClickedSound();
				JoinFilterAvaliable = false;
			}
		}
		
		if (GUI.Button(new Rect(left + 433f - 120 - 20, top + 266, 120, 30), "Back"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			NavigateTo("Main");
		}
	}
	
	
	
	
	
	// Password Menu
	
	private void Menu_Password()
	{
		// Reset things if invalid.
		if (passwordProtectedMatch == null)
		{
			// NavigateTo only sets CurrentMenu, so the rest of this screen still runs on this
			// pass; Join is drawn from the next pass.
			NavigateTo("Join");
		}
		
		
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), PasswordBackdrop);
		
		passwordProtectedMatchPassword = GUI.PasswordField(new Rect(left + 15, top + 16 + 50, 268, 26), passwordProtectedMatchPassword, '*');
		
		if (GUI.Button(new Rect(left + 16, top + 16 + 50 + 38, 120, 30), "Connect"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			// On success OnConnectedToServer moves to the Lobby; this screen does not change menu
			// itself.
			Network.Connect(passwordProtectedMatch, passwordProtectedMatchPassword);
		}
		
		if (GUI.Button(new Rect(left + 298f - 16 - 120, top + 16 + 50 + 38, 120, 30), "Back"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			NavigateTo("Join");
			// Cleared so a later visit with no host chosen falls back to Join through the check at
			// the top.
			passwordProtectedMatch = null;
		}
	}
	
	
	
	
	
	/// <summary>
	/// One of the 298×156 message screens, all laid out the same way, with a single Back to Main.
	/// </summary>
	private void Menu_NoTeam()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), GenericBackdrop);
		
		GUI.Label(new Rect(left + 15, top + 20, 268, 96), "The match began before you were able to select a team.", centeredText);
		
		if (GUI.Button(new Rect(centerwidth - 120 / 2, top + 45 + 66, 120, 30), "Back"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			NavigateTo("Main");
		}
	}
	
	
	
	/// <summary>
	/// Another fixed-message screen, with the same layout and a Back to Main.
	/// </summary>
	private void Menu_Disconnected()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), GenericBackdrop);
		
		GUI.Label(new Rect(left + 15, top + 20, 268, 96), "The server has disconnected.", centeredText);
		
		if (GUI.Button(new Rect(centerwidth - 120 / 2, top + 45 + 66, 120, 30), "Back"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			NavigateTo("Main");
		}
	}
	
	
	
	
	
	private void Menu_Help()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 447f / 2f);
		float top = Mathf.Round(centerheight - 234f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 447, 234), GenericBackdrop);
		
		float helpEntryWidth = 397;
		
		GUILayout.BeginArea(new Rect(left + 15, top + 15, 427, 169));
		HelpScroll = GUILayout.BeginScrollView(HelpScroll, false, true, GUILayout.MaxWidth(helpEntryWidth + 25));
		GUILayout.Box("Objective:", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Find and steal the other team's flag from across the river and return it to your base.", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Upon winning a match you will earn a point. Fill up your points bar to be upgraded to the next level, which will earn you attribute points that you can spend to upgrade your character!", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("It is better to lose a match than to leave early. Quitting a match in progress will subtract a random attribute point from your character.", lobbyText, GUILayout.Width(helpEntryWidth));
		
		GUILayout.Box("Training:", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Training provides you with the opportunity to play against computer bots, so that you may learn the basics of the gameplay before you play against real people.", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Wins in training mode are not recorded, and there is also no punishment for forfeiting a training match.", lobbyText, GUILayout.Width(helpEntryWidth));
		
		GUILayout.Box("Controls:", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Use the scroll wheel (or [Q] and [E]) to change your watergun's pressure.", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Left click to shoot your watergun. Walk through water to refill your gun.", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Run over a flag to pick it up. Right click or press [ALT] to drop the flag.", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Press [ESCAPE] to access the menu while playing.", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Use [W][A][S][D] to move and [SPACE] to jump.", lobbyText, GUILayout.Width(helpEntryWidth));
		
		GUILayout.Box("Hosting a game:", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("Hosting a game requires access to port 19322.", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("There needs to be at least one player on either end to start a match.", lobbyText, GUILayout.Width(helpEntryWidth));
		
		GUILayout.Box("Credits:", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.Box("A big thank you to Unity and the Asset Store that made this game possible, and the amazing sound effects on SoundBible.com and FreeSFX.co.uk.", lobbyText, GUILayout.Width(helpEntryWidth));
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		if (GUI.Button(new Rect(centerwidth - 120 / 2, top + 234 - 15 - 30, 120, 30), "Back"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			NavigateTo(PreviousMenuBeforeHelp);
		}
	}
	
	
	
	
	
	/// <summary>
	/// Fixed message about the removed attribute point, with a Back to Main.
	/// </summary>
	public void Menu_LostPoint()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), GenericBackdrop);
		
		GUI.Label(new Rect(left + 15, top + 20, 268, 96), "It is bad sportsmanship to leave a game in progress. A random attribute point has been removed from your character.", centeredText);
		
		if (GUI.Button(new Rect(centerwidth - 120 / 2, top + 45 + 66, 120, 30), "Back"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			NavigateTo("Main");
		}
	}
	
	
	
	
	
	public void Menu_KilledServer()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), GenericBackdrop);
		
		GUI.Label(new Rect(left + 15, top + 20, 268, 96), "You killed the match and kicked everyone off of it.", centeredText);
		
		if (GUI.Button(new Rect(centerwidth - 120 / 2, top + 45 + 66, 120, 30), "Back"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			// Statistics are refreshed before Main is shown so its attribute levels and points are
			// current.
			MultiplayerManager.instance.RefreshStatistics();
			NavigateTo("Main");
		}
	}
	
	
	
	
	
	/// <summary>
	/// The message shown by Menu_Error; that screen has no button and OnGUI hides Help there, so it
	/// stays until code elsewhere changes CurrentMenu.
	/// </summary>
	public string error = string.Empty;
	public void Menu_Error()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), GenericBackdrop);
		
		GUI.Label(new Rect(left + 15, top + 20, 268, 96), error, centeredText);
	}
	
	
	
	
	
	/// <summary>
	/// Shown by the Facebook button while MultiplayerManager.Login runs; it has no button of its
	/// own.
	/// </summary>
	public void Menu_DownloadStatistics()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), GenericBackdrop);
		
		GUI.Label(new Rect(left + 15, top + 20, 268, 96), "Downloading statistics...", centeredText);
	}
	
	
	
	
	
	private void Menu_Loading()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), GenericBackdrop);
		
		GUI.Label(new Rect(left + 15, top + 20, 268, 96), "Loading...", centeredText);
		
		// Trace: Update sets 2, the first pass draws the label and drops it to 1, the second drops
		// it to 0 and calls LoadLevel("ForestScene"). At 0 nothing further happens, so the scene
		// is loaded once per arming.
		if (loadingCounter > 0)
		{
			loadingCounter--;
			if (loadingCounter <= 0)
			{
				Application.LoadLevel("ForestScene");
			}
		}
	}
	
	
	
	
	
	
	private void Menu_Training()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), GenericBackdrop);
		
		// Bots plus the player, split evenly: the default 11 gives (11 + 1) / 2 = 6, shown as "6
		// vs 6"; the bot count is always odd, so the total is even.
		string matchplayers = ((singlePlayerBots + 1) / 2).ToString();
		GUI.Label(new Rect(left + 15, top + 15, 268, 96), "Bots:\n" + singlePlayerBots.ToString() + " (" + matchplayers + " vs " + matchplayers + ")\nAdding too many bots may slow down your PC. Training does not count toward wins.", centeredText);
		
		// Bounds keep the count between 1 and 31 in steps of 2.
		if (singlePlayerBots >= 3 && GUI.Button(new Rect(left + 80, top + 45, 25, 19), "-"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			singlePlayerBots -= 2;
		}
		if (singlePlayerBots <= 29 && GUI.Button(new Rect(left + 298f - 25 - 80, top + 45, 25, 19), "+"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			singlePlayerBots += 2;
		}
		
		if (GUI.Button(new Rect(left + 15, top + 110, 120, 30), "Start Training"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			// Passes the bots plus you, for example 12 for the default 11.
			MultiplayerManager.instance.StartSinglePlayer(singlePlayerBots + 1);
		}
		
		if (GUI.Button(new Rect(left + 298f - 15 - 120, top + 110, 120, 30), "Cancel"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			NavigateTo("Main");
		}
	}
	
	
	
	
	
	private void Menu_Login()
	{
		float centerwidth = Screen.width / 2f;
		float centerheight = Screen.height / 2f;
		
		float left = Mathf.Round(centerwidth - 298f / 2f);
		float top = Mathf.Round(centerheight - 156f / 2f);
		
		GUI.DrawTexture(new Rect(left, top, 298, 156), GenericBackdrop);
		
		GUI.Label(new Rect(left + 15, top + 15, 268, 20), "Login", centeredText);
		
		if (GUI.Button(new Rect(centerwidth - 120 / 2, top + 25 + 33, 120, 30), "Facebook"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			// Navigation comes first, so the Downloading screen is showing while Login works.
			NavigateTo("DownloadStatistics");
			MultiplayerManager.instance.Login();
		}
		
		if (GUI.Button(new Rect(centerwidth - 120 / 2, top + 25 + 33 + 30 + 17, 120, 30), "Play as Guest"))
		{
			MultiplayerManager.instance.PlayClickedSound();
			// Guests skip login, so isLoggedIn is not set here and Main shows the login prompt
			// instead of Host and Join.
			NavigateTo("Main");
		}
	}
	
	
	
	
	
	/// <summary>
	/// Unity message after this instance starts a server; it opens a fresh lobby with empty chat,
	/// reset scrolling and an empty chat box.
	/// </summary>
	private void OnServerInitialized()
	{
		NavigateTo("Lobby");
		ChatMessages.Clear();
		BlueLobbyScroll = Vector2.zero;
		RedLobbyScroll = Vector2.zero;
		ChatLobbyScroll = Vector2.zero;
		TextChatToSend = string.Empty;
	}
	
	/// <summary>
	/// Unity message after a client connection succeeds; it resets the lobby just as
	/// OnServerInitialized does.
	/// </summary>
	private void OnConnectedToServer()
	{
		NavigateTo("Lobby");
		ChatMessages.Clear();
		BlueLobbyScroll = Vector2.zero;
		RedLobbyScroll = Vector2.zero;
		ChatLobbyScroll = Vector2.zero;
		TextChatToSend = string.Empty;
	}
	
	/// <summary>
	/// Any disconnect, including one chosen from the Lobby, lands on Main with the chat emptied.
	/// </summary>
	private void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		ChatMessages.Clear();
		NavigateTo("Main");
	}
	
	private void SpendAttributePoint(string att)
	{
		// Passes the attribute key from Menu_Main, such as "water_capacity", to the manager, which
		// does the spending.
		MultiplayerManager.instance.SpendAttributePoint(att);
	}
	
	public void AddChatMessage(string msg)
	{
		ChatMessages.Add(msg);
		// Setting y to infinity makes the chat scroll view clamp to its bottom on the next draw,
		// so the newest message is visible.
		ChatLobbyScroll.y = float.PositiveInfinity;
	}
}
