// Stands in for DOTween (Demigiant, namespace DG.Tweening), in its 2014/15 shape: DOTween.Init/To,
// Tween/Tweener, the Set*/OnComplete settings, Kill, TogglePause, and the Transform shortcuts.
// Every tween made is in DOTween.Running and moves once a frame, from the engine's Engine.Tweens
// step, by Time.deltaTime: first its delay, then linearly from the value it finds when it starts
// to its end value, for its loops (-1: until killed; Yoyo goes back and forth), then OnComplete is
// called once. The ease is kept, not drawn. A tween whose target was destroyed stops, as DOTween's
// safe mode stops one whose target is gone.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public enum LogBehaviour
	{
		ErrorsOnly
	}

	public enum Ease
	{
		Unset,
		Linear,
		InElastic,
		OutQuad
	}

	public enum LoopType
	{
		Yoyo
	}

	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
	public delegate void TweenCallback();

	public class Tween
	{
		// what the tween was given, for the start and the tests to read
		public UnityEngine.Object target;
		public float duration;
		public float delay;
		public int loops = 1;
		public bool yoyo;
		public Ease ease;
		public bool paused;
		public bool active = true;
		internal TweenCallback onComplete;
		internal Action begin;
		internal Action<float> apply;
		float elapsed;
		bool started;

		internal void Advance(float dt)
		{
			elapsed += dt;
			if (elapsed < delay - dt / 2f)
				return;
			if (!started)
			{
				started = true;
				begin();
			}
			float time = Math.Max(0f, elapsed - delay);
			if (loops != -1 && time >= duration * loops - dt / 2f)
			{
				apply(yoyo && loops % 2 == 0 ? 0f : 1f);
				this.Kill();
				if (onComplete != null)
					onComplete();
				return;
			}
			int loop = (int)(time / duration);
			float f = time / duration - loop;
			apply(yoyo && loop % 2 == 1 ? 1f - f : f);
		}
	}

	public class Tweener : Tween
	{
	}

	public static class DOTween
	{
		// the tweens not yet completed or killed, in the order they were made
		public static List<Tween> Running = new List<Tween>();

		public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour)
		{
			// nothing to set up: tweens run from the first one made
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			Color from = endValue;
			return Make(getter.Target as UnityEngine.Object, duration, () => from = getter(),
				f => setter(Color.Lerp(from, endValue, f)));
		}

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			Vector2 from = endValue;
			return Make(getter.Target as UnityEngine.Object, duration, () => from = getter(),
				f => setter(from + (endValue - from) * f));
		}

		// target: the object whose end stops the tween (for To, the component whose getter it is)
		internal static Tweener Make(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
		{
			Tweener t = new Tweener();
			t.target = target;
			t.duration = duration;
			t.begin = begin;
			t.apply = apply;
			Running.Add(t);
			// once, even after Engine.Reset has emptied the event
			Engine.Tweens -= Step;
			Engine.Tweens += Step;
			return t;
		}

		static void Step()
		{
			foreach (Tween t in Running.ToArray())
			{
				if ((object)t.target != null && t.target == null) // its target was destroyed
					t.Kill();
				else if (t.active && !t.paused)
					t.Advance(Time.deltaTime);
			}
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops;
			t.yoyo = loopType == LoopType.Yoyo;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}

	public static class TweenExtensions
	{
		// the game kills and pauses tweens it may never have made (null) or that have ended
		public static void Kill(this Tween t)
		{
			if (t == null)
				return;
			t.active = false;
			DOTween.Running.Remove(t);
		}

		public static void TogglePause(this Tween t)
		{
			if (t == null)
				return;
			t.paused = !t.paused;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return To(target, () => target.localScale, v => target.localScale = v, endValue, duration);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return To(target, () => target.position, v => target.position = v, endValue, duration);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping)
		{
			return DOMove(target, endValue, duration);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping)
		{
			return To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, bool useShortest360Route)
		{
			return To(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);
		}

		public static void DOKill(this Component target)
		{
			foreach (Tween t in DOTween.Running.ToArray())
				if ((object)t.target == target)
					t.Kill();
		}

		static Tweener To(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
		{
			Vector3 from = endValue;
			return DOTween.Make(target, duration, () => from = getter(), f => setter(Vector3.Lerp(from, endValue, f)));
		}
	}
}
