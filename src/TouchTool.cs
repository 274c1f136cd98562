/*
 * Raises OnTouchDown on every pointer press on this object, except while SetTouchEnable(false) has
 * turned it off; it starts on.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class TouchTool : MonoBehaviour, IPointerDownHandler
{
	public UnityEvent OnTouchDown = new UnityEvent();
	private bool _touchEnable = true;

	public void SetTouchEnable(bool enable)
	{
		_touchEnable = enable;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (_touchEnable) OnTouchDown.Invoke();
	}
}
