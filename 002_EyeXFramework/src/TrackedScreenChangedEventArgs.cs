/*
 * Carries the Windows device name of the screen the eye tracker now tracks to TrackedScreenChanged
 * subscribers.
 */
namespace EyeXFramework
{
    using System;

    public class TrackedScreenChangedEventArgs : EventArgs
    {
        public TrackedScreenChangedEventArgs(string trackedScreenDeviceName)
        {
            this.TrackedScreenDeviceName = trackedScreenDeviceName;
        }

        public string TrackedScreenDeviceName { get; private set; }
    }
}
