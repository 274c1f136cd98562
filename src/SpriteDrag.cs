/*
 * Drags a sprite with the pointer. Begin-drag remembers its local position, stops its tweens and
 * raises onPick. Each drag adds the pointer delta to its position. End-drag raises onDrop, and a
 * listener may then call BackPosition to tween it back to where it was picked.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SpriteDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public UnityEvent<GameObject> onPick = new UnityEvent<GameObject>();
	public UnityEvent<GameObject> onDrop = new UnityEvent<GameObject>();
	private Collider2D _collider;
	private Vector3 _pickPosition;
	private bool _dragging;

	void Awake()
	{
		_collider = GetComponent<Collider2D>();
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// A press on a child's collider must not pick it while its own collider is off.
		if (!_collider.enabled) return;
		_dragging = true;
		// BackPosition returns here; if nothing has been picked yet, the value is the zero vector.
		_pickPosition = transform.localPosition;
		transform.DOKill();
		onPick.Invoke(gameObject);
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (_dragging) transform.position += (Vector3)eventData.delta;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!_dragging) return;
		_dragging = false;
		onDrop.Invoke(gameObject);
	}

	public void BackPosition()
	{
		transform.DOLocalMove(_pickPosition, 0.3f);
	}
}
