// Stand-in for the pendant's application framework (TAF): the interfaces and attributes of its
// views, its resource manager, its assembly loader and its message reflector.
namespace DRAVEVIO.Robotics.Tps.Resources {
    using System;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Resources;

    /// <summary>
    /// Texts from a resource assembly, and images as files of that name in its folder.
    /// </summary>
    public class TpsResourceManager : ResourceManager {
        private string _imageFolder;

        /// <summary>
        /// Images only, from the application's folder.
        /// </summary>
        public TpsResourceManager() {
            _imageFolder = DRAVEVIO.Robotics.Taf.Base.TafAssembly.ApplicationFolder;
        }

        public TpsResourceManager(string baseName, Assembly assembly)
            : base(baseName, assembly) {
            _imageFolder = Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>
        /// The image file of that name, null when there is none.
        /// </summary>
        public Image GetImage(string name) {
            string file = string.IsNullOrEmpty(name) ? null : Path.Combine(_imageFolder, name);
            if (file == null || !File.Exists(file)) {
                return null;
            }
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(file)));
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Taf {
    using System;

    public interface ITpsViewSetup {
        bool Install(object sender, object data);
        void Uninstall();
    }

    public interface ITpsViewActivation {
        void Activate();
        void Deactivate();
    }

    public interface ITpsViewLaunchServices {
    }

    public enum TpsViewType {
        Main,
        Secondary
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class TpsViewAttribute : Attribute {
        private TpsViewType _tpsViewType;

        public TpsViewType TpsViewType {
            get { return _tpsViewType; }
            set { _tpsViewType = value; }
        }
    }
}

namespace DRAVEVIO.Robotics.Taf.Base {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    public interface ITacSetup {
        bool Install(object sender, object data);
        void Uninstall();
    }

    public interface ITacActivation {
        void Activate();
        void Deactivate();
    }

    public enum TacContainerType {
        ProductionScreen,
        FormHidden
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class TacAttribute : Attribute {
        private TacContainerType _containerType;

        public TacAttribute(TacContainerType containerType, string title, string image) {
            _containerType = containerType;
        }

        public TacContainerType ContainerType {
            get { return _containerType; }
        }
    }

    public enum TacStartPanelItemTag {
        None,
        KeepAlive
    }

    /// <summary>
    /// Names the view that the host creates: its assembly, its type and its start panel item.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TacStartPanelInfoAttribute : Attribute {
        private string _title;
        private string _assembly;
        private string _type;

        public TacStartPanelInfoAttribute(string title, string assembly, string type) {
            _title = title;
            _assembly = assembly;
            _type = type;
        }

        public string Title {
            get { return _title; }
        }

        public string Assembly {
            get { return _assembly; }
        }

        public string Type {
            get { return _type; }
        }

        public string ResourceAssembly { get; set; }

        public string ResourceBaseName { get; set; }

        public string ImagePath { get; set; }

        public TacStartPanelItemTag ItemTag { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TacFlashButtonAttribute : Attribute {
        public TacFlashButtonAttribute(bool flash) {
        }
    }

    public static class TafAssembly {
        /// <summary>
        /// The folder of the framework's assemblies, where the host, the views and their files sit.
        /// </summary>
        public static string ApplicationFolder {
            get { return Path.GetDirectoryName(typeof(TafAssembly).Assembly.Location); }
        }

        /// <summary>
        /// Loads an assembly file of the application's folder.
        /// </summary>
        public static Assembly Load(string file) {
            return Assembly.LoadFrom(Path.Combine(ApplicationFolder, file));
        }
    }

    public delegate void TafReflectorEventHandler(object sender, TafReflectionMessage message);

    public class TafReflectionMessage {
        private string _category;
        private string _message;
        private object _data;

        public TafReflectionMessage(string category, string message, object data) {
            _category = category;
            _message = message;
            _data = data;
        }

        public string Category {
            get { return _category; }
        }

        public string Message {
            get { return _message; }
        }

        public object Data {
            get { return _data; }
        }
    }

    /// <summary>
    /// Passes the host's messages to the subscribers of their category, and tells the host whether
    /// its own close button is wanted.
    /// </summary>
    public static class TafReflector {
        private static readonly List<KeyValuePair<string, TafReflectorEventHandler>> _subscribers = new List<KeyValuePair<string, TafReflectorEventHandler>>();
        private static bool _closeButtonActive = true;

        /// <summary>
        /// Raised when the framework close button is turned on or off.
        /// </summary>
        public static event EventHandler CloseButtonChanged;

        public static bool CloseButtonActive {
            get { return _closeButtonActive; }
        }

        public static void SubscribeCategory(object sender, TafReflectorEventHandler handler, params string[] categories) {
            foreach (string category in categories) {
                _subscribers.Add(new KeyValuePair<string, TafReflectorEventHandler>(category, handler));
            }
        }

        public static void UnsubscribeCategory(object sender, TafReflectorEventHandler handler, params string[] categories) {
            foreach (string category in categories) {
                _subscribers.Remove(new KeyValuePair<string, TafReflectorEventHandler>(category, handler));
            }
        }

        /// <summary>
        /// Sends a message to every subscriber of its category.
        /// </summary>
        public static void Post(string category, string message, object data) {
            TafReflectionMessage msg = new TafReflectionMessage(category, message, data);
            foreach (KeyValuePair<string, TafReflectorEventHandler> subscriber in _subscribers.ToArray()) {
                if (subscriber.Key == category) {
                    subscriber.Value(null, msg);
                }
            }
        }

        public static void ActivateTafCloseButton() {
            SetCloseButton(true);
        }

        public static void DecactivateTafCloseButton() {
            SetCloseButton(false);
        }

        private static void SetCloseButton(bool active) {
            _closeButtonActive = active;
            if (CloseButtonChanged != null) {
                CloseButtonChanged(null, EventArgs.Empty);
            }
        }
    }
}

namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime {
    /// <summary>
    /// The framework's launch services for the production screen, implemented by the host.
    /// </summary>
    public interface IProdScrLaunchServices {
        void RegisterProdScr(object prodScr);
        void RegisterApp(object app, string assembly, string type, out object cookie);
        void UnregisterApp(object cookie);
        bool IsAppRunning(string assembly, string type);
        void ActivateApplication(string assembly, string type);
    }

    /// <summary>
    /// The framework's attention services for the production screen, implemented by the host.
    /// </summary>
    public interface IProdScrAttentionServices {
        bool IsActiveApplication(object application);
        bool ActivateProdScr();
        bool DeactivateProdScr();
        bool ActivateBlink();
        bool DeactivateBlink();
    }
}
