/*
 * Each frame while its UGUIDrag is dragging, checks the trigger point against the targets in list
 * order. The first hit becomes currentCollider and Hover runs, firing onHover; subclasses extend
 * Hover. A looping hover sound starts on the first hit and stops as soon as nothing is hit.
 * RemoveCurrentCollider drops a finished target and calls back once none remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CollisionTriggerTool : MonoBehaviour
{
	public UGUIDrag drager;
	public Collider2D currentCollider;
	public List<Collider2D> targets = new List<Collider2D>();
	public string hoverSound;
	public UnityEvent<CollisionTriggerTool> onHover = new UnityEvent<CollisionTriggerTool>();
	public UnityEvent<CollisionTriggerTool> onClick = new UnityEvent<CollisionTriggerTool>();
	internal bool dragEnable = true;
	private bool _soundOn;

	void Update()
	{
		// When the drag is not active this counts as no hit, so the hover sound stops as soon as
		// the drag ends.
		Collider2D hit = drager.IsDragging ? HitTarget() : null;
		if (hit && !_soundOn && !string.IsNullOrEmpty(hoverSound))
		{
			_soundOn = true;
			// Played as music with stopOthers false, so it loops beside other music and can be
			// stopped by its path.
			AudioManager.Instance.PlayMusic(hoverSound, 1, true, false);
		}
		else if (!hit) StopSounds();
		if (!hit) return;
		currentCollider = hit;
		Hover();
	}

	protected virtual void Hover()
	{
		onHover.Invoke(this);
	}

	internal Collider2D HitTarget()
	{
		foreach (Collider2D c in targets)
			if (c.OverlapPoint(drager.triggerPos.position)) return c;
		return null;
	}

	public void SetDragEnable(bool enable)
	{
		dragEnable = enable;
		if (!enable) drager.StopDrag();
	}

	public void RemoveCurrentCollider(Action onAllRemoved, bool disableCollider = false)
	{
		targets.Remove(currentCollider);
		if (disableCollider) currentCollider.enabled = false;
		// The callback runs on every call that finds the list empty, including a repeat call after
		// the last target is already gone.
		if (targets.Count == 0) onAllRemoved();
	}

	public void StopSounds()
	{
		if (!_soundOn) return;
		_soundOn = false;
		AudioManager.Instance.StopMusicByPath(hoverSound);
	}
}
