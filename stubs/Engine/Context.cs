// Stand-in for the eye-tracking device and its service: a context plays the engine file (states,
// gaze points and eye distances) on a thread of its own. Not the real engine.
namespace Tobii.EyeX.Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Tobii.Interaction.Framework;

    /// <summary>
    /// A connection to the engine: its states, their observers and its data handlers.
    /// </summary>
    public class Context : IDisposable
    {
        private readonly object _lock = new object();

        private readonly Dictionary<string, string> _states = new Dictionary<string, string>();

        private readonly Dictionary<string, Action<StateBag>> _stateObservers = new Dictionary<string, Action<StateBag>>();

        private readonly ManualResetEvent _stop = new ManualResetEvent(false);

        private string _path;

        private string[] _lines;

        private Thread _thread;

        /// <summary>
        /// The flag is the client's threading option; the stand-in has no use for it.
        /// </summary>
        public Context(bool flag)
        {
        }

        private event GazePointDataHandler GazePointData;

        private event EyePositionDataHandler EyePositionData;

        public ConnectionState ConnectionState { get; private set; }

        public bool IsInvalid { get; private set; }

        /// <summary>
        /// Connects at once when the engine file exists, taking the states before its first sample
        /// line, and starts playing the file.
        /// </summary>
        public void EnableConnection()
        {
            this._path = Environment.EnginePath;
            if (!File.Exists(this._path))
            {
                return;
            }

            this._lines = File.ReadAllLines(this._path).Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#")).ToArray();
            foreach (var state in this._lines.TakeWhile(line => line.Contains("=")).Select(line => line.Split(new[] { '=' }, 2)))
            {
                this._states[state[0]] = state[1];
            }

            this.ConnectionState = ConnectionState.Connected;
            this._thread = new Thread(this.Play) { IsBackground = true };
            this._thread.Start();
        }

        public StateBag GetState(string statePath)
        {
            lock (this._lock)
            {
                string value;
                this._states.TryGetValue(statePath, out value);
                return new StateBag(value);
            }
        }

        /// <summary>
        /// Sets the state, rewrites its line in the engine file (adding it where there is none),
        /// tells the observers, then calls the handler.
        /// </summary>
        public void SetStateAsync(string statePath, object value, AsyncDataHandler handler)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            lock (this._lock)
            {
                this._states[statePath] = text;
                var lines = File.ReadAllLines(this._path).ToList();
                var index = lines.FindIndex(line => line.Trim().StartsWith(statePath + "="));
                if (index < 0)
                {
                    lines.Insert(0, statePath + "=" + text);
                }
                else
                {
                    lines[index] = statePath + "=" + text;
                }

                File.WriteAllLines(this._path, lines);
            }

            this.NotifyObservers(statePath);
            handler(this.GetState(statePath));
        }

        public void RegisterStateObserver(string statePath, Action<StateBag> observer)
        {
            lock (this._lock)
            {
                Action<StateBag> observers;
                this._stateObservers.TryGetValue(statePath, out observers);
                this._stateObservers[statePath] = observers + observer;
            }
        }

        public void RegisterGazePointDataHandler(GazePointDataMode mode, GazePointDataHandler handler)
        {
            this.GazePointData += handler;
        }

        public void UnregisterGazePointDataHandler(GazePointDataHandler handler)
        {
            this.GazePointData -= handler;
        }

        public void RegisterEyePositionDataHandler(EyePositionDataHandler handler)
        {
            this.EyePositionData += handler;
        }

        public void UnregisterEyePositionDataHandler(EyePositionDataHandler handler)
        {
            this.EyePositionData -= handler;
        }

        /// <summary>
        /// Stops the engine thread, waiting at most the timeout in ms.
        /// </summary>
        public void Shutdown(int timeout, bool logRemainingObjects)
        {
            if (this._thread == null)
            {
                throw new InteractionApiException("The context never connected.");
            }

            this._stop.Set();
            this._thread.Join(timeout);
            this.ConnectionState = ConnectionState.Disconnected;
        }

        public void Dispose()
        {
            this.IsInvalid = true;
        }

        /// <summary>
        /// Sends each sample when it is due (its timestamp in ms from the connection), after the
        /// state lines met since the previous sample; the states at connection go out unchanged.
        /// </summary>
        private void Play()
        {
            var clock = Stopwatch.StartNew();
            var atConnection = true;
            var changes = new List<string[]>();
            foreach (var line in this._lines)
            {
                if (line.Contains("="))
                {
                    var state = line.Split(new[] { '=' }, 2);
                    changes.Add(new[] { state[0], atConnection ? null : state[1] });
                    continue;
                }

                var fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var values = fields.Skip(1).Select(field => double.Parse(field, CultureInfo.InvariantCulture)).ToArray();
                if (this._stop.WaitOne(TimeSpan.FromMilliseconds(Math.Max(0, values[0] - clock.ElapsedMilliseconds))))
                {
                    return;
                }

                this.SendStates(changes);
                atConnection = false;
                if (fields[0] == "gaze")
                {
                    this.GazePointData?.Invoke(values[0], values[1], values[2]);
                }
                else
                {
                    this.EyePositionData?.Invoke(values[0], values[1] != 0, values[2], values[3] != 0, values[4]);
                }
            }

            this.SendStates(changes);
        }

        private void SendStates(List<string[]> changes)
        {
            foreach (var change in changes)
            {
                if (change[1] != null)
                {
                    lock (this._lock)
                    {
                        this._states[change[0]] = change[1];
                    }
                }

                this.NotifyObservers(change[0]);
            }

            changes.Clear();
        }

        private void NotifyObservers(string statePath)
        {
            Action<StateBag> observers;
            lock (this._lock)
            {
                this._stateObservers.TryGetValue(statePath, out observers);
            }

            observers?.Invoke(this.GetState(statePath));
        }
    }
}
