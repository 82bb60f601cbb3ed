/*
 * Turns gaze-point events from an EyeX stream into coordinate-change events for the rest of the
 * viewer. The stream is subscribed only while at least one CoordinateChanged handler is attached,
 * so no conversion runs without listeners. Each sample is first mapped into display-local pixels.
 * It is then divided by the display's pixel size to give a normalized point, and also converted to
 * DIU. The event carries the time provider's elapsed microseconds, not the sample's own timestamp.
 */
namespace EyeXFramework
{
    using System;

    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.Selection;
    using Tobii.GazeViewer.Common.Time;

    public class EyeXCoordinateProvider : DisposableBase, ICoordinateProvider
    {
        private readonly IEyeXStream<GazePointEventArgs> _gazeDataStream;

        private readonly ITimeProvider _timeProvider;

        private readonly IDisplayAreaProvider _displayArea;

        private readonly IDiuConverter _diuConverter;

        private EventHandler<CoordinateChangedEventArgs> _coordinateChanged;

        public EyeXCoordinateProvider(IEyeXStream<GazePointEventArgs> gazeDataStream, ITimeProvider timeProvider, IDisplayAreaProvider displayArea, IDiuConverter diuConverter)
        {
            this._gazeDataStream = gazeDataStream;
            this._timeProvider = timeProvider;
            this._displayArea = displayArea;
            this._diuConverter = diuConverter;
        }

        public event EventHandler<CoordinateChangedEventArgs> CoordinateChanged
        {
            add
            {
                // The first subscriber starts the stream; attaching NextHandler only once keeps
                // each sample from being handled twice.
                if (this._coordinateChanged == null)
                {
                    this._gazeDataStream.Next += this.NextHandler;
                }

                this._coordinateChanged += value;
            }

            remove
            {
                this._coordinateChanged -= value;
                // Once the last handler is gone, the stream handler is detached so no further
                // samples are converted.
                if (this._coordinateChanged == null)
                {
                    this._gazeDataStream.Next -= this.NextHandler;
                }
            }
        }

        private void NextHandler(object sender, GazePointEventArgs e)
        {
            this.OnCoordinateChanged(this.ConvertGazePointToCoordinateData(e));
        }

        private CoordinateData ConvertGazePointToCoordinateData(GazePointEventArgs gazePointEventArgs)
        {
            // Pixel can have negative values!
            var gazePixel = this._displayArea.GetLocalCoordinatesPixelPoint(new System.Windows.Point(gazePointEventArgs.X, gazePointEventArgs.Y));
            // Normalized values run from 0 to 1 across the display, e.g. pixel x 960 on a
            // 1920-wide display gives 0.5; gaze off the display falls below 0 or above 1.
            var gazeNormalized = new System.Windows.Point(gazePixel.X / this._displayArea.PixelWidth, gazePixel.Y / this._displayArea.PixelHeight);
            var gazeInDiu = new DiuPoint(this._diuConverter.ConvertPixelToDiu(gazePixel.X), this._diuConverter.ConvertPixelToDiu(gazePixel.Y));
            var gazeProjected = gazeNormalized;
            return new CoordinateData(this._timeProvider.ElapsedMicroseconds, true, gazeInDiu, gazeProjected);
        }

        private void OnCoordinateChanged(CoordinateData coordinateData)
        {
            if (this._coordinateChanged != null)
            {
                this._coordinateChanged(this, new CoordinateChangedEventArgs(coordinateData));
            }
        }
    }
}
