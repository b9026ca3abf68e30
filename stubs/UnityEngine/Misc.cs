// Stand-in of Unity 4's Time, Input, Screen, Application, Debug and the asset and component
// placeholders that only hold state (textures, fonts, audio, renderers, animation, cloth).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Holds state that the host drives directly: Time advances by the fixed deltaTime on each
	/// BeginFrame instead of by measured frame time, Input reports only what Press, Release and
	/// SetAxis set, and the asset and component classes keep state without drawing or playing
	/// anything.
	/// </summary>
	public static class Time
	{
		public static float time;
		public static float deltaTime = 0.02f;
		public static float fixedDeltaTime = 0.02f;
		internal static float levelStart;
		public static float timeSinceLevelLoad { get { return time - levelStart; } }
		internal static void Reset() { time = 0; levelStart = 0; }
		internal static void BeginFrame() { time += deltaTime; }
	}

	/// <summary>Buttons and axes are set by the host; GetButtonDown is true on the pressed frame only.</summary>
	public static class Input
	{
		static HashSet<string> held = new HashSet<string>();
		static HashSet<string> down = new HashSet<string>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static void Press(string button) { held.Add(button); down.Add(button); }
		public static void Release(string button) { held.Remove(button); }
		public static void SetAxis(string axis, float value) { axes[axis] = value; }
		internal static void EndFrame() { down.Clear(); }
		internal static void Reset() { held.Clear(); down.Clear(); axes.Clear(); }
		public static bool GetButton(string button) { return held.Contains(button); }
		public static bool GetButtonDown(string button) { return down.Contains(button); }
		/// <summary>
		/// An axis that was never set gives 0 here, whereas Unity throws for an axis that is not
		/// set up.
		/// </summary>
		public static float GetAxis(string axis) { float v; axes.TryGetValue(axis, out v); return v; }
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 768;
		public static bool fullScreen;
		public static bool lockCursor;
	}

	public static class Application
	{
		public static string loadedLevelName = string.Empty;
		public static bool runInBackground;
		public static string srcValue = string.Empty;
		public static bool isWebPlayer { get { return false; } }
		/// <summary>The scene is replaced at the end of this frame.</summary>
		public static void LoadLevel(string name) { Engine.pendingLevel = name; }
		/// <summary>A browser opening the page: it GETs the address.</summary>
		public static void OpenURL(string url) { new WWW(url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public class Texture : Object { }
	public sealed class Texture2D : Texture
	{
		/// <summary>
		/// The width and height are ignored here; no pixels are allocated and the texture has no
		/// size.
		/// </summary>
		public Texture2D(int width, int height) { }
	}
	public sealed class Font : Object { }
	public sealed class AudioClip : Object { }

	public sealed class Material : Object
	{
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		public void SetTextureOffset(string property, Vector2 offset) { offsets[property] = offset; }
		public Vector2 GetTextureOffset(string property) { Vector2 v; offsets.TryGetValue(property, out v); return v; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
		public Material[] materials = new Material[0];
	}

	public sealed class AudioSource : Behaviour
	{
		public bool isPlaying;
		public int oneShots;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip c) { oneShots++; }
	}

	public sealed class Camera : Behaviour { }

	public sealed class AnimationState
	{
		public string name;
		public float speed = 1f;
	}

	public sealed class Animation : Behaviour
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public string playing;
		public void AddClip(string name) { states[name] = new AnimationState { name = name }; }
		public AnimationState this[string name] { get { AnimationState s; states.TryGetValue(name, out s); return s; } }
		public bool Play(string name) { if (!states.ContainsKey(name)) return false; playing = name; return true; }
		internal override void OnCloned(Component original)
		{
			states = new Dictionary<string, AnimationState>();
			foreach (string n in ((Animation)original).states.Keys) AddClip(n);
		}
	}

	public sealed class ParticleSystem : Component
	{
		public bool isPlaying;
		public void Play() { isPlaying = true; }
	}

	public sealed class InteractiveCloth : Component
	{
		public Collider attachedTo;
		public void AttachToCollider(Collider c, bool tear, bool twoWay) { attachedTo = c; }
	}

	public sealed class ClothRenderer : Renderer { }
}
