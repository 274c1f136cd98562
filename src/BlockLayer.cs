/*
 * Puts full-screen invisible click blockers under the Canvas as a stack. Each Show pushes one;
 * each Remove pops the newest and destroys it, optionally after a delay. Calls therefore pair up,
 * and Remove with nothing shown throws from Stack.Pop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class BlockLayer
{
	private static readonly Stack<GameObject> _layers = new Stack<GameObject>();

	public static void Show(string name)
	{
		GameObject layer = new GameObject(name, typeof(RectTransform), typeof(Image));
		RectTransform rect = layer.GetComponent<RectTransform>();
		rect.SetParent(GameObject.Find("Canvas").transform, false);
		// 100000 units square, so the layer covers the canvas at any resolution; a clear colour
		// with raycastTarget on blocks clicks without being seen.
		rect.sizeDelta = new Vector2(100000, 100000);
		Image image = layer.GetComponent<Image>();
		image.color = Color.clear;
		image.raycastTarget = true;
		_layers.Push(layer);
	}

	public static void Remove(float delay = 0)
	{
		// The coroutine runs on the AudioManager, because this static class has no MonoBehaviour
		// of its own and that object survives scene loads.
		AudioManager.Instance.StartCoroutine(DestroyAfter(_layers.Pop(), delay));
	}

	private static IEnumerator DestroyAfter(GameObject layer, float delay)
	{
		if (delay > 0)
			yield return new WaitForSeconds(delay);
		Object.Destroy(layer);
	}
}
