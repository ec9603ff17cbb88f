// Stand-in for DOTween (DG.Tweening): Tween, Tweener, Sequence (Append/Join), DOTween.Sequence(),
// TweenCallback, Ease, and the settings/control extensions src uses (SetEase, SetUpdate, OnComplete,
// Kill). Tweens run for real: the runner below advances every playing tween once per frame from
// EngineLoop.Update, by Time.deltaTime, or Time.unscaledDeltaTime after SetUpdate(true). A tween
// captures its start value on its first update, applies its ease, fires OnComplete when it reaches
// its end and is then killed; a tween whose target was destroyed is killed without completing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>Ease types, numbered as DOTween numbers them, up to the ones src uses (Unset and unknown values mean OutQuad).</summary>
	public enum Ease
	{
		Unset,
		Linear,
		InSine,
		OutSine,
		InOutSine,
		InQuad,
		OutQuad,
		InOutQuad,
	}

	public abstract class Tween
	{
		internal Tween() { }

		internal Ease ease;
		internal bool isIndependentUpdate;
		internal TweenCallback onComplete;
		internal bool active = true;
		internal bool completed;
		internal Sequence parent;
		internal float position;

		internal abstract float Duration { get; }

		/// <summary>Moves the tween to a position in seconds (0..Duration) and applies its values.</summary>
		internal abstract void Goto(float pos);

		internal abstract bool TargetDestroyed();

		internal static float Evaluate(Ease ease, float t)
		{
			if (t <= 0f)
			{
				return 0f;
			}
			if (t >= 1f)
			{
				return 1f;
			}
			switch (ease)
			{
				case Ease.Linear:
					return t;
				case Ease.InSine:
					return 1f - MathF.Cos(t * MathF.PI * 0.5f);
				case Ease.OutSine:
					return MathF.Sin(t * MathF.PI * 0.5f);
				case Ease.InOutSine:
					return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
				case Ease.InQuad:
					return t * t;
				case Ease.InOutQuad:
					return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				default:
					return -t * (t - 2f);
			}
		}

		internal void Complete()
		{
			if (completed)
			{
				return;
			}
			completed = true;
			onComplete?.Invoke();
		}
	}

	/// <summary>A tween of one value of one target.</summary>
	public class Tweener : Tween
	{
		private readonly UnityEngine.Object _target;
		private readonly float _duration;
		private readonly Func<Action<float>> _start;
		private Action<float> _apply;

		/// <param name="start">Called on the first update: reads the start value and returns the setter of the eased fraction.</param>
		internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> start)
		{
			_target = target;
			_duration = Math.Max(0f, duration);
			_start = start;
			ease = Ease.OutQuad;
		}

		internal override float Duration => _duration;

		internal override bool TargetDestroyed() => _target == null;

		internal override void Goto(float pos)
		{
			position = Math.Clamp(pos, 0f, _duration);
			_apply ??= _start();
			_apply(Evaluate(ease, _duration > 0f ? position / _duration : 1f));
		}
	}

	/// <summary>A timeline of tweens; its own ease maps its time before the nested tweens apply theirs.</summary>
	public class Sequence : Tween
	{
		private readonly List<Tween> _children = new List<Tween>();
		private readonly List<float> _starts = new List<float>();
		private float _duration;
		private float _lastStart;

		internal Sequence()
		{
			ease = Ease.Linear;
		}

		internal override float Duration => _duration;

		internal void Add(float start, Tween tween)
		{
			if (tween == null || tween.parent != null || tween == this)
			{
				return;
			}
			TweenRunner.Remove(tween);
			tween.parent = this;
			_children.Add(tween);
			_starts.Add(start);
			_lastStart = start;
			_duration = Math.Max(_duration, start + tween.Duration);
		}

		internal float LastStart => _lastStart;

		internal override bool TargetDestroyed()
		{
			foreach (Tween child in _children)
			{
				if (child.TargetDestroyed())
				{
					return true;
				}
			}
			return false;
		}

		internal override void Goto(float pos)
		{
			position = Math.Clamp(pos, 0f, _duration);
			float time = _duration > 0f ? Evaluate(ease, position / _duration) * _duration : 0f;
			if (position >= _duration)
			{
				time = _duration;
			}
			for (int i = 0; i < _children.Count; i++)
			{
				Tween child = _children[i];
				if (time < _starts[i] || !child.active)
				{
					continue;
				}
				child.Goto(time - _starts[i]);
				if (time - _starts[i] >= child.Duration)
				{
					child.Complete();
				}
			}
		}

		internal void KillChildren()
		{
			foreach (Tween child in _children)
			{
				child.active = false;
			}
		}
	}

	public static class DOTween
	{
		public static Sequence Sequence()
		{
			Sequence sequence = new Sequence();
			TweenRunner.Add(sequence);
			return sequence;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null)
			{
				t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
			}
			return t;
		}

		/// <summary>
		/// True: run on unscaled time, not slowed or paused by Time.timeScale (DOTween's isIndependentUpdate;
		/// the parameter carries the name src passes it by).
		/// </summary>
		public static T SetUpdate<T>(this T t, bool ignoreTimeScale) where T : Tween
		{
			if (t != null)
			{
				t.isIndependentUpdate = ignoreTimeScale;
			}
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null)
			{
				t.onComplete = action;
			}
			return t;
		}

		/// <summary>Adds the tween at the end of the sequence.</summary>
		public static Sequence Append(this Sequence s, Tween t)
		{
			s?.Add(s.Duration, t);
			return s;
		}

		/// <summary>Adds the tween at the start time of the last tween appended or joined.</summary>
		public static Sequence Join(this Sequence s, Tween t)
		{
			s?.Add(s.LastStart, t);
			return s;
		}
	}

	public static class TweenExtensions
	{
		/// <summary>Stops the tween; with complete it first jumps to its end and fires OnComplete.</summary>
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active || t.parent != null)
			{
				return;
			}
			if (complete)
			{
				t.Goto(t.Duration);
				t.Complete();
			}
			t.active = false;
			(t as Sequence)?.KillChildren();
			TweenRunner.Remove(t);
		}
	}

	/// <summary>Advances the playing tweens once per frame.</summary>
	internal static class TweenRunner
	{
		private static readonly List<Tween> _tweens = new List<Tween>();

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Init()
		{
			EngineLoop.Update += Update;
			EngineLoop.Resetting += () => _tweens.Clear();
		}

		internal static void Add(Tween t) => _tweens.Add(t);

		internal static void Remove(Tween t) => _tweens.Remove(t);

		private static void Update()
		{
			if (_tweens.Count == 0)
			{
				return;
			}
			foreach (Tween t in _tweens.ToArray())
			{
				if (!t.active || t.parent != null)
				{
					_tweens.Remove(t);
					continue;
				}
				if (t.TargetDestroyed())
				{
					t.active = false;
					(t as Sequence)?.KillChildren();
					_tweens.Remove(t);
					continue;
				}
				float dt = t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
				t.Goto(t.position + dt);
				if (t.position >= t.Duration)
				{
					t.active = false;
					(t as Sequence)?.KillChildren();
					_tweens.Remove(t);
					t.Complete();
				}
			}
		}
	}
}
