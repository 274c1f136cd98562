using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

// Lives in the scene (not kept across loads), so a pending onEnd dies with the story that asked for it.
public class AudioHelper : MonoBehaviour
{
	private static AudioHelper _instance;
	public static AudioHelper Instance
	{
		get
		{
			if (_instance == null)
				_instance = new GameObject("AudioHelper").AddComponent<AudioHelper>();
			return _instance;
		}
	}

	public void PlaySoundEffect(string path, float volume = 1f, float delay = 0f)
	{
		AudioManager.Instance.PlaySoundEffect(path, volume, delay);
	}

	public float PlaySoundEffectWithText(string path, string text, bool right, Action onEnd)
	{
		float length = Resources.Load<AudioClip>(path).length;
		AudioManager.Instance.PlaySoundEffect(path);
		Object.FindObjectOfType<BottomText>().ShowText(text, right);
		// One line shows at a time: the end of the line it replaces must not run.
		StopAllCoroutines();
		StartCoroutine(CallAfter(length, onEnd));
		return length;
	}

	private IEnumerator CallAfter(float seconds, Action callBack)
	{
		yield return new WaitForSeconds(seconds);
		callBack();
	}
}
