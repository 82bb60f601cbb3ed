// Replacement for the host application's display-area handling: pixel mapping on the real screens,
// DIU conversion and the display plane. Not the host's own library.
namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// The screen area that gaze is mapped to, in pixels.
    /// </summary>
    public interface IDisplayAreaProvider
    {
        double PixelWidth { get; }

        double PixelHeight { get; }

        System.Windows.Point GetLocalCoordinatesPixelPoint(System.Windows.Point screenPixelPoint);
    }

    /// <summary>
    /// The display area is the screen named by ScreenDeviceName, else the primary screen, looked up
    /// through the dispatcher.
    /// </summary>
    public class DisplayAreaProvider : IDisplayAreaProvider
    {
        private readonly IDispatcherWrapper _dispatcher;

        public DisplayAreaProvider(IDispatcherWrapper dispatcher)
        {
            this._dispatcher = dispatcher;
        }

        public string ScreenDeviceName { get; set; }

        public double PixelWidth
        {
            get { return this.Bounds.Width; }
        }

        public double PixelHeight
        {
            get { return this.Bounds.Height; }
        }

        private Rectangle Bounds
        {
            get
            {
                var bounds = Rectangle.Empty;
                this._dispatcher.Invoke(() => bounds = (Screen.AllScreens.FirstOrDefault(screen => screen.DeviceName == this.ScreenDeviceName) ?? Screen.PrimaryScreen).Bounds);
                return bounds;
            }
        }

        public System.Windows.Point GetLocalCoordinatesPixelPoint(System.Windows.Point screenPixelPoint)
        {
            var bounds = this.Bounds;
            return new System.Windows.Point(screenPixelPoint.X - bounds.X, screenPixelPoint.Y - bounds.Y);
        }
    }

    public interface IDiuConverter
    {
        double ConvertPixelToDiu(double pixels);
    }

    /// <summary>
    /// Converts pixels to device-independent units (1/96 inch) at the screen's DPI.
    /// </summary>
    public class DiuConverter : IDiuConverter
    {
        private readonly double _dpi;

        public DiuConverter()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                this._dpi = graphics.DpiX;
            }
        }

        public double ConvertPixelToDiu(double pixels)
        {
            return pixels * 96 / this._dpi;
        }
    }

    /// <summary>
    /// The display's plane in mm.
    /// </summary>
    public interface IDisplayPlaneProvider
    {
        System.Windows.Size MillimeterSize { get; }
    }

    public class DisplayPlaneProvider : IDisplayPlaneProvider
    {
        public DisplayPlaneProvider(double width, double height)
        {
            this.MillimeterSize = new System.Windows.Size(width, height);
        }

        public System.Windows.Size MillimeterSize { get; private set; }
    }
}
