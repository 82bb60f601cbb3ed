// Stand-in for the eye-tracking engine's value types. Not the real engine.
namespace Tobii.Interaction.Client
{
    /// <summary>
    /// Whether the engine is installed and running.
    /// </summary>
    public enum EyeXAvailability
    {
        NotAvailable,
        NotRunning,
        Running
    }
}

namespace Tobii.Interaction.Framework
{
    /// <summary>
    /// How much the engine filters gaze points; the stand-in plays them as recorded in every mode.
    /// </summary>
    public enum GazePointDataMode
    {
        Unfiltered,
        LightlyFiltered
    }

    /// <summary>
    /// What the eye-tracking device is doing.
    /// </summary>
    public enum EyeTrackingDeviceStatus
    {
        Unknown,
        Tracking,
        TrackingPaused
    }

    /// <summary>
    /// Whether a user is in front of the device.
    /// </summary>
    public enum UserPresence
    {
        Present,
        NotPresent
    }

    /// <summary>
    /// A size, in mm for the display.
    /// </summary>
    public struct Size2
    {
        public Size2(double width, double height)
            : this()
        {
            this.Width = width;
            this.Height = height;
        }

        public double Width { get; private set; }

        public double Height { get; private set; }
    }

    /// <summary>
    /// A rectangle in screen pixels.
    /// </summary>
    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
            : this()
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }
    }
}
