using System;
using Tobii.EyeX.Client;
using Environment = Tobii.EyeX.Client.Environment;

namespace EnableDisableEyeTracking
{
    /// <summary>
    /// Toggles the engine's global eye-tracking setting once per instance; Dispose must follow Run
    /// to shut the connection down.
    /// </summary>
    public class EyeTrackingEnabledDisabledToggler : IDisposable
    {
        private Environment _environment;
        private Context _context;
        private bool _connected;
        private bool _eyeTrackingEnabled;

        public void Run()
        {
            // A non-null context means Run has already been called.
            if (_context != null)
                throw new InvalidOperationException("The EyeTrackingEnabledDisabledToggler host cannot be re-started.");

            _environment = Environment.Initialize(LogTarget.Trace);

            _context = new Context(false);
            _context.EnableConnection();
            // Waits up to five seconds for the connection to come up; if it is still not Connected
            // then, the toggle below does nothing.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (_context.ConnectionState != ConnectionState.Connected && clock.ElapsedMilliseconds < 5000)
            {
                System.Threading.Thread.Sleep(10);
            }

            ToggleEyeTrackingEnabledDisabled();
        }

        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // In C#, protected enables usage by a derived class
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (_context != null && !_context.IsInvalid)
                {
                    try
                    {
                        // Shutdown errors are swallowed so the context and environment are still
                        // disposed.
                        _context.Shutdown(1000, false);
                    }
                    catch (InteractionApiException)
                    {
                    }

                    _context.Dispose();
                    // Cleared fields make a repeated Dispose a no-op.
                    _context = null;
                }

                if (_environment != null)
                {
                    _environment.Dispose();
                    _environment = null;
                }
            }
        }

        private void WaitForEnableDisableEyeTrackingCommand()
        {
            ConsoleKey pressedKey;

            do
            {
                pressedKey = Console.ReadKey(true).Key;
                // Use a Bool to determine if the connection has been made or the stream started
                if (pressedKey == ConsoleKey.A && _connected == true)
                    ToggleEyeTrackingEnabledDisabled();
            } while (pressedKey != ConsoleKey.Escape);
        }

        /// <summary>
        /// Writes the inverse of the value just read; the asynchronous result is neither awaited
        /// nor checked.
        /// </summary>
        private void ToggleEyeTrackingEnabledDisabled()
        {
            // Check to make sure that the Context is connected
            if (_context.ConnectionState == ConnectionState.Connected)
            {
                // Get the current eye tracking state
                _eyeTrackingEnabled = _context.GetState("global.eyeTrackingEnabled").GetStateValueOrDefault<Boolean>();
                // Send the command to disable or enable eye tracking
                _context.SetStateAsync("global.eyeTrackingEnabled", !_eyeTrackingEnabled,
                   (data =>
                   {
                   }));
            }
        }
    }
}
