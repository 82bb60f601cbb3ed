/*
 * Flips the eye-tracking enabled state once, only when the first argument is exactly "SCM".
 */
using Tobii.EyeX.Client;

namespace EnableDisableEyeTracking
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "SCM")
            {
                var eyeTrackerEnablerDisabler = new EyeTrackingEnabledDisabledToggler();
                // Waits up to five seconds for a connection; if none comes up, nothing is toggled.
                eyeTrackerEnablerDisabler.Run();
                eyeTrackerEnablerDisabler.Dispose();
            }   
        }
    }
}
