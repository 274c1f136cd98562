/*
 * Drags an object while its CollisionTriggerTool allows it, tilting and scaling it during the
 * drag. On release the object stays where it is if the tool reports a target hit; otherwise it
 * goes back to the parent, position, rotation and scale saved in Start. OnEndDrag, StopDrag
 * followed by BackPosition, and BackPosition alone all pass through EndDrag, which raises
 * onEndDrag once per drag. OnTweenOverAction fires when the return tween ends.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UGUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public enum DragBackEffect { TweenPosition, TweenScale }

	public Transform triggerPos;
	public DragBackEffect backEffect;
	public float dragChangeRotate;
	public float dragChangeScale = 1;
	public UnityEvent onBeginDrag = new UnityEvent();
	public UnityEvent onEndDrag = new UnityEvent();
	public event Action<GameObject> OnTweenOverAction;
	public bool IsDragging { get; private set; }

	private CollisionTriggerTool _tool;
	private UIToolCompleteCheck _check;
	private Transform _parent;
	private Vector3 _position, _rotation, _scale;
	// A drag stopped by SetDragEnable(false) still owes its onEndDrag, which BackPosition raises.
	private bool _endPending;
	private bool _returning;

	void Start()
	{
		_tool = GetComponent<CollisionTriggerTool>();
		_check = GetComponent<UIToolCompleteCheck>();
		_parent = transform.parent;
		_position = transform.localPosition;
		_rotation = transform.localEulerAngles;
		_scale = transform.localScale;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (_returning || !_tool.dragEnable || (_check && (!_check.touchEnable || _check.clickTool))) return;
		IsDragging = _endPending = true;
		// Tilt and scale start from the saved rest values, not the current ones; for example, rest
		// z 10 with dragChangeRotate 15 gives 25.
		transform.localEulerAngles = _rotation + new Vector3(0, 0, dragChangeRotate);
		transform.localScale = _scale * dragChangeScale;
		onBeginDrag.Invoke();
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (IsDragging) transform.position += (Vector3)eventData.delta;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!IsDragging) return;
		EndDrag();
		// HitTarget is asked only after onEndDrag listeners have run.
		if (!_tool.HitTarget()) BackPosition();
	}

	internal void StopDrag()
	{
		IsDragging = false;
	}

	private void EndDrag()
	{
		IsDragging = false;
		if (!_endPending) return;
		_endPending = false;
		onEndDrag.Invoke();
	}

	public void BackPosition()
	{
		EndDrag();
		if (transform.parent != _parent) transform.SetParent(_parent);
		// Killing first stops an earlier return, so its OnComplete cannot clear _returning while
		// this one still runs.
		transform.DOKill();
		// While this is set, OnBeginDrag refuses new drags until the scale tween completes.
		_returning = true;
		if (backEffect == DragBackEffect.TweenScale)
		{
			transform.localPosition = _position;
			transform.localEulerAngles = _rotation;
			// This branch snaps position and rotation back and grows the object from zero scale.
			// Both branches end through the scale tween below.
			transform.localScale = Vector3.zero;
		}
		else
		{
			transform.DOLocalMove(_position, 0.3f);
			transform.DOLocalRotate(_rotation, 0.3f);
		}
		transform.DOScale(_scale, 0.3f).OnComplete(() =>
		{
			_returning = false;
			if (OnTweenOverAction != null) OnTweenOverAction(gameObject);
		});
	}
}
