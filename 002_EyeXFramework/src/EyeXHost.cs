/*
 * Connects to the eye-tracking engine and passes on what it reports. Start creates the environment
 * and context, registers an observer for each of five engine states, and only then enables the
 * connection. Each observer turns a state's text into an EngineStateValue, keeps three of them in
 * properties and raises the matching event. The Create methods build EyeXStream objects that
 * register their handler with the context only while subscribed. Dispose expects Start to have
 * run, since it releases the context and environment Start creates.
 */
namespace EyeXFramework
{
    using System;

    using Tobii.EyeX.Client;
    using Tobii.GazeViewer.Common;
    using Tobii.Interaction.Client;
    using Tobii.Interaction.Framework;

    using TobiiDynavox.SharedComponents.Extensions;

    using Environment = Tobii.EyeX.Client.Environment;

    /// <summary>
    /// Connects to the engine, keeps its latest state values, passes on their changes and creates
    /// the data streams.
    /// </summary>
    public class EyeXHost : IDisposable, IEyeTrackerIdentificationProvider
    {
        private Environment _environment;

        private Context _context;

        public event EventHandler<EngineStateValue<Rect>> ScreenBoundsChanged;

        public event EventHandler<EngineStateValue<Size2>> DisplaySizeChanged;

        public event EventHandler<EngineStateValue<UserPresence>> UserPresenceChanged;

        public event EventHandler<EngineStateValue<string>> UserProfileNameChanged;

        public event EventHandler<EngineStateValue<EyeTrackingDeviceStatus>> EyeTrackingDeviceStatusChanged;

        public static EyeXAvailability EyeXAvailability
        {
            get { return Environment.GetEyeXAvailability(); }
        }

        /// <summary>
        /// Starts invalid (IsValid false) until the engine first reports the display size; only the
        /// observer set up in Start replaces it.
        /// </summary>
        public EngineStateValue<Size2> DisplaySize { get; private set; } = new EngineStateValue<Size2>();

        public EngineStateValue<string> UserProfileName { get; private set; } = new EngineStateValue<string>();

        public EngineStateValue<EyeTrackingDeviceStatus> EyeTrackingDeviceStatus { get; private set; } = new EngineStateValue<EyeTrackingDeviceStatus>();

        public void Start()
        {
            this._environment = Environment.Initialize(LogTarget.Trace);
            this._context = new Context(false);
            // Screen bounds and user presence are raised but not kept, so a listener attached
            // later misses earlier values.
            this.ObserveState<Rect>("eyeTracking.screenBounds", value => this.ScreenBoundsChanged.Raise(this, value));
            this.ObserveState<Size2>("eyeTracking.displaySize", value =>
            {
                // Stored before raising so a handler that reads DisplaySize already sees the new
                // value.
                this.DisplaySize = value;
                this.DisplaySizeChanged.Raise(this, value);
            });
            this.ObserveState<UserPresence>("user.presence", value => this.UserPresenceChanged.Raise(this, value));
            this.ObserveState<string>("user.profileName", value =>
            {
                this.UserProfileName = value;
                this.UserProfileNameChanged.Raise(this, value);
            });
            this.ObserveState<EyeTrackingDeviceStatus>("eyeTracking.deviceStatus", value =>
            {
                this.EyeTrackingDeviceStatus = value;
                this.EyeTrackingDeviceStatusChanged.Raise(this, value);
            });
            // Enabled after every observer is registered, so the state values reported on
            // connecting reach them.
            this._context.EnableConnection();
        }

        /// <summary>
        /// A new stream of gaze points in screen pixels.
        /// </summary>
        public IEyeXStream<GazePointEventArgs> CreateGazePointDataStream(GazePointDataMode mode)
        {
            // Declared null first so the handler lambda can capture the variable; the handler runs
            // only after registration on the first subscription, by which time stream is assigned.
            EyeXStream<GazePointEventArgs> stream = null;
            // One handler instance goes to both register and unregister so the context can remove
            // it; the engine passes the timestamp first, the event args take it last.
            GazePointDataHandler handler = (timestamp, x, y) => stream.OnNext(new GazePointEventArgs(x, y, timestamp));
            stream = new EyeXStream<GazePointEventArgs>(
                () => this._context.RegisterGazePointDataHandler(mode, handler),
                () => this._context.UnregisterGazePointDataHandler(handler));
            return stream;
        }

        /// <summary>
        /// A new stream of eye distances.
        /// </summary>
        public IEyeXStream<EyePositionEventArgs> CreateEyePositionDataStream()
        {
            EyeXStream<EyePositionEventArgs> stream = null;
            EyePositionDataHandler handler = (timestamp, leftValid, leftZ, rightValid, rightZ) =>
                stream.OnNext(new EyePositionEventArgs(new EyePosition(leftValid, leftZ), new EyePosition(rightValid, rightZ), timestamp));
            stream = new EyeXStream<EyePositionEventArgs>(
                () => this._context.RegisterEyePositionDataHandler(handler),
                () => this._context.UnregisterEyePositionDataHandler(handler));
            return stream;
        }

        public void Dispose()
        {
            try
            {
                // Waits at most 1000 ms; the InteractionApiException the context throws when it
                // never connected is ignored so disposal continues.
                this._context.Shutdown(1000, false);
            }
            catch (InteractionApiException)
            {
            }

            this._context.Dispose();
            this._environment.Dispose();
        }

        private void ObserveState<T>(string statePath, Action<EngineStateValue<T>> onChanged)
        {
            this._context.RegisterStateObserver(statePath, state =>
            {
                T value;
                // A missing state gives an invalid value: with no user.profileName state,
                // TryGetStateValue returns false and handlers get IsValid false.
                onChanged(state.TryGetStateValue(out value) ? new EngineStateValue<T>(value) : new EngineStateValue<T>());
            });
        }
    }
}
