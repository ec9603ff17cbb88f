// Stand-in for UnityEngine.Animation (legacy), AnimationState and AnimationClip: the component keeps its states
// (created on first use by name) with their stored time, weight, speed and enabled flag, each a second long; Play
// enables the first state, Sample does nothing; a clip keeps its frame rate and a length of one second.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		internal AnimationClip() { }

		public float frameRate { get; set; } = 60f;
		public float length => Animator.ClipLength;
	}

	public class AnimationState
	{
		internal AnimationState() { }

		internal string name { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }

		public float normalizedTime
		{
			get => time / Animator.ClipLength;
			set => time = value * Animator.ClipLength;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		internal Animation() { } // reached by reflection (AddComponent)

		readonly List<AnimationState> m_States = new List<AnimationState>();

		public bool playAutomatically { get; set; } = true;

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in m_States)
					if (s.name == name) return s;
				var state = new AnimationState { name = name };
				m_States.Add(state);
				return state;
			}
		}

		public bool Play()
		{
			if (m_States.Count == 0) return false;
			AnimationState first = m_States[0];
			first.enabled = true;
			first.weight = 1f;
			first.time = 0f;
			return true;
		}

		public void Sample() { }

		public IEnumerator GetEnumerator() => m_States.GetEnumerator();
	}
}
