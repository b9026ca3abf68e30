// Stand-in of Unity 4's object model (Object, GameObject, Component, MonoBehaviour, Transform):
// plain objects kept in a scene list in creation order, driven by Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public string name = string.Empty;

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		public static Object Instantiate(Object original) { return Engine.Clone(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Engine.Clone(original);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : ((Component)copy).transform;
			t.position = position;
			t.rotation = rotation;
			return copy;
		}
		public static void Destroy(Object o) { if (!IsNull(o)) Engine.pendingDestroy.Add(o); }
		public static void DestroyImmediate(Object o) { if (!IsNull(o)) Engine.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o is GameObject ? (GameObject)o : ((Component)o).gameObject;
			go.transform.root.gameObject.keep = true;
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool prefab;
		internal bool keep;
		bool active = true;
		public string tag = "Untagged";
		public int layer;
		public Transform transform;
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			prefab = Engine.PrefabMode;
			transform = AddComponent<Transform>();
			if (!prefab) Engine.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			// The name is copied once here, so a later rename of the GameObject, or the "(Clone)"
			// suffix that Clone adds afterwards, never reaches its components. In Unity, a
			// component's name always reads its GameObject's name.
			c.name = name;
			components.Add(c);
			// Awake is sent at once, even on an inactive GameObject. Unity delays Awake until the
			// object is first active.
			if (!prefab) { c.OnAdded(); Engine.Send(c, "Awake"); }
			return c;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		internal List<Component> GetComponentsInTree()
		{
			List<Component> list = new List<Component>(components);
			foreach (Transform child in transform.children) list.AddRange(child.gameObject.GetComponentsInTree());
			return list;
		}
		/// <summary>
		/// This searches inactive children too. Unity's GetComponentInChildren skips inactive
		/// GameObjects.
		/// </summary>
		public T GetComponentInChildren<T>() where T : Component
		{
			T c = GetComponent<T>();
			if (c != null) return c;
			foreach (Transform child in transform.children)
			{
				c = child.gameObject.GetComponentInChildren<T>();
				if (c != null) return c;
			}
			return null;
		}

		/// <summary>
		/// This only sets the flag and sends no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public void SetActive(bool value) { active = value; }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public bool CompareTag(string t) { return tag == t; }

		/// <summary>Only active scene objects are found by name.</summary>
		public static GameObject Find(string name)
		{
			// The name is compared whole, so "a/b" matches only an object named exactly that.
			// Unity reads a slash as a path from parent to child.
			foreach (GameObject go in Engine.objects)
				if (!go.destroyed && go.activeInHierarchy && go.name == name) return go;
			return null;
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public bool CompareTag(string t) { return gameObject.tag == t; }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
		public Renderer renderer { get { return gameObject.renderer; } }
		public AudioSource audio { get { return gameObject.audio; } }
		public Camera camera { get { return gameObject.camera; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public Animation animation { get { return gameObject.animation; } }
		public NetworkView networkView { get { return gameObject.networkView; } }
		/// <summary>Called when the component joins the scene, by AddComponent or Instantiate.</summary>
		internal virtual void OnAdded() { }
		/// <summary>Called on the copy after Instantiate, to give it its own copies of inner state.</summary>
		internal virtual void OnCloned(Component original) { }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// This is a plain field, so changing it sends no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = this };
			c.stack.Push(routine);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}
		public static void print(object message) { Debug.Log(message); }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waiting;
		internal bool done;

		internal bool Ready()
		{
			if (waiting is WaitForSeconds) return Time.time >= ((WaitForSeconds)waiting).until;
			if (waiting is WWW) return ((WWW)waiting).isDone;
			if (waiting is Coroutine) return ((Coroutine)waiting).done;
			return true;
		}
		internal void Step()
		{
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				if (!top.MoveNext()) { stack.Pop(); continue; }
				waiting = top.Current;
				if (waiting is IEnumerator) { stack.Push((IEnumerator)waiting); waiting = null; continue; }
				return;
			}
			done = true;
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float until;
		public WaitForSeconds(float seconds) { until = Time.time + seconds; }
	}

	public sealed class Transform : Component
	{
		Transform parentT;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentT; }
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				if (parentT != null) parentT.children.Remove(this);
				parentT = value;
				if (parentT != null) parentT.children.Add(this);
				// World position and rotation are kept, but localScale is left as it was, so world
				// scale shifts under a scaled parent. Unity also adjusts localScale to keep world
				// scale.
				position = p;
				rotation = r;
			}
		}
		internal void SetParentLocal(Transform p)
		{
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
		}
		public Transform root { get { return parentT == null ? this : parentT.root; } }

		public Vector3 lossyScale
		{
			get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); }
		}
		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}
		public void LookAt(Vector3 target) { rotation = Quaternion.LookRotation(target - position, Vector3.up); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation, lossyScale); } }
		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Vector3 s = lossyScale;
				return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1 / s.x, 1 / s.y, 1 / s.z))
					* Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(rotation), Vector3.one)
					* Matrix4x4.TRS(-position, Quaternion.identity, Vector3.one);
			}
		}
	}

	[AttributeUsage(AttributeTargets.Method)] public sealed class RPC : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

	/// <summary>
	/// The host's loop: one Frame is Start, FixedUpdate, physics, Update, coroutines, LateUpdate,
	/// OnGUI, destroys, a pending level load and the network, behaviours in creation order.
	/// </summary>
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> pendingDestroy = new List<Object>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static string pendingLevel;
		internal static Dictionary<string, Action> levels = new Dictionary<string, Action>();
		static Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
		/// <summary>While true, new GameObjects are prefabs: kept out of the scene, not awoken.</summary>
		public static bool PrefabMode;
		/// <summary>Frames sleep a millisecond while this is above zero (requests or peers in flight).</summary>
		internal static int waitingOnIO;
		internal static event Action AfterFrame;

		public static void RegisterLevel(string name, Action builder) { levels[name] = builder; }

		/// <summary>Forgets the whole scene and the engine's state, as a fresh start of the host.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) DestroyNow(go);
			pendingDestroy.Clear();
			coroutines.Clear();
			pendingLevel = null;
			Time.Reset();
			Input.Reset();
			GUI.Reset();
			Screen.fullScreen = false;
			Screen.lockCursor = false;
			Network.Reset();
		}

		static MethodInfo[] Methods(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo[] found;
			if (methodCache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name) list.Add(m);
			return methodCache[key] = list.ToArray();
		}

		/// <summary>Calls the method of that name whose parameters fit the arguments; false if none.</summary>
		internal static bool Send(Component c, string name, params object[] args)
		{
			MethodInfo best = null;
			foreach (MethodInfo m in Methods(c.GetType(), name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == args.Length)
				{
					bool fits = true;
					for (int i = 0; i < ps.Length; i++)
						if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i])) fits = false;
					if (fits) { best = m; break; }
				}
				else if (ps.Length == 0 && best == null) best = m;
			}
			if (best == null) return false;
			try { best.Invoke(c, best.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
			return true;
		}

		static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list;
		}

		static void Call(MonoBehaviour b, string name)
		{
			if (!Runs(b)) return;
			if (!b.started) { b.started = true; Send(b, "Start"); if (!Runs(b)) return; }
			Send(b, name);
		}

		/// <summary>Sends a message to every running behaviour of the scene.</summary>
		public static void Broadcast(string name, params object[] args)
		{
			foreach (MonoBehaviour b in Behaviours())
				if (Runs(b)) Send(b, name, args);
		}
		/// <summary>Sends a message to the running behaviours of one object.</summary>
		internal static void SendToObject(GameObject go, string name, params object[] args)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && Runs((MonoBehaviour)c)) Send(c, name, args);
		}

		public static void Frame()
		{
			Time.BeginFrame();
			foreach (MonoBehaviour b in Behaviours())
				if (Runs(b) && !b.started) { b.started = true; Send(b, "Start"); }
			// FixedUpdate runs exactly once per frame here. Unity runs it zero or more times per
			// frame on its fixed timestep.
			foreach (MonoBehaviour b in Behaviours()) Call(b, "FixedUpdate");
			Physics.Step();
			foreach (MonoBehaviour b in Behaviours()) Call(b, "Update");
			foreach (Coroutine c in coroutines.ToArray())
			{
				// A coroutine stops only when its owner is destroyed. Unity also stops it when the
				// owner's GameObject is deactivated.
				if (c.owner.destroyed) { coroutines.Remove(c); continue; }
				if (c.Ready()) c.Step();
				if (c.done) coroutines.Remove(c);
			}
			foreach (MonoBehaviour b in Behaviours()) Call(b, "LateUpdate");
			GUI.BeginPass();
			foreach (MonoBehaviour b in Behaviours()) Call(b, "OnGUI");
			GUI.EndPass();
			foreach (Object o in pendingDestroy.ToArray()) DestroyNow(o);
			pendingDestroy.Clear();
			if (pendingLevel != null) LoadNow();
			if (AfterFrame != null) AfterFrame();
			Input.EndFrame();
			if (waitingOnIO > 0) System.Threading.Thread.Sleep(1);
		}

		internal static void LoadNow()
		{
			string level = pendingLevel;
			pendingLevel = null;
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null && !go.keep) DestroyNow(go);
			levels[level]();
			Application.loadedLevelName = level;
			Time.levelStart = Time.time;
			// The index passed is the level's place among the registered names as the levels
			// dictionary lists them, not a build index as in Unity.
			Broadcast("OnLevelWasLoaded", new List<string>(levels.Keys).IndexOf(level));
		}

		/// <summary>
		/// No OnDestroy message is sent to the destroyed behaviours, unlike Unity.
		/// </summary>
		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject)
			{
				GameObject go = (GameObject)o;
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
				go.transform.SetParentLocal(null);
				objects.Remove(go);
			}
			else if (o is Transform) DestroyNow(((Component)o).gameObject);
			else if (o is Component)
			{
				o.destroyed = true;
				((Component)o).gameObject.components.Remove((Component)o);
			}
			else o.destroyed = true;
		}

		/// <summary>Instantiate: copies the object's tree, references inside it pointing at the copy.</summary>
		internal static Object Clone(Object original)
		{
			GameObject root = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(root, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			copy.name = root.name + "(Clone)";
			if (!PrefabMode)
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Value is Component) { ((Component)pair.Value).OnAdded(); Send((Component)pair.Value, "Awake"); }
			return map[original];
		}

		static GameObject CopyTree(GameObject go, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(go.name);
			copy.tag = go.tag;
			copy.layer = go.layer;
			copy.SetActive(go.activeSelf);
			map[go] = copy;
			map[go.transform] = copy.transform;
			copy.transform.SetParentLocal(parent);
			copy.transform.localPosition = go.transform.localPosition;
			copy.transform.localRotation = go.transform.localRotation;
			copy.transform.localScale = go.transform.localScale;
			foreach (Component c in go.components)
			{
				if (c is Transform) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType());
				cc.gameObject = copy;
				cc.name = copy.name;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in go.transform.children) CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			// Every instance field of the component's own types is copied, including private and
			// non-serialized ones, and reference values are shared rather than duplicated. Unity
			// copies only serialized fields and gives the copy its own lists. For a MonoBehaviour,
			// the fields of MonoBehaviour and its bases are skipped, so the copy of a disabled
			// behaviour starts enabled, while Unity keeps the disabled state.
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(from);
					Object o = v as Object;
					if (!ReferenceEquals(o, null) && map.ContainsKey(o)) v = map[o];
					f.SetValue(to, v);
				}
			to.OnCloned(from);
		}
	}
}
