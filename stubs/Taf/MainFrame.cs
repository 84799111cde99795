// Stand-in for the pendant's application framework host (TAF.exe): a small WinForms program that
// creates the view named by TpsViewProductionScreen.dll's TacStartPanelInfo, installs and
// activates it in its 640 x 390 client area under a top bar 45 pixels high (where the view puts its
// close button), and gives it a task bar item, the framework close button and the framework
// services (SiteServices).
namespace DRAVEVIO.Robotics.WinCore.TPAppFwk {
    using System;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    public class MainFrame : Form {
        private const string VIEW_ASSEMBLY = "TpsViewProductionScreen.dll";
        private static bool _resolverInstalled = false;

        private RuntimeEnvironment _RuntimeEnvironment;
        private Panel _client;
        private Label _desktop;
        private System.Windows.Forms.Button _item;
        private System.Windows.Forms.Button _leave;
        private System.Windows.Forms.Button _closeButton;
        private Timer _blinkTimer;
        private Control _view;

        [STAThread]
        public static int Main() {
            MainFrame frame = new MainFrame();
            if (frame.View == null) {
                return 1;
            }
            Application.Run(frame);
            return 0;
        }

        /// <summary>
        /// Builds the whole host: the resolver, the framework services, the window, and the view
        /// installed and activated in it.
        /// </summary>
        public MainFrame() {
            if (!_resolverInstalled) {
                _resolverInstalled = true;
                AppDomain.CurrentDomain.AssemblyResolve += ResolveFileName;
            }
            _RuntimeEnvironment = new RuntimeEnvironment(this);
            InitializeComponent();
            CreateControl();
            LoadView();
        }

        #region Properties BEGIN
        /// <summary>
        /// The view, null when it could not be created.
        /// </summary>
        public Control View {
            get { return _view; }
        }

        public bool ViewShown {
            get { return _view != null && _view.Visible; }
        }

        public bool ItemBlinking {
            get { return _blinkTimer.Enabled; }
        }

        public SiteServices SiteServices {
            get { return _RuntimeEnvironment.Engine.Services; }
        }
        #endregion Properties END

        private void InitializeComponent() {
            Text = "TAF";
            ClientSize = new Size(640, 475);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            _client = new Panel();
            _client.Bounds = new Rectangle(0, 45, 640, 390);
            _desktop = new Label();
            _desktop.Text = "Desktop";
            _desktop.TextAlign = ContentAlignment.MiddleCenter;
            _desktop.Dock = DockStyle.Fill;
            _client.Controls.Add(_desktop);
            _item = new System.Windows.Forms.Button();
            _item.Bounds = new Rectangle(0, 437, 200, 36);
            _item.Click += delegate { ShowView(); };
            _leave = new System.Windows.Forms.Button();
            _leave.Text = "Desktop";
            _leave.Bounds = new Rectangle(210, 437, 100, 36);
            _leave.Click += delegate { LeaveView(); };
            _closeButton = new System.Windows.Forms.Button();
            _closeButton.Text = "X";
            _closeButton.Bounds = new Rectangle(590, 437, 46, 36);
            _closeButton.Click += delegate { CloseView(); };
            _blinkTimer = new Timer();
            _blinkTimer.Interval = 500;
            _blinkTimer.Tick += delegate { _item.BackColor = _item.BackColor == Color.Orange ? SystemColors.Control : Color.Orange; };
            Controls.Add(_client);
            Controls.Add(_item);
            Controls.Add(_leave);
            Controls.Add(_closeButton);
            TafReflector.CloseButtonChanged += TafReflector_CloseButtonChanged;
        }

        /// <summary>
        /// Creates the view that TacStartPanelInfo names, names the task bar item after it, then
        /// installs and activates it.
        /// </summary>
        private void LoadView() {
            try {
                foreach (Type type in TafAssembly.Load(VIEW_ASSEMBLY).GetTypes()) {
                    TacStartPanelInfoAttribute info = (TacStartPanelInfoAttribute)Attribute.GetCustomAttribute(type, typeof(TacStartPanelInfoAttribute));
                    if (info == null) {
                        continue;
                    }
                    TpsResourceManager rm = new TpsResourceManager(info.ResourceBaseName, TafAssembly.Load(info.ResourceAssembly));
                    _item.Name = info.Title;
                    _item.Text = rm.GetString(info.Title);
                    _item.Image = rm.GetImage(info.ImagePath);
                    _item.TextImageRelation = TextImageRelation.ImageBeforeText;
                    Control view = (Control)Activator.CreateInstance(TafAssembly.Load(info.Assembly).GetType(info.Type, true));
                    if (view.IsDisposed) {
                        return;
                    }
                    _view = view;
                    _client.Controls.Add(_view);
                    _view.BringToFront();
                    ((ITpsForm)_view).Closed += View_Closed;
                    ((ITacSetup)_view).Install(SiteServices, null);
                    ((ITacActivation)_view).Activate();
                    return;
                }
            } catch (Exception e) {
                Console.Error.WriteLine("TAF: failed to load the view: " + e);
                _view = null;
            }
        }

        /// <summary>
        /// The message boxes that the view showed before the window opened come onto it now.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            GTPUMessageBox.PlaceOpenBoxesOn(this);
        }

        #region Task bar BEGIN
        /// <summary>
        /// Shows the view; coming back to it activates it first. Posts ACTIVATED with the item.
        /// </summary>
        public void ShowView() {
            if (ActivateView()) {
                TafReflector.Post("TASK BAR ITEM", "ACTIVATED", _item);
            }
        }

        internal bool ActivateView() {
            if (_view == null) {
                return false;
            }
            if (!_view.Visible) {
                _view.Visible = true;
                ((ITacActivation)_view).Activate();
            }
            return true;
        }

        /// <summary>
        /// Leaves the view for the desktop.
        /// </summary>
        public void LeaveView() {
            if (_view == null || !_view.Visible) {
                return;
            }
            ((ITacActivation)_view).Deactivate();
            _view.Visible = false;
        }

        internal void Blink(bool on) {
            if (IsDisposed) {
                return;
            }
            _blinkTimer.Enabled = on;
            if (!on) {
                _item.BackColor = SystemColors.Control;
            }
        }

        private void CloseView() {
            if (_view != null) {
                Control view = _view;
                ((ITpsForm)view).Closed -= View_Closed;
                View_Closed(view, EventArgs.Empty);
                view.Dispose();
            }
        }

        private void TafReflector_CloseButtonChanged(object sender, EventArgs e) {
            _closeButton.Visible = TafReflector.CloseButtonActive;
        }

        /// <summary>
        /// The view closed itself: it is uninstalled and the host ends.
        /// </summary>
        private void View_Closed(object sender, EventArgs e) {
            ((ITacSetup)_view).Uninstall();
            _view = null;
            Close();
        }
        #endregion Task bar END

        /// <summary>
        /// A window closed with the view still in it uninstalls the view first.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e) {
            if (_view != null) {
                ((ITacSetup)_view).Uninstall();
                _view = null;
            }
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                TafReflector.CloseButtonChanged -= TafReflector_CloseButtonChanged;
            }
            base.Dispose(disposing);
            if (disposing) {
                _blinkTimer.Dispose();
            }
        }

        /// <summary>
        /// Loads file-style assembly names such as "TAF.exe" or "App.dll" from the application's
        /// folder, the one already loaded first.
        /// </summary>
        private static Assembly ResolveFileName(object sender, ResolveEventArgs args) {
            string name = args.Name;
            if (!name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) && !name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) {
                return null;
            }
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies()) {
                if (!loaded.IsDynamic && string.Equals(Path.GetFileName(loaded.Location), name, StringComparison.OrdinalIgnoreCase)) {
                    return loaded;
                }
            }
            string file = Path.Combine(TafAssembly.ApplicationFolder, name);
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }

    /// <summary>
    /// The framework's runtime environment; the view finds the site services through it.
    /// </summary>
    internal class RuntimeEnvironment {
        private RuntimeEngine _RuntimeEngine;

        internal RuntimeEnvironment(MainFrame frame) {
            _RuntimeEngine = new RuntimeEngine(frame);
        }

        internal RuntimeEngine Engine {
            get { return _RuntimeEngine; }
        }
    }

    internal class RuntimeEngine {
        private SiteServices _siteServices;

        internal RuntimeEngine(MainFrame frame) {
            _siteServices = new SiteServices(frame);
        }

        internal SiteServices Services {
            get { return _siteServices; }
        }
    }
}
