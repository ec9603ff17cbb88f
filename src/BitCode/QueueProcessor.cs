using System;
using System.Collections.Generic;

namespace BitCode
{
    /// <summary>
    /// Works through queued items one at a time on the updater's frame tick: StartProcessingItem
    /// when an item reaches the front, Tick every frame until it returns true, then CompleteItem.
    /// With processNextInSameTick the next item starts in the tick the previous one completed;
    /// otherwise it starts on the next tick.
    /// </summary>
    public abstract class QueueProcessor<T> : IDisposable
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly IServiceUpdater _updater;
        private readonly bool _processNextInSameTick;
        private bool _hasCurrent;
        private T _current;

        /// <summary>
        /// Items waiting plus the one being processed.
        /// </summary>
        public int Count => _queue.Count + (_hasCurrent ? 1 : 0);

        protected QueueProcessor(IServiceUpdater updater, bool processNextInSameTick)
        {
            _updater = updater;
            _processNextInSameTick = processNextInSameTick;
            _updater.Register(Update);
        }

        public void Enqueue(T item)
        {
            _queue.Enqueue(item);
        }

        protected abstract void StartProcessingItem(T item);

        /// <summary>
        /// Advances the current item; returns true when it is finished.
        /// </summary>
        protected abstract bool Tick(T item);

        protected abstract void CompleteItem(T item);

        private void Update()
        {
            while (true)
            {
                if (!_hasCurrent)
                {
                    if (_queue.Count == 0)
                    {
                        return;
                    }
                    _current = _queue.Dequeue();
                    _hasCurrent = true;
                    StartProcessingItem(_current);
                }

                if (!Tick(_current))
                {
                    return;
                }

                T done = _current;
                _current = default(T);
                _hasCurrent = false;
                CompleteItem(done);

                if (!_processNextInSameTick)
                {
                    return;
                }
            }
        }

        public void Dispose()
        {
            _updater.Unregister(Update);
            _queue.Clear();
        }
    }
}
