/*
 * Records raw gaze samples and eye distances while recording is on, then turns them into a
 * fixation list. Gaze samples are keyed by their timestamp in one dictionary, and averaged eye
 * distances by theirs in another. ObtainData copies each distance onto the gaze sample with
 * exactly the same timestamp, then hands all samples to a fixation filter. When the user leaves, a
 * gap marker is inserted after the last key. Display-size changes swap the display plane used for
 * millimeter projection and by the filter.
 */
namespace EyeXFramework
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
    using Tobii.GazeViewer.Common.Time;
    using Tobii.GazeViewer.TecSuiteInteraction;
    using Tobii.GazeViewer.TecSuiteInteraction.FixationFilters;
    using Tobii.Interaction;
    using Tobii.Interaction.Client;
    using Tobii.Interaction.Framework;

    public class EyeXFixationRecorder : IDataRecorder<Fixation>
    {
        /// <summary>
        /// Taken around Reset, RecordData and the gap-marker insertion.
        /// </summary>
        private readonly object _lock = new object();

        private readonly EyeXHost _eyeXHost;

        private readonly IEyeXStream<GazePointEventArgs> _eyeXStream;

        private readonly IEyeXStream<EyePositionEventArgs> _eyePositionDataStream;

        private readonly IDisplayAreaProvider _displayAreaProvider;

        private readonly IDiuConverter _diuConverter;

        private readonly ITimeProvider _timeProvider;

        private IDisplayPlaneProvider _displayPlaneProvider;

        /// <summary>
        /// Keys are sample timestamps, so each must be unique: Dictionary.Add throws on a repeated
        /// key.
        /// </summary>
        private Dictionary<double, GazeData> _recordedData = new Dictionary<double, GazeData>();

        /// <summary>
        /// Averaged eye Z values keyed by eye-position timestamp; they reach gaze samples only
        /// through equal keys.
        /// </summary>
        private Dictionary<double, double> _distanceRecorder = new Dictionary<double, double>();

        public EyeXFixationRecorder(
            IEyeXStream<GazePointEventArgs> gazePointDataStream,
            IEyeXStream<EyePositionEventArgs> eyePositionDataStream,
            ITimeProvider timeProvider,
            IDisplayAreaProvider displayArea,
            IDiuConverter diuConverter,
            EyeXHost eyeXHost,
            IDisplayPlaneProvider displayPlaneProvider)
        {
            this._eyeXHost = eyeXHost;
            this._eyeXStream = gazePointDataStream;
            this._eyePositionDataStream = eyePositionDataStream;
            this._timeProvider = timeProvider;
            this._displayAreaProvider = displayArea;
            this._diuConverter = diuConverter;
            // Subscribed for the recorder's whole lifetime, not just while recording, so the plane
            // follows display-size changes even between recordings.
            this._eyeXHost.DisplaySizeChanged += this.OnDisplaySizeChanged;
            this._displayPlaneProvider = displayPlaneProvider;
        }

        public void Reset()
        {
            lock (this._lock)
            {
                this._recordedData = new Dictionary<double, GazeData>();
                this._distanceRecorder = new Dictionary<double, double>();
            }
        }

        public void BeginRecording()
        {
            // The eye-position subscription comes first, so distances are already arriving when
            // the first gaze sample is stored; EndRecording detaches in the reverse order.
            this.BeforeBeginRecording();
            this._eyeXStream.Next += this.NextHandler;
            this._eyeXHost.UserPresenceChanged += this.OnUserPresenceChanged;
        }

        public void EndRecording()
        {
            this._eyeXHost.UserPresenceChanged -= this.OnUserPresenceChanged;
            this._eyeXStream.Next -= this.NextHandler;
            this.AfterEndRecording();
        }

        public IEnumerable<Fixation> ObtainData()
        {
            foreach (var pair in this._recordedData)
            {
                double dist;
                // On a miss TryGetValue leaves dist at 0, which the check below skips, so
                // unmatched samples keep the 0.0 distance they were created with.
                this._distanceRecorder.TryGetValue(pair.Key, out dist);

                if (Math.Abs(dist) > 0)
                {
                    pair.Value.Distance = dist;
                }
            }

            // The filter is chosen from the current display plane, which a display-size change may
            // have replaced since recording began.
            return FixationFilterProvider.GetFixationFilter(this._displayPlaneProvider).GetFixationList(this._recordedData.Values);
        }

        protected void BeforeBeginRecording()
        {
            this._eyePositionDataStream.Next += this.OnEyePositionNext;
        }

        protected void AfterEndRecording()
        {
            this._eyePositionDataStream.Next -= this.OnEyePositionNext;
        }

        protected GazeData ConvertData(GazePointEventArgs data)
        {
            // Pixel can have negative values!
            var gazePixel = this._displayAreaProvider.GetLocalCoordinatesPixelPoint(new Point(data.X, data.Y));
            var gazeNormalized = new Point(gazePixel.X / this._displayAreaProvider.PixelWidth, gazePixel.Y / this._displayAreaProvider.PixelHeight);
            var diu = new DiuPoint(this._diuConverter.ConvertPixelToDiu(gazePixel.X), this._diuConverter.ConvertPixelToDiu(gazePixel.Y));
            var gazePoint = ProjectAtPlane(this._displayPlaneProvider.MillimeterSize, gazeNormalized);
            // Distance starts at 0.0 and is filled in by ObtainData; the time stored is the time
            // provider's clock, while the dictionary key is the sample's own timestamp.
            return new GazeData(diu, gazePoint, gazeNormalized, 0.0, this._timeProvider.ElapsedMicroseconds, true);
        }

        protected void RecordData(GazePointEventArgs data)
        {
            lock (this._lock)
            {
                this._recordedData.Add(data.Timestamp, this.ConvertData(data));
            }
        }

        /// <summary>
        /// Averages the valid eyes only: left 600 and right 620 give 610, left alone gives 600, and
        /// neither gives NaN, which OnEyePositionNext drops.
        /// </summary>
        private static double GetAverageDistance(bool foundLeftEye, bool foundRightEye, double distanceLeftEye, double distanceRightEye)
        {
            // try to get a valid distance value
            double distance = 0;
            int divider = 0;

            if (foundLeftEye)
            {
                distance += distanceLeftEye;
                divider++;
            }

            if (foundRightEye)
            {
                distance += distanceRightEye;
                divider++;
            }

            if (divider == 0)
            {
                return double.NaN;
            }

            return distance / divider;
        }

        private static Point ProjectAtPlane(Size plane, Point normalizedPoint)
        {
            // Math.Round rounds halves to even, so on a 510 by 290 plane normalized (0.5, 0.25)
            // gives 255 and 72.5, which becomes 72.
            var projectedX = Math.Round(plane.Width * normalizedPoint.X);
            var projectedY = Math.Round(plane.Height * normalizedPoint.Y);

            return new Point(projectedX, projectedY);
        }

        private void OnDisplaySizeChanged(object sender, EngineStateValue<Size2> e)
        {
            this._displayPlaneProvider = new DisplayPlaneProvider(e.Value.Width, e.Value.Height);
        }

        private void OnUserPresenceChanged(object sender, EngineStateValue<UserPresence> e)
        {
            // A gap marker needs an existing sample to follow, so nothing is added while the
            // dictionary is empty.
            if (e.Value == UserPresence.NotPresent && this._recordedData.Count > 0)
            {
                lock (this._lock)
                {
                    var lastKey = this._recordedData.Keys.Last();
                    // The marker key must be greater than the last key. For a key near 1e12 the
                    // spacing between doubles is about 1.2e-4, so adding 1e-5 leaves the sum
                    // unchanged and the larger 1e-3 step is used instead.
                    var fakedKey = lastKey + Math.Pow(10, -5);
                    if (fakedKey == lastKey)
                    {
                        fakedKey = lastKey + Math.Pow(10, -3);
                    }

                    // Zeroed points and a final false flag set this entry apart from ConvertData's
                    // samples, which pass true.
                    this._recordedData.Add(fakedKey, new GazeData(new DiuPoint(0.0, 0.0), new Point(0.0, 0.0), new Point(0.0, 0.0), 0.0, this._timeProvider.ElapsedMicroseconds, false));
                }
            }
        }

        private void OnEyePositionNext(object sender, EyePositionEventArgs e)
        {
            var distance = GetAverageDistance(
                e.LeftEye.IsValid,
                e.RightEye.IsValid,
                e.LeftEye.Z,
                e.RightEye.Z);

            if (!double.IsNaN(distance))
            {
                this._distanceRecorder.Add(e.Timestamp, distance);
            }
        }

        private void NextHandler(object sender, GazePointEventArgs e)
        {
            this.RecordData(e);
        }
    }
}
