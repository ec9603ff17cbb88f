// Stand-in for UnityEngine.Animation (legacy), AnimationState and AnimationClip: the component keeps its states
// (created on first use by name) with their stored time, weight, speed and enabled flag; Play enables the first state,
// Sample does nothing; a clip keeps its frame rate and a length of one second.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float frameRate { get; set; } = 60f;
		public float length => Animator.ClipLength;
	}

	public class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float length => clip != null ? clip.length : Animator.ClipLength;

		public float normalizedTime
		{
			get => time / length;
			set => time = value * length;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_States = new List<AnimationState>();

		public bool playAutomatically { get; set; } = true;
		public AnimationClip clip { get; set; }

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
			if (clip != null && m_States.Count == 0) m_States.Add(new AnimationState { name = clip.name, clip = clip });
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
