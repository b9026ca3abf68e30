using System.Linq;
using Runner;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>A training match in ForestScene, played through the runner.</summary>
	public class MatchTests
	{
		static PlayerController[] Players()
		{
			return Object.FindObjectsOfType(typeof(PlayerController)).Cast<PlayerController>().ToArray();
		}

		static float Flat(Vector3 a, Vector3 b) { return new Vector2(a.x - b.x, a.z - b.z).magnitude; }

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
			PlayerController[] players = Players();
			Assert.Equal(6, players.Count(p => p.Team == 1));
			Assert.Equal(6, players.Count(p => p.Team == 2));
			foreach (PlayerController p in players)
			{
				Base home = p.Team == 1 ? MyTerrain.instance.RedBase : MyTerrain.instance.BlueBase;
				Assert.InRange(Flat(p.position, home.transform.position), 14.9f, 15.1f);
			}
		}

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
		}

		[Fact]
		public void PressureStaysBetweenFiveAndTheMaximum()
		{
			Play.Training(7, 5);
			PlayerController me = Play.Me;
			Play.Run("axis WaterPressure 1", "wait 3", "axis WaterPressure 0");
			Assert.Equal(me.WaterGunMaxPressure, me.WaterGunPressure);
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
			me.position = new Vector3(me.position.x, 3, 500);
			Play.Run("wait 50");
			Assert.InRange(me.WaterInGun, 8f, 10f);
		}

		[Fact]
		public void ASquirtKnocksAnEnemyBackAndMakesItDropTheFlag()
		{
			Play.Training(7, 5);
			PlayerController me = Play.Me;
			PlayerController bot = Players().First(p => p.Team == 2);
			bot.playerManager.Bot.enabled = false;
			bot.fpsController.BotDir = Vector2.zero;
			bot.GrabFlag(1);
			Play.Approach(me, bot.position, 3);
			Play.Run("wait 30");
			Vector3 before = bot.position;
			Play.Run("hold Fire1", "wait 10", "release Fire1");
			Assert.Null(bot.HoldingFlag);
			Assert.Equal(0, MyTerrain.instance.RedFlag.BeingHeld);
			Assert.True(Vector3.Dot(bot.position - before, me.transform.forward) > 0.1f);
		}
	}
}
