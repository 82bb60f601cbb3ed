/*
 * Declares a typed event source that raises one Next event per sample.
 */
namespace EyeXFramework
{
    using System;

    public interface IEyeXStream<T>
        where T: EventArgs
    {
        event EventHandler<T> Next;
    }
}
