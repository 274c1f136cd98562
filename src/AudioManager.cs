/*
 * Lazily created singleton that survives scene loads and owns every AudioSource it plays. A
 * one-shot effect gets a fresh source that is destroyed after its delay plus the clip's length.
 * Music sources are tracked by path so they can be stopped later, and a path never plays twice at
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	private static AudioManager _instance;
	public static AudioManager Instance
	{
		get
		{
			// The first access to Instance creates the object; DontDestroyOnLoad keeps it, and the
			// coroutines it runs, alive across scene changes.
			if (_instance == null)
			{
				GameObject go = new GameObject("AudioManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<AudioManager>();
			}
			return _instance;
		}
	}

	private readonly Dictionary<string, AudioSource> _music = new Dictionary<string, AudioSource>();

	private AudioSource CreateSource(string path, float volume)
	{
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = Resources.Load<AudioClip>(path);
		source.volume = volume;
		return source;
	}

	public void PlaySoundEffect(string path, float volume = 1f, float delay = 0f)
	{
		AudioSource source = CreateSource(path, volume);
		source.PlayDelayed(delay);
		StartCoroutine(DestroyAfter(source, delay + source.clip.length));
	}

	private IEnumerator DestroyAfter(AudioSource source, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		Destroy(source);
	}

	public void PlayMusic(string path, float volume = 1f, bool loop = true, bool stopOthers = true)
	{
		if (stopOthers)
			foreach (string playing in new List<string>(_music.Keys))
				StopMusicByPath(playing);
		// Stops any source already playing this path, even when stopOthers is false, so replaying
		// never leaves two sources.
		StopMusicByPath(path);
		AudioSource source = CreateSource(path, volume);
		source.loop = loop;
		source.Play();
		_music[path] = source;
	}

	public void StopMusicByPath(string path)
	{
		AudioSource source;
		if (_music.TryGetValue(path, out source))
		{
			source.Stop();
			Destroy(source);
			_music.Remove(path);
		}
	}
}
