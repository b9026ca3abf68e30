/*
 * Builds a capture-the-flag map when its Start runs: it seeds Random from MultiplayerManager's
 * current map, grows a heightmap by midpoint displacement, paints two texture layers by height,
 * places a blue and a red base with spawn rings and flags, scatters trees and mice, rescans the A*
 * graph and only then asks MultiplayerManager to spawn players. Every random draw comes from that
 * one seed, so a given seed and heightmap size rebuild the same layout. The static instance
 * exposes the flags to other scripts, and OnGUI shows each flag's state every frame.
 */
using System;
using UnityEngine;

public class MyTerrain : MonoBehaviour
{
	/// <summary>
	/// World positions of the base centres, written in Start and used for the spawn rings and flag
	/// placement.
	/// </summary>
	static Vector3 blueBase, redBase;
	
	public Base 			RedBase;
    public Base 			BlueBase;
	public ParticleSystem 	Emitter;
	public GameObject 		Base;
	public GameObject 		Flag;
	public GameObject 		Mouse;
	public Flag 			RedFlag;
	public Flag 			BlueFlag;
	private float 			flagYOffset = 5f;
	
	/// <summary>
	/// Set at the start of Start; PlayerController.GrabFlag reads the flags through it and does
	/// nothing while it is null.
	/// </summary>
	public static MyTerrain	instance;
	
	public AstarPath		Pathfinder;
	
	public Font				font;
	/// <summary>
	/// 0 until Win stores the winning team number.
	/// </summary>
	public int				teamWon = 0;
	
	private GUIStyle		topRightRedTextStyle;
	private GUIStyle		topRightBlueTextStyle;
	public Texture			RedFace;
	public Texture			BlueFace;
	
	/// <summary>
	/// Horizontal distances that OnGUI refreshes only while the matching flag is off its base;
	/// otherwise they keep their last value.
	/// </summary>
	public float			RedFlagDist;
	public float			BlueFlagDist;
	
    void Start()
    {
		instance = this;
		
		// Must come before any Random call below so the whole map follows from the shared seed.
		UnityEngine.Random.seed = MultiplayerManager.instance.CurrentMap.Seed;
		
        Terrain terrain = GetComponent<Terrain>();
		
        TerrainData tData = terrain.terrainData;
		
        // The first index is the row that SetHeights lays along world z, so the patterns below run
        // across the map in that direction.
        float[,] heightMap = new float[tData.heightmapWidth, tData.heightmapHeight];
		
		float hillSize, hillSizeHalf;
		int i, j, x, y, tree_count;
		float px, py, sumPoints, displacement;
		float TerrainDisplacementMax;
		float[,,] terrainAlphaMaps;
        float alphaResolution;
		float MaximumHillHeight;
		float terrainElevation;
		float terrainInterpolatedHeight;
		Vector2 bluePos, redPos;
		float tryX, tryY, tryDist, tryHeight;
		int treeCheckTries;
		bool treeAdded;
		GameObject mouse;
		
		BlueFlagDist = 0f;
		RedFlagDist = 0f;
		
        // Control spacing is a quarter of the sample span, e.g. 128 for a 513-sample heightmap,
        // giving rows 0, 128, 256, 384 and 512.
        hillSize = tData.heightmapWidth - 1;
		hillSize /= 4f;
		// Seeds a 5×5 grid: the two outer rows are full height, the middle row is 0 to form a
		// trough between the base bands, and the rows between take random heights from 0.25 to
		// 0.75.
		for (i = 0; i < 5; i++)
        {
            heightMap[0, i * ((int)hillSize)] = 1;
            heightMap[(int)hillSize, i * ((int)hillSize)] = UnityEngine.Random.Range(0.25f, 0.75f);
            heightMap[(int)hillSize * 2, i * ((int)hillSize)] = 0;
            heightMap[(int)hillSize * 3, i * ((int)hillSize)] = UnityEngine.Random.Range(0.25f, 0.75f);
            heightMap[(int)hillSize * 4, i * ((int)hillSize)] = 1;
        }
        TerrainDisplacementMax = 1f/3f;
        // Each pass halves the step (128, 64, ... 2), so the steps stay whole only when the
        // quarter span is a power of two; edge midpoints are plain averages of their two ends, and
        // square centres get the four-corner average plus noise.
        for (; hillSize >= 2; hillSize = hillSizeHalf)
        {
			hillSizeHalf = hillSize / 2f;
			for (i = 0; i < tData.heightmapWidth - hillSize; i += (int)hillSize)
            {
				for (j = 0; j < tData.heightmapHeight; j += (int)hillSize)
                {
					heightMap[i + (int)hillSizeHalf, j] = (heightMap[i, j] + heightMap[i + (int)hillSize, j]) / 2f;
                }
            }
			for (i = 0; i < tData.heightmapWidth; i += (int)hillSize)
			{
				for (j = 0; j < tData.heightmapHeight - hillSize; j += (int)hillSize)
				{
					heightMap[i, j + (int)hillSizeHalf] = (heightMap[i, j] + heightMap[i, j + (int)hillSize]) / 2f;
				}
			}
			
			for (x = 0; x < tData.heightmapWidth - hillSize; x += (int)hillSize)
            {
				for (y = 0; y < tData.heightmapHeight - hillSize; y += (int)hillSize)
                {
                    // E.g. corners 1, 0.5, 1 and 0.5 average to 0.75; on the first pass, noise of
                    // up to ±1/3 moves it within about 0.42..1.08, and Clamp01 keeps it at most 1.
                    sumPoints = (heightMap[x, y] + heightMap[x + (int)hillSize, y] + heightMap[x, y + (int)hillSize] + heightMap[x + (int)hillSize, y + (int)hillSize]) / 4f;
                    displacement = sumPoints + UnityEngine.Random.Range(-TerrainDisplacementMax, TerrainDisplacementMax);
                    displacement = Mathf.Clamp01(displacement);
					// Results at or under 0.1 are kept only in rows 246..266, around the middle
					// row of a 513-sample map; elsewhere the noise is dropped and the plain
					// average used.
					if (!(x >= 246 && x <= 266) && displacement <= 0.1f)
                    {
                        displacement = sumPoints;
                    }
					heightMap[(int)(x + hillSizeHalf), (int)(y + hillSizeHalf)] = displacement;
                }
            }			
            // Halving the noise along with the step keeps small features shallower than large
            // ones.
            TerrainDisplacementMax /= 2f;
        }
		
        tData.SetHeights(0, 0, heightMap);
		
        terrainAlphaMaps = tData.GetAlphamaps(0, 0, tData.alphamapWidth, tData.alphamapHeight);
		
        alphaResolution = tData.alphamapResolution;
		
        // Layer 1 covers terrain lower than 4 units; higher ground gets half weight on layer 0 and
        // nothing on layer 1.
        for (y = 0; y < tData.alphamapWidth; y++)
        {
            for (x = 0; x < tData.alphamapHeight; x++)
            {
                MaximumHillHeight = 4f;
                // Sample indices are divided by the resolution to give the 0..1 coordinates that
                // GetInterpolatedHeight expects.
                terrainElevation = tData.GetInterpolatedHeight(x / alphaResolution, y / alphaResolution);
                if (terrainElevation < MaximumHillHeight)
                {
                    terrainAlphaMaps[y, x, 0] = 0;
                    terrainAlphaMaps[y, x, 1] = 1;
                }
                else
                {
                    terrainAlphaMaps[y, x, 0] = 0.5f;
                    terrainAlphaMaps[y, x, 1] = 0;
                }
            }
        }
		
        tData.SetAlphamaps(0, 0, terrainAlphaMaps);
		
		// build the blue base
		GameObject tempBase = (GameObject)Instantiate(Base);
		// These values are normalised terrain coordinates (0..1). They are scaled by 1000 below to
		// give world units.
		px = UnityEngine.Random.Range(0.1f, 0.9f);
		// Blue's band is 0.1–0.3 and red's is 0.7–0.9 along the same axis, so the two bases sit on
		// opposite sides of the middle trough.
		py = UnityEngine.Random.Range(0.1f, 0.3f);
		bluePos = new Vector2(px, py);
		
		terrainElevation = tData.GetInterpolatedHeight(px, py);
		// Three units above the sampled ground.
		Vector3 myPos = new Vector3(px * 1000, terrainElevation + 3, py * 1000);
		tempBase.transform.position = myPos;
		blueBase = myPos;
		BlueBase = tempBase.GetComponent<Base>();
		
		// build the red base
		tempBase = (GameObject)Instantiate(Base);
		px = UnityEngine.Random.Range(0.1f, 0.9f);
		py = UnityEngine.Random.Range(0.7f, 0.9f);
		redPos = new Vector2(px, py);
		
		terrainElevation = tData.GetInterpolatedHeight(px, py);
		myPos = new Vector3(px * 1000, terrainElevation + 3, py * 1000);
		tempBase.transform.position = myPos;
		redBase = myPos;
		RedBase = tempBase.GetComponent<Base>();
		
		// The spawn arrays must exist before SpawnPlayers is called at the end of Start.
		AddSpawnPoints(blueBase, true, out MultiplayerManager.instance.BluePoints);
	   	AddSpawnPoints(redBase, false, out MultiplayerManager.instance.RedPoints);
		
		// build the flags
		RedFlag = ((GameObject)Instantiate(Flag, new Vector3(redBase.x, redBase.y + flagYOffset, redBase.z), Quaternion.identity)).GetComponent<Flag>();
		// Team 1 is red and team 2 blue, matching MPPlayer.PlayerTeam; each flag hovers
		// flagYOffset above its own base.
		RedFlag.Team = 1;
		BlueFlag = ((GameObject)Instantiate(Flag, new Vector3(blueBase.x, blueBase.y + flagYOffset, blueBase.z), Quaternion.identity)).GetComponent<Flag>();
		BlueFlag.Team = 2;
		
        // Place some trees
        tData.treeInstances = new TreeInstance[0];
		
		// create trees
        tree_count = UnityEngine.Random.Range(1800, 2000);
		
		// minimum dist from bases to spawn the trees
		float minDist = 0.05f * 0.05f;
		// stop trying to spawn trees after this many times
		int tryCeil = 10;
		
		// Integer Range excludes its upper bound, so 1800–1999 trees are attempted; minDist is a
		// squared distance in 0..1 map units, i.e. 0.05, or 50 world units at the ×1000 scale.
		for (i = 0; i < tree_count; i++) {
            TreeInstance tree = new TreeInstance();
			tree.color = new Color(UnityEngine.Random.Range(.9f, 1), UnityEngine.Random.Range(0.9f, 1),UnityEngine.Random.Range(0.9f, 1));
			// Picks prototypes 0 to 3, so the terrain needs at least four tree prototypes.
			tree.prototypeIndex = UnityEngine.Random.Range(0, 4);
            tree.widthScale = UnityEngine.Random.Range(0.9f, 1);
            tree.heightScale = UnityEngine.Random.Range(0.9f, 1);
            tree.lightmapColor = Color.white;
			
			treeAdded = false;
			treeCheckTries = 0;
            // Up to tryCeil random spots are tried; continue jumps to the loop condition, so each
            // rejected spot uses up one try, and after ten failures the tree is skipped.
            do {
				
				// get random x, y
				tryX = UnityEngine.Random.Range(0.005f, 0.995f);
				tryY = UnityEngine.Random.Range(0.005f, 0.995f);
				
				// check distances from bases
				tryDist = (bluePos - new Vector2(tryX, tryY)).sqrMagnitude;
				if (tryDist < minDist) continue;
				tryDist = (redPos - new Vector2(tryX, tryY)).sqrMagnitude;
				if (tryDist < minDist) continue;
				
				// get height
				tryHeight = tData.GetInterpolatedHeight(tryX, tryY);
				
				// Ground lower than 5 units gets no trees.
				if (tryHeight < 5f) continue;
				
				tree.position = new Vector3(tryX, tryHeight, tryY);
				
				treeAdded = true;
				
            } while (!treeAdded && ++treeCheckTries < tryCeil);
			
            if (treeAdded)
				terrain.AddTreeInstance(tree);
			
        }
		
        terrain.Flush();
        tData.SetHeights(0, 0, heightMap);
		
		// Runs after trees and heights are final, so the graph sees the finished terrain.
		Pathfinder.Scan();
		
		// One or two mice, since the upper bound is excluded; each is set 0.1 above the ground at
		// a fifth of its scale.
		int numOfMice = UnityEngine.Random.Range(1, 3);
		for (i = 0; i < numOfMice; i++) {
			
			mouse = (GameObject)Instantiate(Mouse);
			px = UnityEngine.Random.Range(0, 1f);
			py = UnityEngine.Random.Range(0, 1f);
				
			terrainInterpolatedHeight = tData.GetInterpolatedHeight(px, py);
			
			mouse.transform.position = new Vector3(px * 1000, terrainInterpolatedHeight + 0.1f, py * 1000);
			mouse.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			
		}
		
        // Runs last, after the bases, spawn points and flags exist.
        MultiplayerManager.instance.SpawnPlayers();
		
		topRightRedTextStyle = new GUIStyle();
		topRightRedTextStyle.font = font;
		topRightRedTextStyle.normal.textColor = Color.red;
		
		topRightBlueTextStyle = new GUIStyle();
		topRightBlueTextStyle.font = font;
		topRightBlueTextStyle.normal.textColor = Color.blue;
    }
	
	/// <summary>
	/// Lays 16 empty objects evenly on a 15-unit circle around the base, 2 units above it, all
	/// sharing one yaw: −90° when faceZ is true, +90° otherwise. E.g. i = 4 gives angle π/2, so
	/// that point sits at base.z + 15 with base.x unchanged.
	/// </summary>
	private void AddSpawnPoints(Vector3 pBase, bool faceZ, out GameObject[] points)
	{
		points = new GameObject[16];
		
	    int count = 16;
		float radius = 15f;
		Quaternion rotation = Quaternion.Euler(0f, faceZ ? -90f : 90f, 0f);
		
		for (int i = 0; i < count; i++)
        {
	        float fraction = (float) i / count;
	        float angle = fraction * Mathf.PI * 2f;
	        float x = pBase.x + (radius * Mathf.Cos(angle));
	        float z = pBase.z + (radius * Mathf.Sin(angle));
			
			GameObject spawn;
			spawn = new GameObject();
			spawn.transform.localScale = new Vector3(1f, 1f, 1f);
			spawn.transform.localPosition = new Vector3(x, pBase.y + 2f, z);
			spawn.transform.localRotation = rotation;
			
			points[i] = spawn;
        }
	}
	
	public void Win(int team) {
		teamWon = team;
	}
	
	/// <summary>
	/// Draws two right-aligned labels; for a flag off its base it shows the horizontal x/z distance
	/// to the opposing base, rounded, plus a holder icon when BeingHeld is above 0.
	/// </summary>
	void OnGUI() {
		float w = Screen.width;
		
		string redFlagString;
		if (RedFlag.IsDocked)
			redFlagString = "Red Flag: On Base";
		else {
			Vector3 redFlagPos = RedFlag.transform.position;
			Vector3 blueBasePos = BlueBase.transform.position;
			RedFlagDist = new Vector2(redFlagPos.x - blueBasePos.x, redFlagPos.z - blueBasePos.z).magnitude;
			redFlagString = "Red Flag: " + Mathf.RoundToInt(RedFlagDist) + " ft";
			// BeingHeld 1 shows the red face; any other positive value shows the blue one.
			if (RedFlag.BeingHeld > 0) {
				Texture circleTexture;
				if (RedFlag.BeingHeld == 1)
					circleTexture = RedFace;
				else
					circleTexture = BlueFace;
				GUI.DrawTexture(new Rect(w - 10 - 32, 12, 32, 32), circleTexture);
			}
		}
		
		string blueFlagString;
		if (BlueFlag.IsDocked)
			blueFlagString = "Blue Flag: On Base";
		else {
			Vector3 blueFlagPos = BlueFlag.transform.position;
			Vector3 redBasePos = RedBase.transform.position;
			BlueFlagDist = new Vector2(blueFlagPos.x - redBasePos.x, blueFlagPos.z - redBasePos.z).magnitude;
			blueFlagString = "Blue Flag: " + Mathf.RoundToInt(BlueFlagDist) + " ft";
			if (BlueFlag.BeingHeld > 0) {
				Texture circleTexture;
				if (BlueFlag.BeingHeld == 1)
					circleTexture = RedFace;
				else
					circleTexture = BlueFace;
				GUI.DrawTexture(new Rect(w - 10 - 32, 47, 32, 32), circleTexture);
			}
		}
		
		float textLeft = w - 210 - 10;
		GUI.Label(new Rect(textLeft, 10, 210, 30), redFlagString, topRightRedTextStyle);
		GUI.Label(new Rect(textLeft, 10 + 35, 210, 30), blueFlagString, topRightBlueTextStyle);
	}
}
