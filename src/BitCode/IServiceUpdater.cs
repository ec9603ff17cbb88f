using System;

namespace BitCode
{
    /// <summary>
    /// A host that calls registered services once per frame.
    /// </summary>
    public interface IServiceUpdater
    {
        void Register(Action update);
        void Unregister(Action update);
    }
}
