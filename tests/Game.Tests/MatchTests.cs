/*
 * Plays training matches against bots and checks both the text the runner's screen command prints
 * and the live game objects behind it. Most tests build the match with Play.Training on a fixed
 * seed and bot count, then steer the local player with Play.Run input lines or by setting
 * positions directly. WalkInto freezes the bots and walks the player toward a point until a
 * condition holds, and WinAsRed chains two such walks into a capture that the victory camera test
 * starts from.
 */
using System.Linq;
using Runner;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>A training match in ForestScene, played through the runner.</summary>
	public class MatchTests
	{
		/// <summary>
		/// Menu clicks instead of Play.Training let the Loading label be seen; the default 11 bots
		/// plus the local player make the 6 against 6 counted below.
		/// </summary>
		[Fact]
		public void StartTrainingBuildsTheMapAndSpawnsEvenTeams()
		{
			Host.Start();
			Assert.Contains("label: Loading...", Play.Run("click Play as Guest", "click Training", "click Start Training", "screen"));
			string hud = Play.Run("until \"Red Flag\" 20", "screen");
			Assert.Equal("ForestScene", Application.loadedLevelName);
			Assert.Contains("label: Red Flag: On Base\nlabel: Blue Flag: On Base", hud);
			Assert.Contains("Find and steal the blue flag from across the river and return it to our base.", hud);
			Assert.Contains("texture: WaterBarFilled", hud);
			Assert.Contains("texture: WaterPressure", hud);
			PlayerController[] players = Play.Players();
			Assert.Equal(6, players.Count(p => p.Team == 1));
			Assert.Equal(6, players.Count(p => p.Team == 2));
			foreach (PlayerController p in players)
			{
				Base home = p.Team == 1 ? MyTerrain.instance.RedBase : MyTerrain.instance.BlueBase;
				// Each player starts about 15 units across the ground from its own base, team 1 at
				// the red one and team 2 at the blue.
				Assert.InRange(Play.Flat(p.position, home.transform.position), 14.9f, 15.1f);
			}
		}

		/// <summary>
		/// Seed 1234 twice must give the same red base and terrain height at one sample point; seed
		/// 4321 must move the red base.
		/// </summary>
		[Fact]
		public void TheSameSeedGivesTheSameMap()
		{
			Play.Training(1234, 5);
			Vector3 red = MyTerrain.instance.RedBase.transform.position;
			float height = Terrain.activeTerrain.terrainData.GetInterpolatedHeight(0.3f, 0.6f);
			Play.Training(1234, 5);
			Assert.Equal(red, MyTerrain.instance.RedBase.transform.position);
			Assert.Equal(height, Terrain.activeTerrain.terrainData.GetInterpolatedHeight(0.3f, 0.6f));
			Play.Training(4321, 5);
			Assert.NotEqual(red, MyTerrain.instance.RedBase.transform.position);
		}

		[Fact]
		public void YouWalkJumpAndShoot()
		{
			Play.Training(7, 5);
			PlayerController me = Play.Me;
			Vector3 start = me.position, facing = me.transform.forward;
			Play.Run("axis Vertical 1", "wait 25", "axis Vertical 0");
			Vector3 walked = me.position - start;
			// Only the horizontal part along the starting facing counts: 25 frames forward must
			// cover 3 to 5 units.
			Assert.InRange(Vector3.Dot(new Vector3(walked.x, 0, walked.z), facing), 3f, 5f);
			int sounds = me.audio.oneShots;
			Play.Run("wait 5");
			float ground = me.position.y;
			Play.Run("press Jump", "wait 5");
			Assert.True(me.fpsController.isJumping);
			Assert.InRange(me.position.y - ground, 0.3f, 1f);
			Assert.Equal(sounds + 1, me.audio.oneShots);
			float water = me.WaterInGun;
			SquirtManager squirts = GameObject.Find("Squirt Manager").GetComponent<SquirtManager>();
			Play.Run("hold Fire1", "wait 10");
			Assert.True(squirts.Squirts.Count >= 9);
			Assert.True(me.LocalWeapon.audio.isPlaying);
			Assert.True(me.WaterInGun < water);
			Assert.Contains("texture: WaterBarEmpty", Play.Run("release Fire1", "screen"));
			// A yaw of 359 makes this turn cross 360, yet the velocity must read 150 to one
			// decimal for a 0.2 mouse input.
			me.rotation = new Vector2(359, 0);
			Play.Run("axis Mouse X 0.2", "wait 2", "axis Mouse X 0");
			Assert.Equal(150f, me.RotationVelocity.x, 1);
		}

		[Fact]
		public void PressureStaysBetweenFiveAndTheMaximum()
		{
			Play.Training(7, 5);
			PlayerController me = Play.Me;
			Play.Run("axis WaterPressure 1", "wait 3", "axis WaterPressure 0");
			Assert.Equal(me.WaterGunMaxPressure, me.WaterGunPressure);
			// Each frame of the decrease or increase button moves pressure by 1: 5 frames take 5
			// off the maximum, and 2 frames up from the floor of 5 give 7.
			Play.Run("hold DecreaseWaterPressure", "wait 5", "release DecreaseWaterPressure");
			Assert.Equal(me.WaterGunMaxPressure - 5, me.WaterGunPressure);
			Play.Run("axis WaterPressure -1", "wait 4", "axis WaterPressure 0");
			Assert.Equal(5f, me.WaterGunPressure);
			Play.Run("hold IncreaseWaterPressure", "wait 2", "release IncreaseWaterPressure");
			Assert.Equal(7f, me.WaterGunPressure);
		}

		[Fact]
		public void WaterEmptiesWhileShootingAndRefillsInTheRiver()
		{
			Play.Training(7, 5);
			PlayerController me = Play.Me;
			me.WaterInGun = 0.01f;
			Play.Run("hold Fire1", "wait 3");
			Assert.Equal(0f, me.WaterInGun);
			Assert.Equal(0f, me.ShootingAmount);
			Play.Run("release Fire1", "wait 10");
			Assert.Equal(0f, me.WaterInGun);
			// Fifty frames at z 500 and height 3 must refill the empty gun to between 8 and 10.
			me.position = new Vector3(me.position.x, 3, 500);
			Play.Run("wait 50");
			Assert.InRange(me.WaterInGun, 8f, 10f);
		}

		[Fact]
		public void ASquirtKnocksAnEnemyBackAndMakesItDropTheFlag()
		{
			Play.Training(7, 5);
			PlayerController me = Play.Me;
			PlayerController bot = Play.Players().First(p => p.Team == 2);
			// In a five-fewer match the only bot is on team 2; stopping it leaves squirts as the
			// only thing moving it, and GrabFlag(1) hands it the red flag.
			bot.playerManager.Bot.enabled = false;
			bot.fpsController.BotDir = Vector2.zero;
			bot.GrabFlag(1);
			Play.Approach(me, bot.position, 3);
			Play.Run("wait 30");
			Vector3 before = bot.position;
			Play.Run("hold Fire1", "wait 10", "release Fire1");
			Assert.Null(bot.HoldingFlag);
			Assert.Equal(0, MyTerrain.instance.RedFlag.BeingHeld);
			// Knockback is measured along the shooter's facing, so the bot must be pushed away
			// from the player.
			Assert.True(Vector3.Dot(bot.position - before, me.transform.forward) > 0.1f);
		}

		/// <summary>You walk from 8 units short of the target towards it until done, at most 3 s.</summary>
		static bool WalkInto(Vector3 target, System.Func<bool> done)
		{
			foreach (PlayerController bot in Play.Players().Where(p => p.IsBot))
			{
				bot.playerManager.Bot.enabled = false;
				bot.fpsController.BotDir = Vector2.zero;
			}
			Play.Approach(Play.Me, target, 8);
			Play.Run("axis Vertical 1");
			for (int i = 0; i < 150 && !done(); i++) Play.Run("wait 1");
			Play.Run("axis Vertical 0");
			// Tested again after the axis is released, so a condition met on the 150th frame still
			// counts.
			return done();
		}

		/// <summary>You take the blue flag and carry it into the red base.</summary>
		static void WinAsRed()
		{
			Play.Training(7, 5);
			Flag blue = MyTerrain.instance.BlueFlag;
			Assert.True(WalkInto(blue.transform.position, () => Play.Me.HoldingFlag == blue));
			Assert.True(WalkInto(MyTerrain.instance.RedBase.transform.position, () => MyTerrain.instance.teamWon != 0));
		}

		[Fact]
		public void FlagsArePickedUpDroppedAndCarriedHomeToWin()
		{
			Play.Training(7, 5);
			Flag blue = MyTerrain.instance.BlueFlag;
			Assert.True(WalkInto(blue.transform.position, () => Play.Me.HoldingFlag == blue));
			Assert.Equal(1, blue.BeingHeld);
			string hud = Play.Run("wait 1", "screen");
			Assert.Matches("label: Blue Flag: [0-9]+ ft", hud);
			Assert.Contains("texture: RedFace", hud);
			Play.Run("press Fire2");
			Assert.Null(Play.Me.HoldingFlag);
			Assert.Equal(0, blue.BeingHeld);
			Assert.False(blue.IsDocked);
			Play.Run("wait 60");
			Assert.True(WalkInto(MyTerrain.instance.BlueFlag.transform.position, () => Play.Me.HoldingFlag == blue));
			// Carrying the blue flag into the red base wins for team 1, shows the congratulation
			// line and starts the red fireworks.
			Assert.True(WalkInto(MyTerrain.instance.RedBase.transform.position, () => MyTerrain.instance.teamWon == 1));
			Assert.Contains("Congratulations. Your team won!", Play.Run("wait 1", "screen"));
			Assert.True(MyTerrain.instance.RedBase.Fireworks.Play);
		}

		[Fact]
		public void TheVictoryCameraOrbitsTheWinnersBase()
		{
			WinAsRed();
			Play.Run("wait 100");
			Vector3 camera = Play.Me.GetComponent<MouseLook>().Camera.transform.position;
			// A hundred frames after the win the camera sits 17.4 units across the ground from the
			// red base, to one decimal.
			Assert.Equal(17.4f, Play.Flat(camera, MyTerrain.instance.RedBase.transform.position), 1);
		}

		[Fact]
		public void OnlyALooseOwnFlagCanBeTakenAndCarriedHome()
		{
			Play.Training(7, 5);
			Flag red = MyTerrain.instance.RedFlag;
			// The own flag on its base cannot be taken, so this walk times out; moved 40 units it
			// is loose and its label shows a distance in feet.
			Assert.False(WalkInto(red.transform.position, () => Play.Me.HoldingFlag != null));
			red.SetPosition(red.transform.position + new Vector3(40, 0, 0));
			Assert.Matches("label: Red Flag: [0-9]+ ft", Play.Run("wait 1", "screen"));
			Assert.True(WalkInto(red.transform.position, () => Play.Me.HoldingFlag == red));
			Assert.True(WalkInto(MyTerrain.instance.RedBase.transform.position, () => red.IsDocked));
			Assert.Null(Play.Me.HoldingFlag);
			Assert.Contains("label: Red Flag: On Base", Play.Run("wait 1", "screen"));
			Assert.Equal(0, MyTerrain.instance.teamWon);
		}

		[Fact]
		public void TheFlagClothStaysOnAMovedFlag()
		{
			Play.Training(7, 5);
			Flag red = MyTerrain.instance.RedFlag;
			Vector3 local = red.FlagCloth.transform.localPosition;
			red.SetPosition(red.transform.position + new Vector3(50, 0, 30));
			Play.Run("wait 2");
			// The cloth's local offset must be unchanged two frames after the move, keeping it
			// within 1 unit of the flag across the ground.
			Assert.Equal(local, red.FlagCloth.transform.localPosition);
			Assert.True(Play.Flat(red.FlagCloth.transform.position, red.transform.position) < 1);
		}

		[Fact]
		public void BotsTakePathsWalkJumpAndShootEnemiesInView()
		{
			// Four fewer clicks leave 3 bots, 2 against 2: one red bot beside the player and two
			// blue.
			Play.Training(7, 4);
			PlayerController[] bots = Play.Players().Where(p => p.IsBot).ToArray();
			bool jumped = false;
			for (int i = 0; i < 100; i++)
			{
				Play.Run("wait 1");
				jumped |= bots.Any(b => b.fpsController.isJumping);
			}
			Assert.True(jumped);
			Assert.All(bots, b => Assert.True(b.playerManager.Bot.path.vectorPath.Count >= 2));
			Assert.Contains(bots, b => Play.Flat(b.position, b.playerManager.Bot.SpawnPoint) > 5);
			PlayerController enemy = bots.First(b => b.Team == 2);
			// Placed 10 units from a blue bot and facing it, the player must draw a team 2 squirt
			// within 5 frames.
			Play.Approach(Play.Me, enemy.position, 10);
			Play.Run("wait 5");
			Assert.Contains(GameObject.Find("Squirt Manager").GetComponent<SquirtManager>().Squirts, s => s.Particle.Team == 2);
		}

		[Fact]
		public void BotsLookForALooseFlagAwayFromWhereTheyStand()
		{
			Play.Training(7, 5);
			PlayerController bot = Play.Players().First(p => p.IsBot);
			BotMind mind = bot.playerManager.Bot;
			Flag red = MyTerrain.instance.RedFlag, blue = MyTerrain.instance.BlueFlag;
			red.SetPosition(red.transform.position + new Vector3(40, 0, 0));
			// An attacker chasing their flag, then a defender searching for ours from near their base.
			foreach (bool opposing in new[] { true, false })
			{
				if (!opposing)
				{
					blue.SetPosition(blue.transform.position + new Vector3(40, 0, 0));
					bot.position = MyTerrain.instance.RedBase.transform.position + new Vector3(-30, 1, 0);
				}
				Play.Run("wait 1");
				// The mind is restarted for team 2 before Opposing and Switcher are set, and the
				// path is read a frame later; its end must lie over 100 units from the bot.
				mind.StartMatch(2, bot.gameObject);
				mind.Opposing = opposing;
				mind.Switcher = false;
				Play.Run("wait 1");
				Assert.True(Play.Flat(mind.path.vectorPath.Last(), bot.position) > 100);
			}
		}

		[Fact]
		public void BotsAloneEndTheMatchInAWinAndStop()
		{
			// Seed 10 with 3 bots is left to the bots; the player's red team loses, so teamWon is
			// 2 and the blue fireworks play.
			Play.Training(10, 4);
			Assert.Contains("found Your team lost!", Play.Run("until \"Your team lost!\" 20000"));
			Assert.Equal(2, MyTerrain.instance.teamWon);
			Assert.True(MyTerrain.instance.BlueBase.Fireworks.Play);
			PlayerController bot = Play.Players().First(p => p.IsBot);
			Vector3 stopped = bot.position;
			Play.Run("wait 50");
			// Afterwards a bot must not move even a hundredth of a unit across the ground in 50
			// frames.
			Assert.Equal(0f, Play.Flat(stopped, bot.position), 2);
		}

		[Fact]
		public void TheInGameMenuResumesTogglesAndEndsTheMatch()
		{
			Play.Training(7, 5);
			string menu = Play.Run("press ToggleMenu", "screen");
			Assert.Contains("button: Resume\nbutton: Full Screen\nbutton: End Match", menu);
			Vector3 still = Play.Me.position;
			Play.Run("axis Vertical 1", "wait 20", "axis Vertical 0");
			// With the menu open, 20 frames of forward input must leave the player where it stood.
			Assert.Equal(0f, Play.Flat(still, Play.Me.position), 2);
			Assert.DoesNotContain("button: Resume", Play.Run("click Resume", "screen"));
			Assert.True(Screen.lockCursor);
			Assert.Contains("button: Window", Play.Run("press ToggleMenu", "click Full Screen", "screen"));
			Play.Run("click End Match");
			Assert.Equal("menu", Application.loadedLevelName);
			Assert.True(MyTerrain.instance == null);
			// End Match loads the menu scene, clears MyTerrain.instance and unlocks the cursor
			// that Resume locked.
			Assert.False(Screen.lockCursor);
		}

		[Fact]
		public void SceneHelpersPinBonesScrollTheRiverAndSumWhatIsNear()
		{
			Play.Training(7, 5);
			FixedBones hips = Play.Me.GetComponentInChildren<FixedBones>();
			FixedBonesPos spine = hips.GetComponentInChildren<FixedBonesPos>();
			hips.transform.localPosition = spine.transform.localPosition = new Vector3(5, 5, 5);
			Play.Run("wait 1");
			Assert.Equal(hips.Position, hips.transform.localPosition);
			Assert.Equal(spine.Position, spine.transform.localPosition);

			Material water = GameObject.Find("River").GetComponent<ScrollingUVs>().renderer.materials[0];
			float offset = water.GetTextureOffset("_MainTex").x;
			Play.Run("wait 50");
			// Fifty frames add 1 to the river's x texture offset, to three decimals: 0.02 per
			// frame.
			Assert.Equal(offset + 1f, water.GetTextureOffset("_MainTex").x, 3);

			PlayerController bot = Play.Players().First(p => p.IsBot);
			bot.playerManager.Bot.enabled = false;
			bot.fpsController.BotDir = Vector2.zero;
			bot.position = new Vector3(500, 3, 500);
			Play.Me.position = new Vector3(505, 3, 497);
			Play.Run("wait 2");
			BotReflector reflector = bot.playerManager.Bot.BotReflector;
			Assert.True(reflector.Reflecting);
			// The bot at (500, 3, 500) and the player at (505, 3, 497) give the bot minus the
			// player on the ground: x is 500 minus 505, -5, and y is 500 minus 497, 3.
			Assert.Equal(-5f, reflector.ReflectionValue.x, 1);
			Assert.Equal(3f, reflector.ReflectionValue.y, 1);

			string red = MyTerrain.instance.RedBase.GetComponent<UnityReferenceHelper>().GetGUID();
			Assert.False(string.IsNullOrEmpty(red));
			Assert.NotEqual(red, MyTerrain.instance.BlueBase.GetComponent<UnityReferenceHelper>().GetGUID());
		}
	}
}
