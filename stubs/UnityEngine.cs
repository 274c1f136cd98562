// Stand-in for the Unity engine (UnityEngine): math, objects, components, the hierarchy and the frame loop.
// Written from the game's calls; it is not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 one => new Vector2(1, 1);
		public float magnitude => (float)Math.Sqrt(x * x + y * y);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public override bool Equals(object o) => o is Vector2 v && this == v;
		public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode();
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object o) => o is Vector3 v && this == v;
		public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color clear => new Color(0, 0, 0, 0);
		public static Color white => new Color(1, 1, 1, 1);
		public static Color black => new Color(0, 0, 0, 1);
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public static float Abs(float f) => Math.Abs(f);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
	}

	public static class Random
	{
		/// <summary>
		/// Seeded with a fixed 1, so every run in this stub draws the same sequence, unlike Unity,
		/// whose generator gives a different sequence per run unless a seed is set.
		/// </summary>
		internal static System.Random _random = new System.Random(1);
		public static int Range(int min, int max) => _random.Next(min, max);
	}

	public static class Time
	{
		/// <summary>
		/// Fixed at one sixtieth of a second in this stub, so every frame advances Time.time by the
		/// same step; in Unity it is the measured length of the last frame.
		/// </summary>
		public static float deltaTime => 1f / 60f;
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine("[log] " + message);
		public static void LogError(object message) => Console.WriteLine("[error] " + message);
	}

	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspectorAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

	public class Object
	{
		internal bool _destroyed;
		private string _name = "";
		public virtual string name { get => _name; set => _name = value; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o != null;
		public override bool Equals(object o) => o is Object u ? this == u : o == null && _destroyed;
		public override int GetHashCode() => base.GetHashCode();

		public static void Destroy(Object o) { if (o != null) Engine._destroyQueue.Add(o); }
		public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);
		public static void DontDestroyOnLoad(Object o) => Engine.Root(o as GameObject ?? ((Component)o).gameObject)._dontDestroy = true;
		public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent);
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<T>().ToArray();
	}

	public sealed class GameObject : Object
	{
		internal Transform _transform;
		internal List<Component> _components = new List<Component>();
		internal bool _activeSelf = true, _isAsset, _dontDestroy;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.Attach(this, components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			Engine._roots.Add(this);
			foreach (Type t in components)
				if (t != typeof(RectTransform)) AddComponent(t);
		}
		internal GameObject(string name, Transform transform) { this.name = name; Engine.Attach(this, transform); }

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public bool activeSelf => _activeSelf;
		public bool activeInHierarchy => !_destroyed && _activeSelf && (_transform._parent == null ? !_isAsset : _transform._parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			Engine.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c._gameObject = this;
			_components.Add(c);
			if (activeInHierarchy && !Engine._loading) Engine.Awake(c);
			return c;
		}

		public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			Engine.Tree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g._components.OfType<T>()).ToArray();
		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t._parent)
			{
				T found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default;
		}

		/// <summary>
		/// In this stub, a method that no component has is skipped silently, unlike Unity, which by
		/// default logs an error that the message had no receiver.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component c in _components.ToArray())
				Engine.Call(c, methodName, value == null ? null : new[] { value });
		}

		/// <summary>
		/// In this stub the whole name must match; Unity also reads a name containing '/' as a path
		/// down the hierarchy.
		/// </summary>
		public static GameObject Find(string name) => Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject._transform;
		public override string name { get => _gameObject.name; set => _gameObject.name = value; }
		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
		public void SendMessage(string methodName, object value = null) => _gameObject.SendMessage(methodName, value);
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool _awoken, _started;
		private bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (_awoken && gameObject.activeInHierarchy) Engine.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _routine;
		internal float _waitUntil;
		internal bool _done;

		/// <summary>
		/// In this stub, any yielded value other than WaitForSeconds, a yielded Coroutine included,
		/// resumes on the next frame; Unity waits for a yielded Coroutine to finish.
		/// </summary>
		internal void Step()
		{
			if (_done || Time.time < _waitUntil - 1e-4f) return;
			if (!_routine.MoveNext()) _done = true;
			else if (_routine.Current is WaitForSeconds wait) _waitUntil = Time.time + wait._seconds;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine { _owner = this, _routine = routine };
			Engine._coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopAllCoroutines() => Engine._coroutines.ForEach(c => { if (c._owner == this) c._done = true; });
	}

	/// <summary>
	/// In this stub, rotation is only the z angle in the plane, and x and y angles never move a
	/// point, unlike Unity's 3D rotation. eulerAngles.z is the plain sum of the chain's angles and
	/// is not wrapped into 0 to 360 as Unity returns it.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal List<Transform> _children = new List<Transform>();
		private Vector3 _localPosition, _localEulerAngles, _localScale = Vector3.one;

		public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
		public Vector3 localEulerAngles { get => _localEulerAngles; set => _localEulerAngles = value; }
		public Vector3 localScale { get => _localScale; set => _localScale = value; }
		public Transform parent { get => _parent; set => SetParent(value); }
		public int childCount => _children.Count;
		public Transform root => _parent == null ? this : _parent.root;

		public Vector3 position
		{
			get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
			set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		float WorldAngle => _localEulerAngles.z + (_parent == null ? 0 : _parent.WorldAngle);
		public Vector3 eulerAngles
		{
			get => new Vector3(_localEulerAngles.x, _localEulerAngles.y, WorldAngle);
			set => _localEulerAngles = new Vector3(value.x, value.y, value.z - (_parent == null ? 0 : _parent.WorldAngle));
		}
		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

		static Vector3 Rotate(Vector3 v, float degrees)
		{
			float r = degrees * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
			return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
		}
		static float Divide(float a, float b) => b == 0 ? 0 : a / b;

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 v = Rotate(Vector3.Scale(point, _localScale), _localEulerAngles.z) + _localPosition;
			return _parent == null ? v : _parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 v = Rotate((_parent == null ? point : _parent.InverseTransformPoint(point)) - _localPosition, -_localEulerAngles.z);
			return new Vector3(Divide(v.x, _localScale.x), Divide(v.y, _localScale.y), Divide(v.z, _localScale.z));
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			Vector3 pos = position, euler = eulerAngles, scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			if (_parent != null) _parent._children.Remove(this);
			else Engine._roots.Remove(gameObject);
			_parent = newParent;
			if (newParent != null) newParent._children.Add(this);
			else Engine._roots.Add(gameObject);
			if (worldPositionStays)
			{
				position = pos;
				eulerAngles = euler;
				Vector3 p = newParent == null ? Vector3.one : newParent.lossyScale;
				_localScale = new Vector3(Divide(scale.x, p.x), Divide(scale.y, p.y), Divide(scale.z, p.z));
			}
			Engine.ActiveChanged(gameObject, was);
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
				if ((t = t._children.FirstOrDefault(c => c.name == part)) == null) return null;
			return t;
		}

		public Transform GetChild(int index) => _children[index];
		public int GetSiblingIndex() => _parent == null ? Engine._roots.IndexOf(gameObject) : _parent._children.IndexOf(this);
		/// <summary>
		/// In this stub these do nothing on a root object, while Unity reorders it among the
		/// scene's root objects.
		/// </summary>
		public void SetAsFirstSibling() { _parent?._children.Remove(this); _parent?._children.Insert(0, this); }
		public void SetAsLastSibling() { _parent?._children.Remove(this); _parent?._children.Add(this); }
		public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

		internal void CopyPose(Transform from)
		{
			_localPosition = from._localPosition;
			_localEulerAngles = from._localEulerAngles;
			_localScale = from._localScale;
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// In this stub, anchoredPosition reads and writes localPosition directly, ignoring anchors
		/// and pivot. sizeDelta, offsetMin and offsetMax are separate fields that never update one
		/// another, whereas Unity derives each from the anchors.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
		public Vector2 sizeDelta;
		public Vector2 offsetMin, offsetMax;

		internal bool Contains(Vector3 world)
		{
			Vector3 half = Vector3.Scale(new Vector3(sizeDelta.x, sizeDelta.y), lossyScale) * 0.5f, d = world - position;
			return Math.Abs(d.x) <= Math.Abs(half.x) && Math.Abs(d.y) <= Math.Abs(half.y);
		}
	}

	// The frame loop and the hierarchy: what Unity's player does between the scripts.
	internal static class Engine
	{
		internal static List<GameObject> _roots = new List<GameObject>();
		internal static List<Coroutine> _coroutines = new List<Coroutine>();
		internal static List<Object> _destroyQueue = new List<Object>();
		internal static bool _loading;
		static Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

		internal static void Attach(GameObject go, Transform t)
		{
			go._transform = t;
			t._gameObject = go;
			go._components.Insert(0, t);
		}

		internal static GameObject Root(GameObject go) => go._transform.root.gameObject;

		internal static IEnumerable<GameObject> Tree(GameObject go)
		{
			yield return go;
			foreach (Transform c in go._transform._children.ToList())
				foreach (GameObject g in Tree(c.gameObject)) yield return g;
		}

		internal static IEnumerable<GameObject> SceneObjects() => _roots.ToList().SelectMany(Tree);

		internal static MethodInfo Method(Type type, string name, int args)
		{
			if (_methods.TryGetValue((type, name, args), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
			return _methods[(type, name, args)] = m;
		}

		internal static object Call(object target, string name, object[] args = null)
		{
			MethodInfo m = Method(target.GetType(), name, args?.Length ?? 0);
			try { return m?.Invoke(target, args); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
		}

		internal static void Awake(Component c)
		{
			if (!(c is Behaviour b) || b._awoken) return;
			b._awoken = true;
			Call(b, "Awake");
			if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActive || _loading) return;
			foreach (GameObject g in Tree(go).Where(g => g._activeSelf).ToList())
				foreach (Behaviour b in g._components.OfType<Behaviour>().ToList())
				{
					if (now && !b._awoken) Awake(b);
					else if (b._awoken && b.enabled) Call(b, now ? "OnEnable" : "OnDisable");
					if (!now) _coroutines.ForEach(c => { if (c._owner == b) c._done = true; });
				}
		}

		// As a scene loads, every object is made first and woken after, so Awake finds the whole scene.
		internal static void Load(Action build)
		{
			_loading = true;
			try { build(); }
			finally { _loading = false; }
			foreach (GameObject g in SceneObjects().Where(g => g.activeInHierarchy).ToList())
				foreach (Behaviour b in g._components.OfType<Behaviour>().ToList())
					if (g.activeInHierarchy) Awake(b);
		}

		internal static void Frame()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			EventSystems.EventSystem.Process();
			var behaviours = SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<Behaviour>()).ToList();
			foreach (Behaviour b in behaviours)
				if (!b._started && b._awoken && b.isActiveAndEnabled && !b._destroyed)
				{
					b._started = true;
					if (Call(b, "Start") is IEnumerator routine) ((MonoBehaviour)b).StartCoroutine(routine);
				}
			foreach (Behaviour b in behaviours)
				if (b._started && b.isActiveAndEnabled && !b._destroyed) Call(b, "Update");
			foreach (Coroutine c in _coroutines.ToList())
				if (!c._owner._destroyed) c.Step();
			_coroutines.RemoveAll(c => c._done || c._owner._destroyed);
			while (_destroyQueue.Count > 0)
			{
				Object o = _destroyQueue[0];
				_destroyQueue.RemoveAt(0);
				DestroyNow(o);
			}
			SceneManagement.SceneManager.LoadPending();
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject go)
			{
				foreach (GameObject g in Tree(go).Reverse().ToList())
				{
					foreach (Component c in g._components.ToList()) DestroyComponent(c);
					g._destroyed = true;
				}
				if (go._transform._parent != null) go._transform._parent._children.Remove(go._transform);
				else _roots.Remove(go);
			}
			else if (o is Component c && !(c is Transform))
			{
				DestroyComponent(c);
				c.gameObject._components.Remove(c);
			}
			else o._destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is Behaviour b && b._awoken)
			{
				if (b.isActiveAndEnabled) Call(b, "OnDisable");
				Call(b, "OnDestroy");
			}
			c._destroyed = true;
		}

		internal static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(source, map);
			foreach (var pair in map.ToList())
				if (pair.Key is Component from && !(from is Transform))
					CopyFields(from, (Component)pair.Value, map);
			copy.name = source.name + "(Clone)";
			copy._transform._parent = parent;
			if (parent != null) parent._children.Add(copy._transform);
			else _roots.Add(copy);
			ActiveChanged(copy, false);
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var transform = (Transform)Activator.CreateInstance(source._transform.GetType());
			if (transform is RectTransform rt)
			{
				var from = (RectTransform)source._transform;
				rt.sizeDelta = from.sizeDelta;
				rt.offsetMin = from.offsetMin;
				rt.offsetMax = from.offsetMax;
			}
			transform.CopyPose(source._transform);
			var copy = new GameObject(source.name, transform) { _activeSelf = source._activeSelf };
			map[source] = copy;
			map[source._transform] = transform;
			foreach (Component c in source._components.Skip(1))
			{
				var made = (Component)Activator.CreateInstance(c.GetType());
				made._gameObject = copy;
				copy._components.Add(made);
				map[c] = made;
			}
			foreach (Transform child in source._transform._children)
			{
				Transform t = CloneTree(child.gameObject, map)._transform;
				t._parent = transform;
				transform._children.Add(t);
			}
			return copy;
		}

		// Copies what Unity would serialize: public and [SerializeField] fields, and the stand-ins' own state.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Namespace?.StartsWith("UnityEngine") == true;
					if (serialized && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
						f.SetValue(to, MapValue(f.GetValue(from), map));
				}
		}

		internal static object MapValue(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case Events.UnityEventBase e: return e.CloneMapped(v => MapValue(v, map));
				case IList list when value.GetType().IsGenericType:
					var copy = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list) copy.Add(MapValue(item, map));
					return copy;
				// In this stub, arrays and plain class objects fall through here by reference, so
				// the clone shares them with its source; Unity's serialization gives the clone its
				// own copies.
				default: return value;
			}
		}
	}
}
