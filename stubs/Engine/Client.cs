// Stand-in for the eye-tracking engine's client library: the types that the engine's callers use,
// backed by the engine file that Context plays. Not the real engine.
namespace Tobii.EyeX.Client
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using Tobii.Interaction.Client;

    /// <summary>
    /// Where the client sends its log; the stand-in keeps no log.
    /// </summary>
    public enum LogTarget
    {
        Trace
    }

    /// <summary>
    /// Whether a context is connected to the engine.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// Called when an asynchronous request has been carried out, with the state it set.
    /// </summary>
    public delegate void AsyncDataHandler(StateBag data);

    /// <summary>
    /// Receives a gaze point: engine timestamp in ms and screen position in pixels.
    /// </summary>
    public delegate void GazePointDataHandler(double timestamp, double x, double y);

    /// <summary>
    /// Receives the eyes' distances from the screen in mm, with the engine timestamp in ms.
    /// </summary>
    public delegate void EyePositionDataHandler(double timestamp, bool leftValid, double leftZ, bool rightValid, double rightZ);

    /// <summary>
    /// Thrown when the engine refuses a request.
    /// </summary>
    public class InteractionApiException : Exception
    {
        public InteractionApiException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The client library's environment; the engine is installed when its engine file exists.
    /// </summary>
    public class Environment : IDisposable
    {
        internal static string EnginePath
        {
            get { return System.Environment.GetEnvironmentVariable("EYE_TRACKING_ENGINE") ?? "engine.txt"; }
        }

        public static Environment Initialize(LogTarget logTarget)
        {
            return new Environment();
        }

        public static EyeXAvailability GetEyeXAvailability()
        {
            return File.Exists(EnginePath) ? EyeXAvailability.Running : EyeXAvailability.NotAvailable;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The value of one engine state as text; a state that the engine does not have is not valid.
    /// </summary>
    public class StateBag
    {
        private readonly string _value;

        internal StateBag(string value)
        {
            this._value = value;
        }

        /// <summary>
        /// Parses the value: enums by name, numbers and text as they are, other types from their
        /// comma-separated numbers.
        /// </summary>
        public bool TryGetStateValue<T>(out T value)
        {
            value = default(T);
            if (this._value == null)
            {
                return false;
            }

            var type = typeof(T);
            if (type.IsEnum)
            {
                value = (T)Enum.Parse(type, this._value);
            }
            else if (type.IsPrimitive || type == typeof(string))
            {
                value = (T)Convert.ChangeType(this._value, type, CultureInfo.InvariantCulture);
            }
            else
            {
                value = (T)Activator.CreateInstance(type, this._value.Split(',').Select(part => (object)double.Parse(part, CultureInfo.InvariantCulture)).ToArray());
            }

            return true;
        }

        public T GetStateValueOrDefault<T>()
        {
            T value;
            this.TryGetStateValue(out value);
            return value;
        }
    }
}
