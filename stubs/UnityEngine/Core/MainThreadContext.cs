// Stand-in for Unity's main-thread SynchronizationContext: while a frame runs, `await` continuations and other
// posted work queue here and run once per frame on the loop's thread (after Update's coroutines).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly object m_Lock = new object();
        List<(SendOrPostCallback d, object state, ManualResetEventSlim done)> m_Queue = new List<(SendOrPostCallback, object, ManualResetEventSlim)>();
        internal int m_MainThreadId = -1;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Lock) m_Queue.Add((d, state, null));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_MainThreadId) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                lock (m_Lock) m_Queue.Add((d, state, done));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs the work queued before this call; work posted meanwhile waits for the next frame.
        internal void RunQueued()
        {
            List<(SendOrPostCallback d, object state, ManualResetEventSlim done)> batch;
            lock (m_Lock)
            {
                if (m_Queue.Count == 0) return;
                batch = m_Queue;
                m_Queue = new List<(SendOrPostCallback, object, ManualResetEventSlim)>();
            }
            foreach (var w in batch)
            {
                try { w.d(w.state); }
                catch (Exception e) { EngineLoop.ReportException(e); }
                finally { w.done?.Set(); }
            }
        }

        internal void Clear()
        {
            lock (m_Lock)
            {
                foreach (var w in m_Queue) w.done?.Set();
                m_Queue.Clear();
            }
        }
    }
}
