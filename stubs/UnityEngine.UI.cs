// Stand-in for Unity's events (UnityEngine.Events), pointer events (UnityEngine.EventSystems) and UI (UnityEngine.UI).
// Not Unity's code: a press raycasts the UI, then the 2D colliders, and the events reach the handlers under it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public abstract class UnityEventBase
	{
		// What a scene or prefab serializes: a target, a method name and an optional fixed argument.
		internal List<(Object target, string method, object argument)> _persistent = new List<(Object, string, object)>();

		public void AddPersistentListener(Object target, string methodName) => _persistent.Add((target, methodName, null));
		public void AddPersistentListener(Object target, string methodName, object argument) => _persistent.Add((target, methodName, argument));

		internal UnityEventBase CloneMapped(Func<object, object> map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType());
			copy._persistent = _persistent.Select(p => ((Object)map(p.target), p.method, map(p.argument))).ToList();
			return copy;
		}

		protected void InvokePersistent(object[] dynamicArgs)
		{
			foreach (var (target, method, argument) in _persistent.ToList())
				if (target != null)
					Engine.Call(target, method, argument != null ? new[] { argument } : Engine.Method(target.GetType(), method, 1) != null ? dynamicArgs : null);
		}
	}

	public class UnityEvent : UnityEventBase
	{
		private List<Action> _listeners = new List<Action>();
		public void AddListener(Action call) => _listeners.Add(call);
		public void RemoveAllListeners() => _listeners.Clear();
		public void Invoke()
		{
			InvokePersistent(new object[0]);
			foreach (Action call in _listeners.ToList()) call();
		}
	}

	public class UnityEvent<T> : UnityEventBase
	{
		/// <summary>
		/// Only persistent listeners run here, because this event has no AddListener, unlike
		/// Unity's UnityEvent&lt;T&gt;.
		/// </summary>
		public void Invoke(T arg) => InvokePersistent(new object[] { arg });
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 position;
		public Vector2 delta;
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	// Not a component here: the one pointer of the host is processed at the start of every frame.
	public static class EventSystem
	{
		static GameObject _pressed, _dragTarget, _clickTarget;
		static bool _dragging;
		static PointerEventData _data;

		static IEnumerable<T> Handlers<T>(GameObject go) =>
			go == null ? Enumerable.Empty<T>() : go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);

		static GameObject HandlerOf<T>(GameObject hit)
		{
			for (Transform t = hit?.transform; t != null; t = t.parent)
				if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
			return null;
		}

		static void Execute<T>(GameObject go, Action<T> call)
		{
			foreach (T h in Handlers<T>(go).ToList()) call(h);
		}

		internal static GameObject Raycast(Vector3 point)
		{
			UI.Image top = Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<UI.Image>())
				.LastOrDefault(i => i.enabled && i.raycastTarget && ((RectTransform)i.transform).Contains(point));
			return top != null ? top.gameObject : Physics2D.OverlapPoint(point)?.gameObject;
		}

		internal static void Process()
		{
			Vector2 position = Input.mousePosition;
			if (Input.GetMouseButtonDown(0))
			{
				_pressed = Raycast(position);
				_data = new PointerEventData { position = position };
				_dragTarget = HandlerOf<IDragHandler>(_pressed) ?? HandlerOf<IBeginDragHandler>(_pressed);
				_clickTarget = HandlerOf<IPointerClickHandler>(_pressed);
				_dragging = false;
				Execute<IPointerDownHandler>(HandlerOf<IPointerDownHandler>(_pressed), h => h.OnPointerDown(_data));
			}
			else if (_data != null && Input.GetMouseButton(0) && position != _data.position)
			{
				_data.delta = position - _data.position;
				_data.position = position;
				// A drag begins on any movement, unlike Unity, which first waits for the pointer
				// to pass a pixel threshold.
				if (!_dragging && _dragTarget != null)
				{
					_dragging = true;
					Execute<IBeginDragHandler>(_dragTarget, h => h.OnBeginDrag(_data));
				}
				if (_dragging) Execute<IDragHandler>(_dragTarget, h => h.OnDrag(_data));
			}
			if (Input.GetMouseButtonUp(0) && _data != null)
			{
				PointerEventData data = _data;
				_data = null;
				data.delta = Vector2.zero;
				if (_dragging) Execute<IEndDragHandler>(_dragTarget, h => h.OnEndDrag(data));
				else if (_clickTarget != null && HandlerOf<IPointerClickHandler>(Raycast(position)) == _clickTarget)
					Execute<IPointerClickHandler>(_clickTarget, h => h.OnPointerClick(data));
			}
		}

		internal static void Reset()
		{
			_pressed = _dragTarget = _clickTarget = null;
			_data = null;
			_dragging = false;
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Button : MonoBehaviour, EventSystems.IPointerClickHandler
	{
		public Events.UnityEvent onClick = new Events.UnityEvent();
		/// <summary>
		/// Clicks always invoke here, since there is no interactable flag, unlike Unity's Button.
		/// </summary>
		public void OnPointerClick(EventSystems.PointerEventData eventData) => onClick.Invoke();
	}
}
