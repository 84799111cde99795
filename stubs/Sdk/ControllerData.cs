// Stand-in for the robot controller itself: the shared state of one controller folder, read from
// and saved to its plain text file controller.cfg. One line an entry:
//   state <ControllerState>            the controller state
//   digital <name> <value>             a digital signal
//   group <name> <value>               a group signal
//   rapid <task/module/name> <value>   a RAPID data
// Lines that start with # are kept as they are. A change that another program writes to the file
// is noticed within a second.
namespace DRAVEVIO.Robotics.Controllers {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    internal class ControllerData {
        internal const string FILE_NAME = "controller.cfg";
        private const int POLL_INTERVAL = 500;

        private static readonly Dictionary<string, ControllerData> _folders = new Dictionary<string, ControllerData>();

        private readonly string _folder;
        private readonly string _file;
        private readonly List<string[]> _lines = new List<string[]>();
        private ControllerState _state = ControllerState.MotorsOff;
        private string _lastText;
        private Timer _pollTimer;

        /// <summary>
        /// Raised with the name of a signal whose value changed.
        /// </summary>
        internal event EventHandler<string> SignalChanged;

        /// <summary>
        /// Raised with the name of a RAPID data whose value changed.
        /// </summary>
        internal event EventHandler<string> RapidChanged;

        private ControllerData(string folder) {
            _folder = folder;
            _file = Path.Combine(folder, FILE_NAME);
            Read();
            _pollTimer = new Timer(Poll, null, POLL_INTERVAL, POLL_INTERVAL);
        }

        internal static ControllerData Open(string folder) {
            lock (_folders) {
                ControllerData data;
                if (!_folders.TryGetValue(folder, out data)) {
                    data = new ControllerData(folder);
                    _folders.Add(folder, data);
                }
                return data;
            }
        }

        internal string Folder {
            get { return _folder; }
        }

        internal ControllerState State {
            get { lock (this) { return _state; } }
        }

        #region Signals BEGIN
        /// <summary>
        /// "digital" or "group" for a signal that the file declares, null otherwise.
        /// </summary>
        internal string GetSignalKind(string name) {
            lock (this) {
                string[] entry = Find(name, "digital", "group");
                return entry == null ? null : entry[0];
            }
        }

        internal float GetSignalValue(string name) {
            lock (this) {
                string[] entry = Find(name, "digital", "group");
                return entry == null ? 0 : ParseFloat(entry[2]);
            }
        }

        /// <summary>
        /// Saves a new value and tells every signal of that name, only when it really changes.
        /// </summary>
        internal void SetSignalValue(string name, float value) {
            lock (this) {
                string[] entry = Find(name, "digital", "group");
                if (entry == null || ParseFloat(entry[2]) == value) {
                    return;
                }
                entry[2] = value.ToString(CultureInfo.InvariantCulture);
                Write();
            }
            Raise(SignalChanged, name);
        }
        #endregion Signals END

        #region RAPID data BEGIN
        internal bool HasRapidData(string name) {
            lock (this) {
                return Find(name, "rapid") != null;
            }
        }

        internal string GetRapidValue(string name) {
            lock (this) {
                string[] entry = Find(name, "rapid");
                return entry == null ? null : entry[2];
            }
        }
        #endregion RAPID data END

        #region File BEGIN
        private string[] Find(string name, params string[] kinds) {
            foreach (string[] entry in _lines) {
                if (entry.Length == 3 && entry[1] == name && Array.IndexOf(kinds, entry[0]) >= 0) {
                    return entry;
                }
            }
            return null;
        }

        private static float ParseFloat(string text) {
            float value;
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }

        /// <summary>
        /// Reads the file into _lines: an entry as {kind, name, value}, any other line as itself.
        /// </summary>
        private void Read() {
            _lines.Clear();
            if (!File.Exists(_file)) {
                return;
            }
            _lastText = File.ReadAllText(_file);
            foreach (string line in _lastText.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                string[] parts = line.Trim().Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && parts[0] == "state") {
                    _state = (ControllerState)Enum.Parse(typeof(ControllerState), parts[1], true);
                } else if (parts.Length == 3 && (parts[0] == "digital" || parts[0] == "group" || parts[0] == "rapid")) {
                    _lines.Add(new string[] { parts[0], parts[1], parts[2].Trim() });
                    continue;
                }
                _lines.Add(new string[] { line });
            }
        }

        private void Write() {
            List<string> text = new List<string>();
            foreach (string[] entry in _lines) {
                text.Add(string.Join(" ", entry));
            }
            _lastText = string.Join("\n", text.ToArray()) + "\n";
            File.WriteAllText(_file, _lastText);
        }

        /// <summary>
        /// Reads the file again when another program has changed it, and tells of each value that
        /// changed.
        /// </summary>
        private void Poll(object state) {
            List<string> signals = new List<string>();
            List<string> rapids = new List<string>();
            try {
                lock (this) {
                    if (!File.Exists(_file) || File.ReadAllText(_file) == _lastText) {
                        return;
                    }
                    Dictionary<string, string> before = new Dictionary<string, string>();
                    foreach (string[] entry in _lines) {
                        if (entry.Length == 3) {
                            before[entry[0] + " " + entry[1]] = entry[2];
                        }
                    }
                    Read();
                    foreach (string[] entry in _lines) {
                        string old;
                        if (entry.Length == 3 && before.TryGetValue(entry[0] + " " + entry[1], out old) && old != entry[2]) {
                            (entry[0] == "rapid" ? rapids : signals).Add(entry[1]);
                        }
                    }
                }
            } catch (Exception e) {
                Console.Error.WriteLine("Controller: failed to read {0}: {1}", _file, e.Message);
                return;
            }
            // A subscriber's exception is reported here, as it has no caller on this thread.
            try {
                signals.ForEach(delegate(string name) { Raise(SignalChanged, name); });
                rapids.ForEach(delegate(string name) { Raise(RapidChanged, name); });
            } catch (Exception e) {
                Console.Error.WriteLine("Controller: a change handler failed: " + e);
            }
        }

        /// <summary>
        /// Runs an event later on the context's thread, or at once where there is no context.
        /// </summary>
        internal static void Deliver(SynchronizationContext context, SendOrPostCallback callback) {
            if (context != null) {
                context.Post(callback, null);
            } else {
                callback(null);
            }
        }

        private void Raise(EventHandler<string> handler, string name) {
            if (handler != null) {
                handler(this, name);
            }
        }
        #endregion File END
    }
}
