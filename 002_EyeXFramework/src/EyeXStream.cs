/*
 * Wraps start and stop actions around an event so the engine source is registered only while the
 * stream has subscribers; the first subscriber triggers start and removing the last triggers stop.
 */
namespace EyeXFramework
{
    using System;

    using TobiiDynavox.SharedComponents.Extensions;

    /// <summary>
    /// A stream that takes data from the engine only while it has at least one handler.
    /// </summary>
    public class EyeXStream<T> : IEyeXStream<T>
        where T : EventArgs
    {
        private readonly Action _start;

        private readonly Action _stop;

        private EventHandler<T> _next;

        public EyeXStream(Action start, Action stop)
        {
            this._start = start;
            this._stop = stop;
        }

        public event EventHandler<T> Next
        {
            add
            {
                // Checked before adding, so a second subscriber adds no second registration.
                if (this._next == null)
                {
                    this._start();
                }

                this._next += value;
            }

            remove
            {
                this._next -= value;
                if (this._next == null)
                {
                    this._stop();
                }
            }
        }

        public void OnNext(T e)
        {
            this._next.Raise(this, e);
        }
    }
}
