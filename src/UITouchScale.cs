using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UITouchScale : MonoBehaviour, IPointerClickHandler
{
	public UnityEvent onTouchClick = new UnityEvent();
	private Vector3 _scale;

	void Awake()
	{
		_scale = transform.localScale;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// The listener may destroy this component, so the tween keeps its own transform and scale.
		Transform t = transform;
		Vector3 scale = _scale;
		t.DOKill();
		t.DOScale(scale * 1.2f, 0.1f).OnComplete(() => t.DOScale(scale, 0.1f));
		onTouchClick.Invoke();
	}
}
