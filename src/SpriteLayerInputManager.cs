/*
 * Polls the left mouse button every frame and turns it into press, move and release events for the
 * collider under the pointer. The events go through the one instance stored in Instance by Awake.
 */
using System;
using UnityEngine;

public class SpriteLayerInputManager : MonoBehaviour
{
	public class TouchEvent
	{
		public GameObject pressObject;
		public Vector3 delta;
	}

	public static SpriteLayerInputManager Instance;
	public event Action<TouchEvent> OnTouchDown, OnTouchMove, OnTouchUp;
	private TouchEvent _touch;
	private Vector3 _lastPosition;

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		if (Input.GetMouseButtonDown(0))
		{
			Collider2D hit = Physics2D.OverlapPoint(position);
			// One TouchEvent serves the whole gesture, so listeners receive the same object and
			// its delta changes between calls.
			_touch = new TouchEvent { pressObject = hit ? hit.gameObject : null };
			_lastPosition = position;
			if (OnTouchDown != null) OnTouchDown(_touch);
		}
		else if (_touch != null && Input.GetMouseButton(0))
		{
			// The delta is the world movement since the last frame; for example, moving from (1,2)
			// to (1.5,2) gives (0.5,0).
			_touch.delta = position - _lastPosition;
			_lastPosition = position;
			if (OnTouchMove != null) OnTouchMove(_touch);
		}
		// This check stands apart from the else-if, so a press and release in one frame still
		// raise TouchUp after TouchDown.
		if (_touch != null && Input.GetMouseButtonUp(0))
		{
			if (OnTouchUp != null) OnTouchUp(_touch);
			_touch = null;
		}
	}
}
