/*
 * Tool that wipes foam. RefreshTotalFoamCount collects every child named Foam under the targets.
 * Each Hover then destroys the foam within cleanRadius of the trigger point. Once the cleared
 * share reaches doneRatio, onDone fires, at most once per refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FoamCleanTool : CollisionTriggerTool
{
	public UnityEvent<FoamCleanTool> onDone = new UnityEvent<FoamCleanTool>();
	public float cleanRadius = 0.5f;
	public float doneRatio = 0.8f;
	private List<Transform> _foams = new List<Transform>();
	private int _total;
	private bool _done;

	/// <summary>
	/// Has to be called after the foam exists, for example once FoamTool has laid it; until then
	/// _total is 0 and onDone never fires.
	/// </summary>
	public void RefreshTotalFoamCount()
	{
		_foams.Clear();
		foreach (Collider2D target in targets)
			foreach (Transform t in target.GetComponentsInChildren<Transform>())
				if (t.name == "Foam") _foams.Add(t);
		_total = _foams.Count;
		_done = false;
	}

	protected override void Hover()
	{
		base.Hover();
		Vector3 point = drager.triggerPos.position;
		_foams.RemoveAll(f =>
		{
			if (((Vector2)(f.position - point)).magnitude > cleanRadius) return false;
			Destroy(f.gameObject);
			return true;
		});
		// With 30 foams and a doneRatio of 0.8, onDone fires once 24 of them have been wiped.
		if (_done || _total == 0 || _total - _foams.Count < _total * doneRatio) return;
		_done = true;
		onDone.Invoke(this);
	}

	public void RemoveAllFoam()
	{
		foreach (Transform f in _foams) Destroy(f.gameObject);
		_foams.Clear();
	}
}
