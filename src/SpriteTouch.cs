/*
 * Raises onClick each time the event system reports a pointer click on this object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SpriteTouch : MonoBehaviour, IPointerClickHandler
{
	public UnityEvent onClick = new UnityEvent();
	public int layerMask;

	public void OnPointerClick(PointerEventData eventData)
	{
		onClick.Invoke();
	}
}
