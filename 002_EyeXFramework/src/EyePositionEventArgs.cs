namespace EyeXFramework
{
    using System;

    /// <summary>
    /// Both eyes' positions with their engine timestamp.
    /// </summary>
    public class EyePositionEventArgs : EventArgs
    {
        public EyePositionEventArgs(EyePosition leftEye, EyePosition rightEye, double timestamp)
        {
            this.LeftEye = leftEye;
            this.RightEye = rightEye;
            this.Timestamp = timestamp;
        }

        public EyePosition LeftEye { get; private set; }

        public EyePosition RightEye { get; private set; }

        public double Timestamp { get; private set; }
    }

    /// <summary>
    /// One eye's distance from the screen in mm, when the eye was found.
    /// </summary>
    public class EyePosition
    {
        public EyePosition(bool isValid, double z)
        {
            this.IsValid = isValid;
            this.Z = z;
        }

        public bool IsValid { get; private set; }

        public double Z { get; private set; }
    }
}
