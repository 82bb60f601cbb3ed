/*
 * Records live gaze samples as coordinate data through the shared stream recorder, supplying only
 * the per-sample conversion. The conversion matches the coordinate provider's: display-local
 * pixels are normalized by the display's pixel size and converted to DIU. The time provider's
 * elapsed microseconds are used as the time.
 */
namespace EyeXFramework
{
    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.Time;

    public class EyeXGazeRecorder : EyeXStreamRecorder<GazePointEventArgs, CoordinateData>
    {
        private readonly ITimeProvider _timeProvider;

        private readonly IDisplayAreaProvider _displayAreaProvider;

        private readonly IDiuConverter _diuConverter;

        public EyeXGazeRecorder(
            IEyeXStream<GazePointEventArgs> eyeXStream,
            ITimeProvider timeProvider,
            IDisplayAreaProvider displayAreaProvider,
            IDiuConverter diuConverter)
            : base(eyeXStream)
        {
            this._timeProvider = timeProvider;
            this._displayAreaProvider = displayAreaProvider;
            this._diuConverter = diuConverter;
        }

        protected override CoordinateData ConvertData(GazePointEventArgs data)
        {
            // Pixel can have negative values!
            var gazePixel = this._displayAreaProvider.GetLocalCoordinatesPixelPoint(new System.Windows.Point(data.X, data.Y));
            var gazeNormalized = new System.Windows.Point(gazePixel.X / this._displayAreaProvider.PixelWidth, gazePixel.Y / this._displayAreaProvider.PixelHeight);
            var gazeInDiu = new DiuPoint(this._diuConverter.ConvertPixelToDiu(gazePixel.X), this._diuConverter.ConvertPixelToDiu(gazePixel.Y));
            // No plane projection is done here; the normalized point itself is stored as the
            // projected point, unlike the fixation recorder's millimeter projection.
            var gazeProjected = gazeNormalized;
            return new CoordinateData(this._timeProvider.ElapsedMicroseconds, true, gazeInDiu, gazeProjected);
        }
    }
}
