// Stand-in for DOTween (DG.Tweening): tweens advanced every frame by a hidden updater object.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
	/// <summary>
	/// Only these eases exist here, while DOTween offers many more.
	/// </summary>
	public enum Ease { Linear, InOutSine, OutQuad, InOutQuad, OutQuart, InBack, OutBack, InOutBack }

	public enum RotateMode { Fast }

	public abstract class Tween
	{
		internal Object target;
		internal float delay, duration, elapsed;
		internal Ease ease = Ease.OutQuad;
		internal bool relative, started, killed;
		internal Action onComplete;

		protected abstract void Begin();
		protected abstract void Apply(float t);

		internal void Step(float dt)
		{
			// `is not null` is a reference test, `== null` is Unity's destroyed test.
			if (target is not null && target == null) { killed = true; return; }
			elapsed += dt;
			if (elapsed < delay) return;
			if (!started) { started = true; Begin(); }
			float p = duration <= 0 ? 1 : Mathf.Min(1, (elapsed - delay) / duration);
			Apply(Evaluate(ease, p));
			if (p < 1) return;
			killed = true;
			onComplete?.Invoke();
		}

		static float Evaluate(Ease ease, float t)
		{
			const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1;
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
				case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2;
				case Ease.OutQuart: return 1 - (1 - t) * (1 - t) * (1 - t) * (1 - t);
				case Ease.InBack: return c3 * t * t * t - c1 * t * t;
				case Ease.OutBack: return 1 + c3 * (t - 1) * (t - 1) * (t - 1) + c1 * (t - 1) * (t - 1);
				case Ease.InOutBack:
					return t < 0.5f
						? 2 * t * 2 * t * ((c2 + 1) * 2 * t - c2) / 2
						: ((2 * t - 2) * (2 * t - 2) * ((c2 + 1) * (t * 2 - 2) + c2) + 2) / 2;
				default: return 1 - (1 - t) * (1 - t);
			}
		}
	}

	public sealed class Tweener<T> : Tween
	{
		readonly Func<T> _getter;
		readonly Action<T> _setter;
		readonly Func<T, T, float, T> _lerp;
		readonly Func<T, T, T> _add;
		readonly T _value;
		T _start, _end;

		internal Tweener(Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
		{
			this.target = target;
			this.duration = duration;
			_getter = getter;
			_setter = setter;
			_value = endValue;
			_lerp = lerp;
			_add = add;
			TweenUpdater.Add(this);
		}

		protected override void Begin()
		{
			_start = _getter();
			_end = relative ? _add(_start, _value) : _value;
		}

		protected override void Apply(float t) => _setter(_lerp(_start, _end, t));
	}

	sealed class TweenUpdater : MonoBehaviour
	{
		static TweenUpdater _instance;
		readonly List<Tween> _tweens = new List<Tween>();

		internal static void Add(Tween tween)
		{
			if (_instance == null)
			{
				var go = new GameObject("[DOTween]");
				Object.DontDestroyOnLoad(go);
				_instance = go.AddComponent<TweenUpdater>();
			}
			_instance._tweens.Add(tween);
		}

		internal static void Kill(Object target)
		{
			if (_instance == null) return;
			foreach (var t in _instance._tweens)
				if (ReferenceEquals(t.target, target)) t.killed = true;
		}

		void Update()
		{
			foreach (var t in _tweens.ToArray())
				if (!t.killed) t.Step(Time.deltaTime);
			_tweens.RemoveAll(t => t.killed);
		}
	}

	public static class DOTween
	{
		public static Tweener<float> To(Func<float> getter, Action<float> setter, float endValue, float duration)
			=> ShortcutExtensions.Float(null, getter, setter, endValue, duration);

		/// <summary>
		/// SetRelative on this colour tween fails in Begin because no add function is passed,
		/// unlike DOTween, which adds the end colour to the start.
		/// </summary>
		public static Tweener<Color> To(Func<Color> getter, Action<Color> setter, Color endValue, float duration)
			=> new Tweener<Color>(null, getter, setter, endValue, duration, (a, b, t) => new Color(
				Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t)), null);

		internal static float Lerp(float a, float b, float t) => a + (b - a) * t;
	}

	public static class ShortcutExtensions
	{
		internal static Tweener<float> Float(Object target, Func<float> getter, Action<float> setter, float endValue, float duration, bool angle = false)
			=> new Tweener<float>(target, getter, setter, endValue, duration,
				angle ? (a, b, t) => a + Turn(a, b) * t : DOTween.Lerp, (a, b) => a + b);

		internal static Tweener<Vector3> Vector(Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, float jumpPower = 0, int jumps = 0)
			=> new Tweener<Vector3>(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t + new Vector3(0, jumpPower * Arc(t * jumps), 0), (a, b) => a + b);

		static float Turn(float from, float to)
		{
			float d = (to - from) % 360;
			return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
		}

		static float Arc(float x)
		{
			float f = x % 1;
			return 4 * f * (1 - f);
		}

		static Tweener<float> Axis(Object target, Func<Vector3> getter, Action<Vector3> setter, int axis, float endValue, float duration, bool angle = false)
			=> Float(target, () => axis == 0 ? getter().x : axis == 1 ? getter().y : getter().z, f =>
			{
				Vector3 v = getter();
				if (axis == 0) v.x = f; else if (axis == 1) v.y = f; else v.z = f;
				setter(v);
			}, endValue, duration, angle);

		public static Tweener<Vector3> DOMove(this Transform t, Vector3 endValue, float duration) => Vector(t, () => t.position, v => t.position = v, endValue, duration);
		public static Tweener<float> DOMoveX(this Transform t, float endValue, float duration) => Axis(t, () => t.position, v => t.position = v, 0, endValue, duration);
		public static Tweener<float> DOMoveY(this Transform t, float endValue, float duration) => Axis(t, () => t.position, v => t.position = v, 1, endValue, duration);
		public static Tweener<Vector3> DOLocalMove(this Transform t, Vector3 endValue, float duration) => Vector(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);
		public static Tweener<float> DOLocalMoveX(this Transform t, float endValue, float duration) => Axis(t, () => t.localPosition, v => t.localPosition = v, 0, endValue, duration);
		public static Tweener<float> DOLocalMoveY(this Transform t, float endValue, float duration) => Axis(t, () => t.localPosition, v => t.localPosition = v, 1, endValue, duration);
		public static Tweener<float> DOLocalMoveZ(this Transform t, float endValue, float duration) => Axis(t, () => t.localPosition, v => t.localPosition = v, 2, endValue, duration);
		public static Tweener<Vector3> DOScale(this Transform t, Vector3 endValue, float duration) => Vector(t, () => t.localScale, v => t.localScale = v, endValue, duration);
		public static Tweener<Vector3> DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);
		public static Tweener<float> DOScaleY(this Transform t, float endValue, float duration) => Axis(t, () => t.localScale, v => t.localScale = v, 1, endValue, duration);

		/// <summary>
		/// Only endValue.z is tweened here and a float tweener is returned, unlike DOTween, which
		/// rotates all three axes.
		/// </summary>
		public static Tweener<float> DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
			=> Axis(t, () => t.eulerAngles, v => t.eulerAngles = v, 2, endValue.z, duration, true);

		public static Tweener<float> DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
			=> Axis(t, () => t.localEulerAngles, v => t.localEulerAngles = v, 2, endValue.z, duration, true);

		public static Tweener<Vector3> DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration)
			=> Vector(t, () => t.position, v => t.position = v, endValue, duration, jumpPower, numJumps);

		public static Tweener<float> DOAnchorPosX(this RectTransform t, float endValue, float duration) => Axis(t, () => t.anchoredPosition, v => t.anchoredPosition = v, 0, endValue, duration);
		public static Tweener<float> DOAnchorPosY(this RectTransform t, float endValue, float duration) => Axis(t, () => t.anchoredPosition, v => t.anchoredPosition = v, 1, endValue, duration);

		public static Tweener<float> DOFade(this SpriteRenderer r, float endValue, float duration)
			=> Float(r, () => r.color.a, a => { Color c = r.color; c.a = a; r.color = c; }, endValue, duration);

		/// <summary>
		/// Takes no complete flag and returns nothing, unlike DOTween's DOKill, which can complete
		/// tweens first and returns how many it killed.
		/// </summary>
		public static void DOKill(this Component target) => TweenUpdater.Kill(target);
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T OnComplete<T>(this T t, Action action) where T : Tween { t.onComplete = action; return t; }
	}
}
