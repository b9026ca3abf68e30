// Stand-in of Unity 4's physics and terrain: rigidbodies fall under gravity and rest on the
// terrain (OnCollisionStay), colliders overlapping a trigger get OnTriggerEnter/Stay/Exit.
// Shapes are upright: a sphere, a vertical capsule, a box seen as a capsule around it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each Step moves non-kinematic bodies by gravity and velocity. When a terrain is active, it
	/// also clamps them inside it and sets them on its surface with OnCollisionStay. It then finds
	/// overlapping pairs in which at least one collider is a trigger, and sends Enter, Stay or Exit
	/// by comparing them with the previous step. Rotation is never simulated.
	/// </summary>
	public sealed class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic;
		public bool freezeRotation;
		public bool useGravity = true;
	}

	public class Collider : Component
	{
		public bool isTrigger;
		public bool enabled = true;
		public Vector3 center;
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.gameObject.rigidbody;
					if (r != null) return r;
				}
				return null;
			}
		}
		/// <summary>Radius and half length of the vertical segment that the shape is taken as.</summary>
		internal virtual void Shape(Vector3 scale, out float radius, out float half) { radius = 0.5f; half = 0; }
		internal float Bottom()
		{
			float r, h;
			Shape(transform.lossyScale, out r, out h);
			return r + h - center.y;
		}
	}

	public sealed class SphereCollider : Collider
	{
		public float radius = 0.5f;
		internal override void Shape(Vector3 s, out float r, out float half) { r = radius * Math.Max(s.x, Math.Max(s.y, s.z)); half = 0; }
	}

	public sealed class CapsuleCollider : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;
		internal override void Shape(Vector3 s, out float r, out float half)
		{
			r = radius * Math.Max(s.x, s.z);
			half = Math.Max(0, height * s.y / 2 - r);
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		internal override void Shape(Vector3 s, out float r, out float half)
		{
			r = Math.Max(size.x * s.x, size.z * s.z) / 2;
			half = Math.Max(0, size.y * s.y / 2 - r);
		}
	}

	public sealed class Collision
	{
		public Collider collider;
		public GameObject gameObject;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		/// <summary>A collider as this step sees it: its body, world centre and upright shape.</summary>
		struct Placed
		{
			public Collider collider;
			public Rigidbody body;
			public Vector3 centre;
			public float radius, half;
			public Placed(Collider c)
			{
				collider = c;
				body = c.attachedRigidbody;
				centre = c.transform.TransformPoint(c.center);
				c.Shape(c.transform.lossyScale, out radius, out half);
			}
		}

		static bool Overlap(Placed a, Placed b)
		{
			float dx = a.centre.x - b.centre.x, dz = a.centre.z - b.centre.z;
			float gap = Math.Max(0, Math.Abs(a.centre.y - b.centre.y) - a.half - b.half);
			return dx * dx + dz * dz + gap * gap <= (a.radius + b.radius) * (a.radius + b.radius);
		}

		/// <summary>
		/// Unlike Unity, solid colliders never push one another: pairs without a trigger are
		/// skipped, and only the terrain stops a body.
		/// </summary>
		internal static void Step()
		{
			float dt = Time.fixedDeltaTime;
			Terrain terrain = Terrain.activeTerrain;
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
				{
					if (c is Collider && ((Collider)c).enabled) colliders.Add((Collider)c);
					Rigidbody body = c as Rigidbody;
					if (body == null || body.isKinematic) continue;
					if (body.useGravity) body.velocity += gravity * dt;
					Vector3 p = go.transform.position + body.velocity * dt;
					if (terrain != null)
					{
						Collider own = go.collider;
						float bottom = own == null ? 0 : own.Bottom();
						Vector3 size = terrain.terrainData.size, origin = terrain.transform.position;
						p.x = Mathf.Clamp(p.x, origin.x, origin.x + size.x);
						p.z = Mathf.Clamp(p.z, origin.z, origin.z + size.z);
						float ground = terrain.SampleHeight(p) + origin.y;
						if (p.y - bottom <= ground + 0.01f)
						{
							p.y = ground + bottom;
							if (body.velocity.y < 0) body.velocity.y = 0;
							go.transform.position = p;
							Engine.SendToObject(go, "OnCollisionStay", new Collision { collider = terrain.GetComponent<Collider>(), gameObject = terrain.gameObject });
							continue;
						}
					}
					go.transform.position = p;
				}
			}
			Placed[] placed = colliders.ConvertAll(c => new Placed(c)).ToArray();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < placed.Length; i++)
				for (int j = i + 1; j < placed.Length; j++)
				{
					Placed a = placed[i], b = placed[j];
					if (!a.collider.isTrigger && !b.collider.isTrigger) continue;
					if ((a.body == null && b.body == null) || a.body == b.body) continue;
					if (Overlap(a, b)) now.Add((a.collider, b.collider));
				}
			foreach ((Collider, Collider) pair in now)
			{
				string message = touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
				Notify(pair, message);
			}
			foreach ((Collider, Collider) pair in touching)
				if (!now.Contains(pair)) Notify(pair, "OnTriggerExit");
			touching = now;
		}

		static void Notify((Collider, Collider) pair, string message)
		{
			if (pair.Item1.destroyed || pair.Item2.destroyed) return;
			Engine.SendToObject(pair.Item1.gameObject, message, pair.Item2);
			Engine.SendToObject(pair.Item2.gameObject, message, pair.Item1);
		}
	}

	public struct TreeInstance
	{
		public Vector3 position;
		public float widthScale, heightScale;
		public Color color, lightmapColor;
		public int prototypeIndex;
	}

	public sealed class TreePrototype { }

	public sealed class TerrainData : Object
	{
		float[,] heights;
		float[,,] alphamaps;
		public Vector3 size = new Vector3(1000, 50, 1000);
		public int alphamapResolution = 128;
		public int alphamapLayers = 2;
		internal List<TreeInstance> trees = new List<TreeInstance>();
		public TreeInstance[] treeInstances { get { return trees.ToArray(); } set { trees = new List<TreeInstance>(value); } }
		public TreePrototype[] treePrototypes = new TreePrototype[0];

		/// <summary>
		/// Unity's TerrainData has a parameterless constructor and sets its grid through
		/// heightmapResolution; here the square grid is fixed when the object is built.
		/// </summary>
		public TerrainData(int heightmapResolution)
		{
			heights = new float[heightmapResolution, heightmapResolution];
		}
		public int heightmapWidth { get { return heights.GetLength(1); } }
		public int heightmapHeight { get { return heights.GetLength(0); } }
		public int alphamapWidth { get { return alphamapResolution; } }
		public int alphamapHeight { get { return alphamapResolution; } }

		/// <summary>Heights are [z, x], 0..1 of size.y.</summary>
		public void SetHeights(int xBase, int yBase, float[,] h)
		{
			for (int z = 0; z < h.GetLength(0); z++)
				for (int x = 0; x < h.GetLength(1); x++)
					heights[yBase + z, xBase + x] = h[z, x];
		}
		/// <summary>Bilinear height at normalised x and z, in world units.</summary>
		public float GetInterpolatedHeight(float x, float z)
		{
			float fx = Mathf.Clamp01(x) * (heightmapWidth - 1), fz = Mathf.Clamp01(z) * (heightmapHeight - 1);
			int x0 = Math.Min((int)fx, heightmapWidth - 2), z0 = Math.Min((int)fz, heightmapHeight - 2);
			float tx = fx - x0, tz = fz - z0;
			float a = heights[z0, x0] + (heights[z0, x0 + 1] - heights[z0, x0]) * tx;
			float b = heights[z0 + 1, x0] + (heights[z0 + 1, x0 + 1] - heights[z0 + 1, x0]) * tx;
			return (a + (b - a) * tz) * size.y;
		}
		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			if (alphamaps == null) alphamaps = new float[alphamapResolution, alphamapResolution, alphamapLayers];
			float[,,] a = new float[height, width, alphamapLayers];
			for (int i = 0; i < height; i++)
				for (int j = 0; j < width; j++)
					for (int l = 0; l < alphamapLayers; l++) a[i, j, l] = alphamaps[y + i, x + j, l];
			return a;
		}
		public void SetAlphamaps(int x, int y, float[,,] a)
		{
			if (alphamaps == null) alphamaps = new float[alphamapResolution, alphamapResolution, alphamapLayers];
			for (int i = 0; i < a.GetLength(0); i++)
				for (int j = 0; j < a.GetLength(1); j++)
					for (int l = 0; l < alphamapLayers; l++) alphamaps[y + i, x + j, l] = a[i, j, l];
		}
	}

	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData;
		public static Terrain activeTerrain
		{
			get
			{
				foreach (GameObject go in Engine.objects)
					if (go.activeInHierarchy && go.GetComponent<Terrain>() != null) return go.GetComponent<Terrain>();
				return null;
			}
		}
		public void AddTreeInstance(TreeInstance tree) { terrainData.trees.Add(tree); }
		public void Flush() { }
		public float SampleHeight(Vector3 world)
		{
			Vector3 local = world - transform.position;
			return terrainData.GetInterpolatedHeight(local.x / terrainData.size.x, local.z / terrainData.size.z);
		}
	}
}
