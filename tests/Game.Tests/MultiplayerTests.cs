/*
 * Runs networked matches between this test's engine, driven by Play.Run, and a child Runner
 * process whose whole script is written to its standard input at once. A fresh Service is started
 * for each test and read back afterwards through its indexer to check stored wins and attributes.
 * Printed advances this peer's frames while polling the child's captured output, so both peers
 * keep running while one waits on the other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using GameService;
using Runner;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Two runs of the game on this machine, as the README starts them: this test is one peer, a
	/// child runner fed a script is the other; both reach the game service stand-in by http_proxy.
	/// </summary>
	public class MultiplayerTests : IDisposable
	{
		readonly Service service;
		readonly string proxy;
		Process other;
		/// <summary>
		/// Filled from the child's output thread and read by Printed, both under a lock on it.
		/// </summary>
		readonly StringBuilder printed = new StringBuilder();

		public MultiplayerTests()
		{
			service = new Service(Path.Combine(AppContext.BaseDirectory, "users.json"));
			proxy = "http://127.0.0.1:" + service.Start(0);
			Environment.SetEnvironmentVariable("http_proxy", proxy);
			Host.Start();
		}

		public void Dispose()
		{
			Network.Disconnect();
			if (other != null && !other.HasExited) other.Kill();
			service.Stop();
		}

		/// <summary>Starts the other runner with its script; it signs in before this peer does.</summary>
		void StartOther(params string[] script)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Runner.dll"))
			{
				RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
			};
			start.Environment["http_proxy"] = proxy;
			other = Process.Start(start);
			other.OutputDataReceived += (s, e) => { lock (printed) printed.AppendLine(e.Data); };
			other.BeginOutputReadLine();
			// Every script is prefixed with signing in and waiting up to 5000 for Host Game, and a
			// final wait 1000 lets the child keep playing once its script is done; closing
			// standard input then ends what it reads.
			foreach (string line in new[] { "click Facebook", "until \"Host Game\" 5000" }.Concat(script)) other.StandardInput.WriteLine(line);
			other.StandardInput.WriteLine("wait 1000");
			other.StandardInput.Close();
			// Blocks until the child prints that it reached Host Game, failing after 60 s.
			Assert.True(Printed("found Host Game"));
		}

		/// <summary>Runs this peer's frames until the other runner has printed text (at most 60 s).</summary>
		bool Printed(string text)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (clock.ElapsedMilliseconds < 60000)
			{
				lock (printed) if (printed.ToString().Contains(text)) return true;
				// Each pass runs one frame of this peer and sleeps 1 ms, so this peer keeps
				// playing while the child's output is awaited.
				Play.Run("wait 1");
				System.Threading.Thread.Sleep(1);
			}
			return false;
		}

		/// <summary>
		/// Waits in this peer for the text, up to 60000, and returns the printed output, whose
		/// found line tells whether it appeared.
		/// </summary>
		string Until(string text) { return Play.Run("until \"" + text + "\" 60000"); }

		void SignIn() { Assert.Contains("found Join Game", Play.Run("click Facebook", "until \"Join Game\" 5000")); }

		[Fact]
		public void HostingOpensTheLobbyAndListsTheMatch()
		{
			SignIn();
			Play.Run("click Host Game", "type 1 Friday Match", "type 2 secret");
			// Sixteen - clicks bottom out the player limit at 2 and hide -; one + then gives 4, so
			// the limit steps by 2, and the lobby and host list show 2 per team and 4 in all.
			for (int i = 0; i < 16; i++) Play.Run("click -");
			string host = Play.Screen();
			Assert.Contains("field: Friday Match\nfield: ******\nlabel: 2\n", host);
			Assert.DoesNotContain("button: -", host);
			Play.Run("click +");
			string lobby = Play.Run("click Start Server", "screen");
			Assert.Contains("texture: LobbyBackdrop", lobby);
			// The first account to sign in appears as Alice Rivers; in tests where the child signs
			// in first, this peer is Bob Brook.
			Assert.Contains("box: Alice Rivers has joined the game. Red: 0/2 Blue: 0/2 None: 1 Total: 1/4", lobby);
			Assert.Contains("label: Join a team.", lobby);
			MasterServer.RequestHostList("CTF");
			HostData listed = MasterServer.PollHostList().Single(h => h.gameName == "Friday Match");
			Assert.True(listed.passwordProtected);
			Assert.Equal("Open", listed.comment);
			Assert.Equal(4, listed.playerLimit);
		}

		[Fact]
		public void JoiningListsOpenMatchesAndAsksForThePassword()
		{
			StartOther("click Host Game", "type 1 Friday Match", "type 2 secret", "click Start Server", "until \"Join a team.\" 60000", "until \"Bob Brook has joined\" 60000");
			Assert.True(Printed("found Join a team."));
			SignIn();
			string list = Play.Run("click Join Game", "click Refresh", "screen");
			// The hosted row shows the password flag as Yes and 1 of the default 32 players; Show
			// Avaliable hides it and Show All brings it back.
			Assert.Contains("button: Friday Match\nlabel: Yes\nlabel: 1/32", list);
			Assert.DoesNotContain("Friday Match", Play.Run("click Show Avaliable", "screen"));
			Assert.Contains("texture: PasswordBackdrop", Play.Run("click Show All", "click Friday Match", "screen"));
			Play.Run("type 1 wrong", "click Connect", "wait 50");
			Assert.False(Network.isClient);
			string lobby = Play.Run("type 1 secret", "click Connect", "until \"Bob Brook has joined the game\"", "screen");
			Assert.Contains("texture: LobbyBackdrop", lobby);
			Assert.Contains("found Bob Brook has joined the game", lobby);
			Assert.True(Printed("found Bob Brook has joined"));
			Assert.Equal(2, MultiplayerManager.instance.PlayerList.Count);
		}

		[Fact]
		public void TheLobbyMovesPlayersBetweenTeamsAndCarriesChat()
		{
			SignIn();
			Assert.Contains("label: Join a team.", Play.Run("click Host Game", "click Start Server", "screen"));
			StartOther("click Join Game", "type 1 127.0.0.1", "click Connect", "until \"Join Red Team\" 60000",
				"until \"Alice Rivers has joined the blue team\" 60000", "click Join Red Team", "type 1 hello blue", "click Send",
				"until \"Alice Rivers has left their team.\" 60000", "screen", "click Disconnect");
			Until("Bob Brook has joined the game");
			Assert.Contains("label: A team may not be empty.", Play.Run("click Join Blue Team", "screen"));
			Assert.Contains("found", Until("Bob Brook: hello blue"));
			string lobby = Play.Screen();
			// The lobby lists each player with its team number, Bob on 1 and Alice on 2, with 16
			// per team out of 32.
			Assert.Contains("box: Bob Brook (1)\nbox: Alice Rivers (2)\n", lobby);
			Assert.Contains("box: Bob Brook has joined the red team. Red: 1/16 Blue: 1/16 None: 0 Total: 2/32", lobby);
			Assert.Contains("button: Start Match", lobby);
			// An empty chat line sent here must not appear 20 frames later.
			Play.Run("type 1 ", "click Send", "wait 20");
			Assert.DoesNotContain("box: Alice Rivers: \n", Play.Screen());
			Assert.Contains("label: Join a team.", Play.Run("click Leave Team", "screen"));
			Assert.True(Printed("box: Bob Brook: hello blue"));
			Assert.True(Printed("box: Alice Rivers has left their team."));
			Assert.Contains("found", Until("Bob Brook has left the game."));
			Assert.Single(MultiplayerManager.instance.PlayerList);
		}

		[Fact]
		public void AMatchIsPlayedOnTheSameMapAndTheWinIsRecorded()
		{
			StartOther("click Host Game", "click Start Server", "until \"Join a team.\" 60000", "until \"Bob Brook has joined the game\" 60000", "click Join Red Team",
				"until \"Red: 1/16 Blue: 1/16\" 60000", "click Start Match", "until \"Red Flag\" 60000", "wait 300", "axis Vertical 1",
				"wait 100", "axis Vertical 0", "until \"Red Flag: \" 60000", "wait 5", "screen", "until \"Your team lost!\" 60000");
			Assert.True(Printed("found Join a team."));
			SignIn();
			Play.Run("click Join Game", "type 1 127.0.0.1", "click Connect", "until \"Join Blue Team\"", "click Join Blue Team");
			Assert.Contains("found Red Flag", Until("Red Flag"));
			Play.Run("wait 200");
			PlayerController me = Play.Me, host = Play.Players().First(p => p.Team == 1);
			Assert.Equal(2, me.Team);
			Vector3 seen = host.position;
			// The child hosts on red and walks forward for 100 frames after 300; this peer, on
			// blue, must see that move of at least 5 units within 3000 frames.
			for (int i = 0; i < 3000 && Play.Flat(host.position, seen) < 5; i++) Play.Run("wait 1");
			Assert.True(Play.Flat(host.position, seen) >= 5);

			Flag red = MyTerrain.instance.RedFlag;
			Play.Approach(me, red.transform.position, 1);
			for (int i = 0; i < 3000 && me.HoldingFlag != red; i++) Play.Run("wait 1");
			Assert.Equal(red, me.HoldingFlag);
			Play.Run("wait 10");
			// The host's HUD must show the red flag's distance as this peer's RedFlagDist rounded
			// to whole feet, so both peers agree on where the carried flag is.
			Assert.True(Printed("label: Red Flag: " + Mathf.RoundToInt(MyTerrain.instance.RedFlagDist) + " ft"));
			Play.Approach(me, MyTerrain.instance.BlueBase.transform.position, 1);
			Assert.Contains("found Congratulations. Your team won!", Until("Congratulations. Your team won!"));
			Assert.True(Printed("found Your team lost!"));
			Until("1/2");
			// The win is stored for this peer's account 1002, which now has 1; the child's account
			// 1001 is expected at 3.
			Assert.Equal(1, service["1002"].wins);
			Assert.Equal(3, service["1001"].wins);
		}

		[Fact]
		public void LeavingAMatchIsPunishedAndEndingItSendsEveryoneHome()
		{
			StartOther("click Host Game", "click Start Server", "until \"Join a team.\" 60000", "until \"Bob Brook has joined the game\" 60000", "click Join Red Team",
				"until \"Red: 1/16 Blue: 1/16\" 60000", "click Start Match", "until \"All opponents have disconnected.\" 60000", "screen");
			Assert.True(Printed("found Join a team."));
			SignIn();
			Play.Run("click Join Game", "type 1 127.0.0.1", "click Connect", "until \"Join Blue Team\"", "click Join Blue Team");
			Until("Red Flag");
			Assert.Contains("button: Disconnect", Play.Run("wait 50", "press ToggleMenu", "screen"));
			Assert.Contains("It is bad sportsmanship to leave a game in progress.", Play.Run("click Disconnect", "screen"));
			Assert.True(Printed("label: All opponents have disconnected."));
			User bob = service["1002"];
			// The leaver's attribute is polled up to 500 times 10 ms, 5 s, until it falls from 1
			// to 0.
			for (int i = 0; i < 500 && bob.att_water_capacity == 1; i++) System.Threading.Thread.Sleep(10);
			Assert.Equal(0, bob.att_water_capacity);
		}

		[Fact]
		public void WhenTheHostEndsTheMatchTheClientIsToldTheServerDisconnected()
		{
			StartOther("click Host Game", "click Start Server", "until \"Join a team.\" 60000", "until \"Bob Brook has joined the game\" 60000", "click Join Red Team",
				"until \"Red: 1/16 Blue: 1/16\" 60000", "click Start Match", "until \"Red Flag\" 60000", "wait 200", "press ToggleMenu",
				"click End Match", "screen");
			Assert.True(Printed("found Join a team."));
			SignIn();
			Play.Run("click Join Game", "type 1 127.0.0.1", "click Connect", "until \"Join Blue Team\"", "click Join Blue Team");
			Until("Red Flag");
			Assert.Contains("found The server has disconnected.", Until("The server has disconnected."));
			Assert.True(Printed("label: You killed the match and kicked everyone off of it."));
		}
	}
}
