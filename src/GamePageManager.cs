/*
 * Base page manager whose Start runs Init, then each unlock hook that UnlockManager reports as
 * applying, then OnLoadingRemoved, always in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GamePageManager : BasePageManager
{
	[HideInInspector]
	public ParticleSystem levelfinishParticle, quanpingParticle, quanpingsmallParticle;
	public List<string> praiseSounds = new List<string>();

	protected virtual void Start()
	{
		Init();
		if (UnlockManager.instance.GetUnlockAllContent())
			OnUnlockContents();
		if (UnlockManager.instance.GetUnlockFullVersion())
			OnUnlockLevels();
		OnLoadingRemoved();
	}

	protected virtual void Init() { }

	protected virtual void OnLoadingRemoved() { }

	protected virtual void OnUnlockContents() { }

	protected virtual void OnUnlockLevels() { }

	// No level of this program is sold on its own: every scene is open.
	public void ShowSceneLock(string sceneName, Action onUnlocked)
	{
		onUnlocked();
	}

	public void PlayRandomSoundImmediately()
	{
		// Random.Range with int bounds excludes the upper bound, so each praise sound can be
		// picked; an empty list throws.
		AudioManager.Instance.PlaySoundEffect(praiseSounds[Random.Range(0, praiseSounds.Count)]);
	}
}
