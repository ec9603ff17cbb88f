// Stand-in for Unity's yield instructions: YieldInstruction, Coroutine, WaitForSeconds(Realtime), WaitUntil,
// WaitWhile, WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction and AsyncOperation (completed event,
// progress, allowSceneActivation), all resumed by the EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator m_Routine;
        internal MonoBehaviour m_Owner;
        internal string m_MethodName;
        internal bool m_Done;
        internal object m_Wait;
        internal int m_WaitKind;
        internal int m_Frame;
        internal long m_Pass;
        internal double m_Until;
        internal List<Coroutine> m_Waiters;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_WaitUntil = -1;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.realtimeSinceStartupAsDouble + waitTime;
                bool wait = Time.realtimeSinceStartupAsDouble < m_WaitUntil - 1e-6;
                if (!wait) m_WaitUntil = -1;
                return wait;
            }
        }

        public override void Reset() { m_WaitUntil = -1; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        internal Func<AsyncOperation, bool> m_Step; // advanced once per frame by the EngineLoop; true when finished
        internal int m_CreatedFrame;

        public AsyncOperation() { m_CreatedFrame = Time.frameCount; }

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) { EngineLoop.Invoke(value, this); return; }
                m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            progress = 1f;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            if (c != null) EngineLoop.Invoke(c, this);
        }
    }
}
