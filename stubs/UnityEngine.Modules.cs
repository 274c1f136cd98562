// Stand-in for Unity's rendering, animation, audio, physics, input, resources, prefs, JSON and scene modules.
// Nothing is drawn or heard: art and sound are blank placeholders that only keep their names and lengths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public class Sprite : Object { }

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, unlike Unity, which returns null when no shader has
		/// that name.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		private Color[] _pixels;
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			_pixels = Enumerable.Repeat(Color.clear, width * height).ToArray();
		}
		/// <summary>
		/// Out-of-range coordinates are dropped here, while Unity clamps or repeats them according
		/// to the wrap mode. Apply does nothing here.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
		public void Apply() { }
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public Material(Shader shader) { name = shader.name; }
	}

	public class Renderer : Component
	{
		public string sortingLayerName = "Default";
		public int sortingOrder;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class ParticleSystem : Component
	{
		private float _playedAt = float.NegativeInfinity;
		public void Play() => _playedAt = Time.time;
		/// <summary>
		/// Reports playing for exactly one second after Play, unlike Unity, where it depends on the
		/// system's duration and particles.
		/// </summary>
		public bool isPlaying => Time.time - _playedAt < 1f;
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Returns any camera, and ScreenToWorldPoint returns its input unchanged, unlike Unity,
		/// which uses the MainCamera-tagged camera and converts the point.
		/// </summary>
		public static Camera main => Object.FindObjectOfType<Camera>();
		public Vector3 ScreenToWorldPoint(Vector3 position) => position;
	}

	public struct AnimatorStateInfo
	{
		internal string _name;
		public float normalizedTime;
		public bool IsName(string name) => _name == name;
	}

	// Every state is a blank clip of one second; normalized time runs at speed.
	public class Animator : Behaviour
	{
		public float speed = 1;
		private string _state;
		private float _time;
		public void Play(string stateName) { _state = stateName; _time = 0; }
		public void CrossFade(string stateName, float transitionDuration) => Play(stateName);
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { _name = _state, normalizedTime = _time };
		void Update() { if (_state != null) _time += Time.deltaTime * speed; }
	}

	public class AudioClip : Object
	{
		public float length => 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public void Play() { }
		public void PlayDelayed(float delay) { }
		public void Stop() { }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public bool OverlapPoint(Vector2 point) => isActiveAndEnabled && Contains(point - (Vector2)transform.position, transform.lossyScale);
		internal virtual bool Contains(Vector2 offset, Vector3 scale) => false;
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal override bool Contains(Vector2 offset, Vector3 scale) => offset.magnitude <= radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override bool Contains(Vector2 offset, Vector3 scale) =>
			Math.Abs(offset.x) <= size.x * Math.Abs(scale.x) / 2 && Math.Abs(offset.y) <= size.y * Math.Abs(scale.y) / 2;
	}

	public static class Physics2D
	{
		// The collider nearest the camera (lowest world z) takes the point; later in the hierarchy wins a tie.
		public static Collider2D OverlapPoint(Vector2 point)
		{
			Collider2D best = null;
			foreach (Collider2D c in Engine.SceneObjects().SelectMany(g => g._components.OfType<Collider2D>()))
				if (c.OverlapPoint(point) && (best == null || c.transform.position.z <= best.transform.position.z)) best = c;
			return best;
		}
	}

	public static class Input
	{
		internal static Vector3 _position;
		internal static bool _held;
		internal static int _downFrame = -1, _upFrame = -1;
		public static Vector3 mousePosition => _position;
		public static bool GetMouseButtonDown(int button) => _downFrame == Time.frameCount;
		public static bool GetMouseButton(int button) => _held || GetMouseButtonDown(button);
		public static bool GetMouseButtonUp(int button) => _upFrame == Time.frameCount;
	}

	public static class Resources
	{
		internal static Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

		public static T Load<T>(string path) where T : Object
		{
			Type t = typeof(T);
			if (t == typeof(GameObject)) return _prefabs.TryGetValue(path, out GameObject prefab) ? (T)(Object)prefab : null;
			// Any path gives a named placeholder clip or sprite, never null, unlike Unity, which
			// returns null for a missing asset.
			if (t == typeof(AudioClip) || t == typeof(Sprite))
			{
				var placeholder = (T)Activator.CreateInstance(t);
				placeholder.name = path;
				return placeholder;
			}
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			file = new[] { ".txt", ".json", ".bytes" }.Select(ext => file + ext).FirstOrDefault(File.Exists);
			return t == typeof(TextAsset) && file != null ? (T)(Object)new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) } : null;
		}
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory here, unlike Unity, which saves them to disk.
		/// </summary>
		internal static Dictionary<string, object> _values = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out object v) ? (int)v : defaultValue;
		public static void SetInt(string key, int value) => _values[key] = value;
	}

	public static class JsonUtility
	{
		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		internal static Dictionary<string, Action> _builders = new Dictionary<string, Action>();
		static string _active = "", _pending;

		public static Scene GetActiveScene() => new Scene { name = _active };
		public static void LoadScene(string sceneName) => _pending = sceneName;

		// Unity loads the scene at the end of the frame: what is not kept is destroyed, then the new scene is built.
		internal static void LoadPending()
		{
			if (_pending == null) return;
			_active = _pending;
			_pending = null;
			foreach (GameObject root in Engine._roots.Where(g => !g._dontDestroy).ToList()) Engine.DestroyNow(root);
			if (_builders.TryGetValue(_active, out Action build)) Engine.Load(build);
		}

		internal static void Reset() { _active = ""; _pending = null; }
	}
}
