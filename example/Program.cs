/*
 * Runs the gaze source from the console: it checks engine availability, starts the source context
 * with this class as its dispatcher, prints live events, records gaze and fixations until Enter is
 * pressed, then prints what was recorded before the context is disposed.
 */
namespace Example
{
    using System;

    using EyeXFramework;

    using Tobii.GazeViewer.Common;

    /// <summary>
    /// Plays the host application's part for EyeXFramework: starts the gaze source, prints what it
    /// reports and records until Enter is pressed.
    /// </summary>
    public class Program : IDispatcherWrapper
    {
        public static int Main()
        {
            // Returns exit code 1 without creating a context when the engine is unavailable; 0 is
            // returned only after a full run.
            if (!EyeXSourceContext.IsEyeXAvailable)
            {
                Console.WriteLine("The eye-tracking engine is not available.");
                return 1;
            }

            using (var context = new EyeXSourceContext(new Program()))
            {
                // Attached before Init, so it also prints any tracked-screen change that Init
                // itself reports.
                context.TrackedScreenChanged += (sender, e) => Console.WriteLine("Tracked screen: {0}", e.TrackedScreenDeviceName);
                context.Init();
                context.EyeTrackingDeviceStatusChanged += (sender, e) => Console.WriteLine("Device status: {0}", e.Value);
                context.UserNameProvider.CurrentUserNameChanged += (sender, e) => Console.WriteLine("User name: {0}", e.UserName);
                context.CoordinateProvider.CoordinateChanged += (sender, e) => Console.WriteLine("Gaze: {0} (DIU {1}, {2})", e.CoordinateData.ProjectedPoint, e.CoordinateData.DiuPoint.X, e.CoordinateData.DiuPoint.Y);
                context.GazeRecorder.BeginRecording();
                context.FixationRecorder.BeginRecording();
                Console.WriteLine("Recording; press Enter to stop.");
                Console.ReadLine();
                context.GazeRecorder.EndRecording();
                context.FixationRecorder.EndRecording();

                Console.WriteLine("User name: {0}, tracking state: {1}", context.UserNameProvider.CurrentUserName, context.TrackingState);
                // Read after EndRecording; timestamps are printed as microseconds and fixation
                // positions as mm, the units of the recorded types.
                foreach (var sample in context.GazeRecorder.ObtainData())
                {
                    Console.WriteLine("Recorded gaze at {0} us: {1}", sample.Timestamp, sample.ProjectedPoint);
                }

                foreach (var fixation in context.FixationRecorder.ObtainData())
                {
                    Console.WriteLine("Fixation at {0} mm, from {1} us for {2} us", fixation.Position, fixation.StartTime, fixation.Duration);
                }
            }

            return 0;
        }

        /// <summary>
        /// Runs the action at once, on the calling thread.
        /// </summary>
        void IDispatcherWrapper.Invoke(Action action)
        {
            // Runs synchronously, so callers that read a value set inside the action as soon as
            // Invoke returns, as DisplayAreaProvider.Bounds does, get that value.
            action();
        }
    }
}
