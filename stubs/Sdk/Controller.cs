// Stand-in for the robot controller's SDK (Controllers, Discovery, RAPID data): every Controller
// object is a view of one stand-in controller, a folder that holds HOME/ and the plain text file
// controller.cfg with the signals, the RAPID data and the controller state.
namespace DRAVEVIO.Robotics {
    using System;

    /// <summary>
    /// An error of the controller SDK; HResult carries the controller's error code.
    /// </summary>
    public class GeneralException : Exception {
        public GeneralException(string message, string location, string text1, string text2)
            : base(message + " (" + location + ")") {
        }

        internal GeneralException(string message, int hresult)
            : base(message) {
            HResult = hresult;
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers.Discovery {
    using System;
    using System.IO;

    /// <summary>
    /// Finds the stand-in controller folder: the environment variable PRODSCR_CONTROLLER, else the
    /// folder "controller" beside the application.
    /// </summary>
    public static class ControllerFolder {
        public const string VARIABLE = "PRODSCR_CONTROLLER";

        public static string Path {
            get {
                string dir = Environment.GetEnvironmentVariable(VARIABLE);
                if (string.IsNullOrEmpty(dir)) {
                    dir = System.IO.Path.Combine(DRAVEVIO.Robotics.Taf.Base.TafAssembly.ApplicationFolder, "controller");
                }
                return System.IO.Path.GetFullPath(dir);
            }
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers {
    using System;
    using DRAVEVIO.Robotics.Controllers.FileSystemDomain;
    using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

    public enum ControllerState {
        Init,
        MotorsOff,
        MotorsOn,
        GuardStop,
        EmergencyStop,
        SystemFailure
    }

    /// <summary>
    /// A connection to the stand-in controller.
    /// </summary>
    public class Controller : IDisposable {
        private ControllerData _data;
        private FileSystem _fileSystem;
        private IOSystem _ioSystem;

        public Controller() {
            _data = ControllerData.Open(Discovery.ControllerFolder.Path);
            _fileSystem = new FileSystem(_data);
            _ioSystem = new IOSystem(_data);
        }

        public FileSystem FileSystem {
            get { return _fileSystem; }
        }

        public IOSystem IOSystem {
            get { return _ioSystem; }
        }

        public ControllerState State {
            get { return _data.State; }
        }

        /// <summary>
        /// The RAPID data of that name ("task/module/name"), null when the controller has none.
        /// </summary>
        public RapidData GetRapidData(string name) {
            return _data.HasRapidData(name) ? new RapidData(_data, name) : null;
        }

        public void Dispose() {
        }
    }

    /// <summary>
    /// One RAPID data of the controller, with its value as text; ValueChanged comes as a signal's
    /// Changed does.
    /// </summary>
    public class RapidData : IDisposable {
        private ControllerData _data;
        private string _name;
        private System.Threading.SynchronizationContext _context;

        internal RapidData(ControllerData data, string name) {
            _data = data;
            _name = name;
            _context = System.Threading.SynchronizationContext.Current;
            _data.RapidChanged += Data_RapidChanged;
        }

        public event EventHandler ValueChanged;

        public string Value {
            get { return _data.GetRapidValue(_name); }
        }

        private void Data_RapidChanged(object sender, string name) {
            if (name == _name) {
                ControllerData.Deliver(_context, delegate {
                    if (ValueChanged != null) {
                        ValueChanged(this, EventArgs.Empty);
                    }
                });
            }
        }

        public void Dispose() {
            _data.RapidChanged -= Data_RapidChanged;
        }
    }
}
