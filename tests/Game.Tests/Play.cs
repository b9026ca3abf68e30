using System.IO;
using System.Linq;
using Runner;
using UnityEngine;
using Xunit;

// The engine's state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Drives the runner as its standard input would, and gives back what it printed.</summary>
	public static class Play
	{
		public static string Run(params string[] lines)
		{
			StringWriter output = new StringWriter();
			foreach (string line in lines) Host.Execute(line, output);
			return output.ToString();
		}

		public static string Screen() { return Run("screen"); }

		/// <summary>Guest, Training with 11 - 2 * fewer bots, Start Training on the given seed.</summary>
		public static void Training(int seed, int fewer)
		{
			Host.Start();
			Run("click Play as Guest", "click Training");
			for (int i = 0; i < fewer; i++) Run("click -");
			Run("click Start Training");
			MultiplayerManager.instance.CurrentMap = new MapSettings(seed);
			Run("until \"Red Flag\" 20", "wait 150");
		}

		public static PlayerController[] Players()
		{
			return Object.FindObjectsOfType(typeof(PlayerController)).Cast<PlayerController>().ToArray();
		}

		/// <summary>Distance on the ground (x and z).</summary>
		public static float Flat(Vector3 a, Vector3 b) { return new Vector2(a.x - b.x, a.z - b.z).magnitude; }

		public static PlayerController Me { get { return MultiplayerManager.instance.MyPlayer.PlayerManager._PlayerController; } }

		/// <summary>Puts a player 'back' units short of a point and faces it there.</summary>
		public static void Approach(PlayerController pc, Vector3 target, float back)
		{
			Vector3 d = target - pc.position;
			d.y = 0;
			d.Normalize();
			Vector3 p = target - d * back;
			pc.position = new Vector3(p.x, Terrain.activeTerrain.SampleHeight(p) + 1, p.z);
			pc.rotation = new Vector2(Mathf.Atan2(d.x, d.z) * 180f / Mathf.PI, 0);
		}
	}
}
