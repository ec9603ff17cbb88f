// Stand-in for Unity's yield instructions the scripts use: Coroutine, WaitForSeconds, CustomYieldInstruction and
// AsyncOperation (completed event, progress), all resumed by the EngineLoop after Update.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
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

    public sealed class WaitForSeconds
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        object IEnumerator.Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this stub has no allowSceneActivation or priority, so scripts
    /// cannot hold back a load or reorder loads.
    /// </summary>
    public class AsyncOperation
    {
        Action<AsyncOperation> m_Completed;
        internal Func<AsyncOperation, bool> m_Step; // advanced once per frame by the EngineLoop; true when finished
        internal int m_CreatedFrame;

        internal AsyncOperation() { m_CreatedFrame = Time.frameCount; }

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }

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
