using System;

namespace PellaRen
{
    /// <summary>
    /// Event arguments carrying one value.
    /// </summary>
    public class EventArg<T> : EventArgs
    {
        public EventArg(T arg)
        {
            Arg = arg;
        }

        public T Arg { get; }
    }
}
