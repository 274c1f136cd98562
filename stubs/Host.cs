// Stand-in for Unity's player loop as seen from outside: the host steps frames, moves the one pointer, and
// registers the prefabs and scene builders that Unity would load from assets. Only example/ and tests/ call it.
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++) Engine.Frame();
		}

		public static void Press(Vector3 worldPoint)
		{
			Input._position = worldPoint;
			Input._held = true;
			Input._downFrame = Time.frameCount + 1;
		}

		public static void MoveTo(Vector3 worldPoint) => Input._position = worldPoint;

		public static void Release()
		{
			Input._held = false;
			Input._upFrame = Time.frameCount + 1;
		}

		// A prefab is an asset: it stays out of the scene, so nothing under it wakes or updates.
		public static void RegisterPrefab(string name, GameObject prefab)
		{
			prefab._isAsset = true;
			Engine._roots.Remove(prefab);
			Resources._prefabs[name] = prefab;
		}

		public static void RegisterScene(string name, Action build) => SceneManager._builders[name] = build;

		public static void Reset()
		{
			foreach (GameObject root in Engine._roots.ToList()) Engine.DestroyNow(root);
			Engine._coroutines.Clear();
			Engine._destroyQueue.Clear();
			Resources._prefabs.Clear();
			SceneManager._builders.Clear();
			SceneManager.Reset();
			PlayerPrefs._values.Clear();
			EventSystems.EventSystem.Reset();
			Input._held = false;
			Random._random = new System.Random(1);
			Time.time = 0;
		}
	}
}
