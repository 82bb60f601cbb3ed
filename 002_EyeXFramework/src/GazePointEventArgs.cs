namespace EyeXFramework
{
    using System;

    /// <summary>
    /// A gaze point in screen pixels with its engine timestamp.
    /// </summary>
    public class GazePointEventArgs : EventArgs
    {
        public GazePointEventArgs(double x, double y, double timestamp)
        {
            this.X = x;
            this.Y = y;
            this.Timestamp = timestamp;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Timestamp { get; private set; }
    }
}
