// Replacement for the host application's common library: the contracts and data types that a gaze
// source shares with its host. Not the host's own library.
namespace Tobii.GazeViewer.Common
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Dispose() calls the virtual Dispose(bool) with true.
    /// </summary>
    public class DisposableBase : IDisposable
    {
        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
        }
    }

    /// <summary>
    /// A gaze source that the host loads.
    /// </summary>
    public interface ISourceContext
    {
    }

    /// <summary>
    /// Records items between BeginRecording and EndRecording.
    /// </summary>
    public interface IDataRecorder<T>
    {
        void Reset();

        void BeginRecording();

        void EndRecording();

        IEnumerable<T> ObtainData();
    }

    /// <summary>
    /// The name of the current user.
    /// </summary>
    public interface IUserNameProvider
    {
        event EventHandler<CurrentUserNameChangedEventArgs> CurrentUserNameChanged;

        string CurrentUserName { get; }
    }

    public class CurrentUserNameChangedEventArgs : EventArgs
    {
        public CurrentUserNameChangedEventArgs(string userName)
        {
            this.UserName = userName;
        }

        public string UserName { get; private set; }
    }

    /// <summary>
    /// Identifies the eye tracker in use.
    /// </summary>
    public interface IEyeTrackerIdentificationProvider
    {
    }

    /// <summary>
    /// Runs actions on the host's user interface thread.
    /// </summary>
    public interface IDispatcherWrapper
    {
        void Invoke(Action action);
    }

    /// <summary>
    /// A point in device-independent units (1/96 inch).
    /// </summary>
    public class DiuPoint
    {
        public DiuPoint(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }
    }

    /// <summary>
    /// One gaze coordinate: timestamp in microseconds, validity, DIU point and projected point.
    /// </summary>
    public class CoordinateData
    {
        public CoordinateData(long timestamp, bool isValid, DiuPoint diuPoint, Point projectedPoint)
        {
            this.Timestamp = timestamp;
            this.IsValid = isValid;
            this.DiuPoint = diuPoint;
            this.ProjectedPoint = projectedPoint;
        }

        public long Timestamp { get; private set; }

        public bool IsValid { get; private set; }

        public DiuPoint DiuPoint { get; private set; }

        public Point ProjectedPoint { get; private set; }
    }
}

namespace Tobii.GazeViewer.Common.Selection
{
    using System;

    /// <summary>
    /// Publishes live coordinates.
    /// </summary>
    public interface ICoordinateProvider
    {
        event EventHandler<CoordinateChangedEventArgs> CoordinateChanged;
    }

    public class CoordinateChangedEventArgs : EventArgs
    {
        public CoordinateChangedEventArgs(CoordinateData coordinateData)
        {
            this.CoordinateData = coordinateData;
        }

        public CoordinateData CoordinateData { get; private set; }
    }
}

namespace Tobii.GazeViewer.Common.Time
{
    using System.Diagnostics;

    public interface ITimeProvider
    {
        long ElapsedMicroseconds { get; }
    }

    /// <summary>
    /// Microseconds elapsed since the shared instance was made.
    /// </summary>
    public class TimeProvider : ITimeProvider
    {
        private static readonly TimeProvider SharedInstance = new TimeProvider();

        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public static TimeProvider Instance
        {
            get { return SharedInstance; }
        }

        public long ElapsedMicroseconds
        {
            get { return this._stopwatch.Elapsed.Ticks / 10; }
        }
    }
}

namespace TobiiDynavox.SharedComponents.Extensions
{
    using System;

    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Calls the handler when it is not null.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
