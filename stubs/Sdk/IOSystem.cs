// Stand-in for the controller SDK's IO system: the signals that the stand-in controller's file
// declares. A write is saved to the file, and Changed fires on every signal object of that name
// when the value really changes, for a write from this process or from another program.
namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain {
    using System;
    using System.Threading;

    public delegate void SignalChangedEventHandler(object sender, SignalChangedEventArgs e);

    public class SignalState {
        private float _value;

        internal SignalState(float value) {
            _value = value;
        }

        public float Value {
            get { return _value; }
        }

        public uint GroupValue {
            get { return (uint)_value; }
        }
    }

    public class SignalChangedEventArgs : EventArgs {
        private SignalState _newSignalState;

        internal SignalChangedEventArgs(SignalState state) {
            _newSignalState = state;
        }

        public SignalState NewSignalState {
            get { return _newSignalState; }
        }
    }

    public class IOSystem {
        private ControllerData _data;

        internal IOSystem(ControllerData data) {
            _data = data;
        }

        /// <summary>
        /// A DigitalSignal or a GroupSignal as the file declares it, null for an unknown name.
        /// </summary>
        public Signal GetSignal(string name) {
            switch (_data.GetSignalKind(name)) {
                case "digital":
                    return new DigitalSignal(_data, name);
                case "group":
                    return new GroupSignal(_data, name);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A signal; Changed comes, as the controller's events do, after the write that caused it: on
    /// the thread that got the signal, through its synchronization context, where it has one.
    /// </summary>
    public abstract class Signal : IDisposable {
        private ControllerData _data;
        private string _name;
        private SynchronizationContext _context;

        internal Signal(ControllerData data, string name) {
            _data = data;
            _name = name;
            _context = SynchronizationContext.Current;
            _data.SignalChanged += Data_SignalChanged;
        }

        public event SignalChangedEventHandler Changed;

        public float Value {
            get { return _data.GetSignalValue(_name); }
            set { _data.SetSignalValue(_name, value); }
        }

        private void Data_SignalChanged(object sender, string name) {
            if (name != _name) {
                return;
            }
            SignalChangedEventArgs e = new SignalChangedEventArgs(new SignalState(Value));
            ControllerData.Deliver(_context, delegate {
                SignalChangedEventHandler handler = Changed;
                if (handler != null) {
                    handler(this, e);
                }
            });
        }

        public void Dispose() {
            _data.SignalChanged -= Data_SignalChanged;
        }
    }

    public class DigitalSignal : Signal {
        internal DigitalSignal(ControllerData data, string name)
            : base(data, name) {
        }

        public int Get() {
            return (int)Value;
        }
    }

    public class GroupSignal : Signal {
        internal GroupSignal(ControllerData data, string name)
            : base(data, name) {
        }

        public uint GroupValue {
            get { return (uint)Value; }
            set { Value = value; }
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers.FileSystemDomain {
    using System.IO;

    /// <summary>
    /// The controller's file system: here a local folder, HOME/ inside the controller folder.
    /// </summary>
    public class FileSystem {
        private const int DIRECTORY_EXISTS = unchecked((int)0xC004A008);
        private ControllerData _data;

        internal FileSystem(ControllerData data) {
            _data = data;
        }

        public string GetEnvironmentVariableValue(string name) {
            return name == "HOME" ? Path.Combine(_data.Folder, "HOME") : null;
        }

        public void CreateDirectory(string path) {
            if (Directory.Exists(path)) {
                throw new GeneralException("Directory already exists: " + path, DIRECTORY_EXISTS);
            }
            Directory.CreateDirectory(path);
        }

        public bool Exists(string path) {
            return File.Exists(path) || Directory.Exists(path);
        }

        public void GetFile(string remoteFile, string localFile) {
            File.Copy(remoteFile, localFile, true);
        }

        public void PutFile(string localFile, string remoteFile) {
            File.Copy(localFile, remoteFile, true);
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl {
    using System.IO;

    /// <summary>
    /// Stand-in for the pendant's device library: the memory of this machine.
    /// </summary>
    public static class TPU {
        /// <summary>
        /// Memory in kB, read from /proc/meminfo; all 0 where there is none.
        /// </summary>
        public static void GetMemoryInfo(out int free, out int used, out int total) {
            free = 0;
            total = 0;
            if (File.Exists("/proc/meminfo")) {
                foreach (string line in File.ReadAllLines("/proc/meminfo")) {
                    string[] parts = line.Split(new char[] { ' ', ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (parts[0] == "MemTotal") {
                        total = int.Parse(parts[1]);
                    } else if (parts[0] == "MemAvailable") {
                        free = int.Parse(parts[1]);
                    }
                }
            }
            used = total - free;
        }
    }
}
