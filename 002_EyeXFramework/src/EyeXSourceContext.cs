/*
 * Builds and owns the EyeX connection and the data sources the viewer reads from it. Init must run
 * before any other member, since the device-status event, tracking state and identification
 * provider all read the host it creates. Init feeds one lightly filtered gaze stream into the live
 * coordinate provider. It gives one further unfiltered stream to each recorder, and all of them
 * share one display area provider, DIU converter and time provider. On screen-bounds changes from
 * the engine, it picks the matching Windows screen, points the display area provider at it and
 * raises TrackedScreenChanged.
 */
namespace EyeXFramework
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using global::Tobii.GazeViewer.Common;
    using global::Tobii.GazeViewer.Common.DisplayAreaHandling;
    using global::Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
    using global::Tobii.GazeViewer.Common.Selection;
    using global::Tobii.GazeViewer.Common.Time;

    using Tobii.Interaction;
    using Tobii.Interaction.Client;
    using Tobii.Interaction.Framework;

    public class EyeXSourceContext : DisposableBase, ISourceContext
    {
        private readonly IDispatcherWrapper _dispatcher;

        private EyeXHost _eyeXHost;

        private DisplayAreaProvider _displayAreaProvider;

        public EyeXSourceContext(IDispatcherWrapper dispatcher)
        {
            this._dispatcher = dispatcher;
        }

        public event EventHandler<TrackedScreenChangedEventArgs> TrackedScreenChanged;

        public event EventHandler<EngineStateValue<EyeTrackingDeviceStatus>> EyeTrackingDeviceStatusChanged
        {
            // Handlers go straight onto the host's event; nothing is stored here.
            add { this._eyeXHost.EyeTrackingDeviceStatusChanged += value; }
            remove { this._eyeXHost.EyeTrackingDeviceStatusChanged -= value; }
        }

        public static bool IsEyeXAvailable
        {
            // True when the engine reports NotRunning or Running; every other availability value
            // gives false.
            get { return EyeXHost.EyeXAvailability == EyeXAvailability.NotRunning || EyeXHost.EyeXAvailability == EyeXAvailability.Running; }
        }

        public ICoordinateProvider CoordinateProvider { get; private set; }

        public TimeProvider TimeProvider { get; private set; }

        public IDataRecorder<Fixation> FixationRecorder { get; private set; }

        public IUserNameProvider UserNameProvider { get; private set; }

        public IDataRecorder<CoordinateData> GazeRecorder { get; private set; }

        public IEyeTrackerIdentificationProvider EyeTrackerIdentificationProvider
        {
            get
            {
                return this._eyeXHost;
            }
        }

        public string TrackedScreenDeviceName { get; private set; }

        public EyeTrackingDeviceStatus TrackingState
        {
            get
            {
                return this._eyeXHost.EyeTrackingDeviceStatus.Value;
            }
        }

        public void Init()
        {
            this._eyeXHost = new EyeXHost();
            // Made before Start, as the screen-bounds handler sets its screen.
            this._displayAreaProvider = new DisplayAreaProvider(this._dispatcher);
            this._eyeXHost.ScreenBoundsChanged += this.EyeXHostOnScreenBoundsChanged;
            this._eyeXHost.Start();

            var diuConverter = new DiuConverter();

            this.TimeProvider = TimeProvider.Instance;
            this.CoordinateProvider = new EyeXCoordinateProvider(
                this._eyeXHost.CreateGazePointDataStream(GazePointDataMode.LightlyFiltered),
                this.TimeProvider,
                this._displayAreaProvider,
                diuConverter);

            // The initial display plane comes from the host's display size at this point; the
            // fixation recorder replaces it on later size changes.
            var displayPlaneProvider = new DisplayPlaneProvider(this._eyeXHost.DisplaySize.Value.Width, this._eyeXHost.DisplaySize.Value.Height);
            this.FixationRecorder = new EyeXFixationRecorder(
                this._eyeXHost.CreateGazePointDataStream(GazePointDataMode.Unfiltered),
                this._eyeXHost.CreateEyePositionDataStream(),
                this.TimeProvider,
                this._displayAreaProvider,
                diuConverter,
                this._eyeXHost,
                displayPlaneProvider);

            this.GazeRecorder = new EyeXGazeRecorder(
                this._eyeXHost.CreateGazePointDataStream(GazePointDataMode.Unfiltered),
                this.TimeProvider,
                this._displayAreaProvider,
                diuConverter);

            this.UserNameProvider = new EyeXUserNameProvider(this._eyeXHost);
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // Detaches the handler before disposing the host that raises it.
                this._eyeXHost.ScreenBoundsChanged -= this.EyeXHostOnScreenBoundsChanged;
                this._eyeXHost.Dispose();
            }

            base.Dispose(disposeManaged);
        }

        private void EyeXHostOnScreenBoundsChanged(object sender, EngineStateValue<Rect> engineStateValue)
        {
            // Invalid bounds are ignored, leaving the previous screen in use.
            if (engineStateValue.IsValid)
            {
                this.SetScreenToUse(engineStateValue.Value);
            }
        }

        private void SetScreenToUse(Rect trackedScreenBounds)
        {
            // Casting to int truncates the bounds, and the match below needs exact equality, e.g.
            // bounds (1920, 0, 1920, 1080) match only a screen whose Bounds are exactly that
            // rectangle.
            var eyeTrackedScreenBoundsAsRectangle = new System.Drawing.Rectangle((int)trackedScreenBounds.X, (int)trackedScreenBounds.Y, (int)trackedScreenBounds.Width, (int)trackedScreenBounds.Height);
            var trackedScreen = Screen.AllScreens.FirstOrDefault(screen => screen.Bounds == eyeTrackedScreenBoundsAsRectangle);
            if (trackedScreen == null)
            {
                // With no matching screen, the device name, the display area's screen and the
                // subscribers all stay as they were.
                return;
            }

            this.TrackedScreenDeviceName = trackedScreen.DeviceName;
            // Updated before the event fires, so handlers see the display area already on the new
            // screen.
            this._displayAreaProvider.ScreenDeviceName = this.TrackedScreenDeviceName;
            this.OnTrackedScreenChanged();
        }

        private void OnTrackedScreenChanged()
        {
            // Copying the delegate keeps the null check and the call on the same handler list even
            // if a subscriber leaves in between.
            var handler = this.TrackedScreenChanged;
            if (handler != null)
            {
                var e = new TrackedScreenChangedEventArgs(this.TrackedScreenDeviceName);
                handler(this, e);
            }
        }
    }
}
