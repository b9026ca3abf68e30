// The scenes "menu" and "ForestScene" and the prefabs, built in code as the Unity scenes would
// hold them. Art, fonts and sounds are blank placeholders named after the field they fill.
using UnityEngine;

namespace Runner
{
	public static class Scenes
	{
		static GameObject playerManagerPrefab, basePrefab, flagPrefab, mousePrefab;

		public static void Register()
		{
			Engine.PrefabMode = true;
			playerManagerPrefab = PlayerManagerPrefab();
			basePrefab = BasePrefab();
			flagPrefab = FlagPrefab();
			mousePrefab = new GameObject("Mouse");
			mousePrefab.AddComponent<Renderer>();
			Engine.PrefabMode = false;
			Network.RegisterPrefab(playerManagerPrefab);
			Engine.RegisterLevel("menu", BuildMenu);
			Engine.RegisterLevel("ForestScene", BuildForest);
		}

		static Texture2D Tex(string name) { return new Texture2D(1, 1) { name = name }; }
		static Font Font(string name) { return new Font { name = name }; }
		static Material Mat(string name) { return new Material { name = name }; }

		static GameObject Child(GameObject parent, string name, Vector3 localPosition)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			go.transform.localPosition = localPosition;
			go.transform.localRotation = Quaternion.identity;
			return go;
		}

		static void BuildMenu()
		{
			MenuManager menu = new GameObject("Menu").AddComponent<MenuManager>();
			menu.MainMenuBackdrop = Tex("MainMenuBackdrop");
			menu.HostGameBackdrop = Tex("HostGameBackdrop");
			menu.LobbyBackdrop = Tex("LobbyBackdrop");
			menu.JoinBackdrop = Tex("JoinBackdrop");
			menu.PasswordBackdrop = Tex("PasswordBackdrop");
			menu.GenericBackdrop = Tex("GenericBackdrop");
			menu.HelpBackdrop = Tex("HelpBackdrop");
			menu.guiSkin = new GUISkin { name = "MenuSkin" };
			menu.LargeFont = Font("LargeFont");

			GameObject go = new GameObject("MultiplayerManager");
			MultiplayerManager mm = go.AddComponent<MultiplayerManager>();
			go.AddComponent<NetworkView>();
			go.AddComponent<AudioSource>();
			mm.PlayerManagerPrefab = playerManagerPrefab;
			mm.DrenchedLogo = Tex("DrenchedLogo");
			mm.StarFilled = Tex("StarFilled");
			mm.StarUnfilled = Tex("StarUnfilled");
			mm.StarFont = Font("StarFont");
			mm.StarFontSmall = Font("StarFontSmall");
			mm.ClickedSound = new AudioClip { name = "ClickedSound" };
			mm.guiSkin = new GUISkin { name = "InGameSkin" };
			mm.InGameMenuBackground = Tex("InGameMenuBackground");
		}

		static void BuildForest()
		{
			AstarPath astar = new GameObject("A*").AddComponent<AstarPath>();

			GameObject terrainObject = new GameObject("Terrain");
			TerrainData data = new TerrainData(513);
			data.size = new Vector3(1000, 40, 1000);
			data.alphamapResolution = 128;
			data.alphamapLayers = 2;
			data.treePrototypes = new[] { new TreePrototype(), new TreePrototype(), new TreePrototype(), new TreePrototype() };
			terrainObject.AddComponent<Terrain>().terrainData = data;
			MyTerrain terrain = terrainObject.AddComponent<MyTerrain>();
			terrain.Base = basePrefab;
			terrain.Flag = flagPrefab;
			terrain.Mouse = mousePrefab;
			terrain.Pathfinder = astar;
			terrain.font = Font("HudFont");
			terrain.RedFace = Tex("RedFace");
			terrain.BlueFace = Tex("BlueFace");

			new GameObject("Squirt Manager").AddComponent<SquirtManager>();
			new GameObject("UniStormSystemEditor").AddComponent<UniStormWeatherSystem_C>();

			GameObject river = new GameObject("River");
			river.transform.localPosition = new Vector3(500, 3, 500);
			river.transform.localScale = new Vector3(1000, 1, 60);
			river.AddComponent<Renderer>().materials = new[] { Mat("RiverWater") };
			river.AddComponent<ScrollingUVs>();
		}

		static GameObject BasePrefab()
		{
			GameObject go = new GameObject("Base");
			Base b = go.AddComponent<Base>();
			go.AddComponent<UnityReferenceHelper>();
			GameObject fireworks = Child(go, "Fireworks", new Vector3(0, 10, 0));
			fireworks.AddComponent<ParticleSystem>();
			b.Fireworks = fireworks.AddComponent<particle_controller>();
			return go;
		}

		static GameObject FlagPrefab()
		{
			GameObject go = new GameObject("Flag");
			go.tag = "Flag";
			Flag flag = go.AddComponent<Flag>();
			CapsuleCollider pole = go.AddComponent<CapsuleCollider>();
			pole.isTrigger = true;
			pole.radius = 1.5f;
			pole.height = 16f;
			flag.RedFlagMat = Mat("RedFlag");
			flag.BlueFlagMat = Mat("BlueFlag");
			flag.FlagCloth = Child(go, "FlagCloth", new Vector3(0, 1.5f, 0.5f));
			flag.FlagCloth.AddComponent<InteractiveCloth>();
			flag.FlagCloth.AddComponent<ClothRenderer>();
			flag.BaseTrigger = Child(go, "BaseTrigger", new Vector3(0, -5, 0));
			flag.BaseTrigger.tag = "FlagBase";
			flag.BaseTrigger.AddComponent<FlagBaseTrigger>();
			SphereCollider zone = flag.BaseTrigger.AddComponent<SphereCollider>();
			zone.isTrigger = true;
			zone.radius = 5f;
			return go;
		}

		static GameObject PlayerManagerPrefab()
		{
			GameObject go = new GameObject("PlayerManager");
			PlayerManager manager = go.AddComponent<PlayerManager>();
			go.AddComponent<NetworkView>().observed = manager;
			manager.font = Font("StatusFont");

			GameObject player = Child(go, "Player", Vector3.zero);
			player.tag = "Player";
			PlayerController pc = player.AddComponent<PlayerController>();
			MouseLook look = player.AddComponent<MouseLook>();
			pc.fpsController = player.AddComponent<RigidBodyFPSController>();
			player.AddComponent<Rigidbody>();
			player.AddComponent<CapsuleCollider>();
			player.AddComponent<Animation>().AddClip("player_auto_run");
			player.AddComponent<AudioSource>();
			pc.WaterBarFilled = Tex("WaterBarFilled");
			pc.WaterBarEmpty = Tex("WaterBarEmpty");
			pc.WaterPressure = Tex("WaterPressure");
			pc.BodyRedSkin = Mat("BodyRedSkin");
			pc.BodyBlueSkin = Mat("BodyBlueSkin");
			pc.JumpSound = new AudioClip { name = "JumpSound" };

			// The camera bone is rolled by MouseLook.Start; the spine's opposite roll keeps the view level.
			GameObject hips = Child(player, "Hips", new Vector3(0, -0.1f, 0));
			hips.AddComponent<FixedBones>().Position = hips.transform.localPosition;
			GameObject spine = Child(hips, "Spine", new Vector3(0, 0.4f, 0));
			spine.transform.localEulerAngles = new Vector3(0, 0, -108.2f);
			spine.AddComponent<FixedBonesPos>().Position = spine.transform.localPosition;
			look.SpineBone = spine;
			GameObject camera = Child(spine, "Camera", new Vector3(0, 0.5f, 0));
			camera.transform.localEulerAngles = new Vector3(0, 0, 108.2f);
			camera.AddComponent<Camera>();
			camera.AddComponent<AudioSource>();
			look.Camera = camera;
			look.Butterflies = Child(camera, "Butterflies", Vector3.zero);
			look.MistCloud = Child(camera, "MistCloud", Vector3.zero);
			look.RainSystem = Child(camera, "RainSystem", Vector3.zero);
			look.SnowDust = Child(camera, "SnowDust", Vector3.zero);
			look.SnowSystem = Child(camera, "SnowSystem", Vector3.zero);
			look.WindyLeaves = Child(camera, "WindyLeaves", Vector3.zero);

			pc.Gun = Child(camera, "Gun", new Vector3(0.3f, -0.2f, 0.5f));
			pc.Gun.transform.localEulerAngles = new Vector3(0, 90, 0);
			pc.LocalWeapon = Child(pc.Gun, "LocalWeapon", Vector3.zero);
			pc.LocalWeapon.AddComponent<AudioSource>();
			pc.Body = Child(player, "Body", Vector3.zero);
			pc.Body.AddComponent<Renderer>();
			pc.BodyMesh = pc.Body;
			pc.Head = Child(spine, "Head", new Vector3(0, 0.3f, 0));
			pc.Head.AddComponent<Renderer>();
			pc.LeftHand = Child(player, "LeftHand", new Vector3(-0.4f, 0.3f, 0.3f));
			pc.Weapon = Child(pc.Body, "Weapon", new Vector3(0.3f, 0.3f, 0.4f));
			pc.Weapon.AddComponent<AudioSource>();
			manager._PlayerController = pc;

			GameObject bot = Child(go, "Bot", Vector3.zero);
			BotMind mind = bot.AddComponent<BotMind>();
			bot.AddComponent<Seeker>();
			mind.BotReflector = bot.AddComponent<BotReflector>();
			SphereCollider view = bot.AddComponent<SphereCollider>();
			view.isTrigger = true;
			view.radius = 50f;
			manager.Bot = mind;
			// Nothing moves before it is spawned: the player and the bot wait inactive.
			player.SetActive(false);
			bot.SetActive(false);
			return go;
		}
	}
}
