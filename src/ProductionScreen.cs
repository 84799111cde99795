/*
 * Hosts the production screen as one form. The constructor finds the setup XML under the
 * controller's HOME, creating the folders and an empty file when needed. Install then loads that
 * setup, merges any new configuration, builds the widgets and app buttons and hooks two digital
 * signals. Under WinCE the setup is edited in a local temp copy that is pulled from and pushed
 * back to the controller; elsewhere both paths name the same file. Static members expose the
 * single live instance, its controller and its resource manager, so construction must finish
 * before they are used. Calls from other code are marshalled onto the UI thread with Invoke or
 * BeginInvoke, and host messages and signal changes decide which layer is in front.
 */
namespace DRAVEVIO.Robotics.ProductionScreen {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Reflection;
    using System.IO;

    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk;
    using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Taf;
    using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
    using DRAVEVIO.Robotics.ProductionScreen.Base;
    using DRAVEVIO.Robotics.Controllers;
    using DRAVEVIO.Robotics.Controllers.FileSystemDomain;
    using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

    /// <summary>
    /// The form keeps one live instance in _this and shares it with other classes through the
    /// static properties below. The host finds and creates it from the assembly and type names
    /// given in these attributes.
    /// </summary>
    [TacStartPanelInfo("PRODSCR_DRAVEVIO_MENU_TITLE", "TpsViewProductionScreen.dll", "DRAVEVIO.Robotics.ProductionScreen.ProductionScreen",
      ResourceAssembly = "ProductionScreenTexts.dll", ResourceBaseName = "DRAVEVIO.Robotics.ProductionScreen.strings",
      ImagePath="ProdScrIcon32.png", ItemTag = TacStartPanelItemTag.KeepAlive)]
    [TacFlashButton(true)]
    [Tac(TacContainerType.ProductionScreen, "PRODSCR_DRAVEVIO_MENU_TITLE", "ProdScrIcon32.png")]
    public class ProductionScreen : TpsForm, ITacSetup, ITacActivation {
        /// <summary>
        /// Module tag passed to every ErrorHandler and ExceptionHandler call in this class, so log
        /// entries can be traced back here.
        /// </summary>
        internal const string CURRENT_MODULE = "ProductionScreen";
        #region Singleton BEGIN
        /// <summary>
        /// Null until a constructor has finished its setup, and set back to null by Dispose. The
        /// static properties that dereference _this will throw while no instance exists.
        /// </summary>
        internal static ProductionScreen Instance {
            get { return _this; }
        }
        internal static Controller Controller {
            get { return _controller; }
        }
        /// <summary>
        /// Reads through _this, so any use before construction or after Dispose throws a
        /// NullReferenceException rather than returning null.
        /// </summary>
        internal static TpsResourceManager ResourceManager { 
            get { return _this._tpsRM; }
        }
        internal static bool RunningUnderWinCE {
            get { return _this._runningUnderWinCE; }
        }
        internal static bool IsWidgetsMovable { 
            get { return _isWidgetsMovable; }
            set { _isWidgetsMovable = value; }
        }
        /// <summary>
        /// When no setup is loaded, each call returns a new empty list. Anything added to that list
        /// is not kept in the project.
        /// </summary>
        internal static List<WidgetInfo> Widgets {
            get {
                if (_this._projectSetup == null || _this._projectSetup.Widgets == null) {
                    return new List<WidgetInfo>();
                }
                return _this._projectSetup.Widgets;
            }
        }
        /// <summary>
        /// Delegates to the app button panel created in InstallApps. Before Install runs, callers
        /// get a fresh empty list.
        /// </summary>
        internal static List<AppButton> Apps {
            get {
                if (_this._appButtonPanel == null) {
                    return new List<AppButton>();
                }
                return _this._appButtonPanel.AppButtons;
            }
        }
        /// <summary>
        /// Although this is an instance property, it reads the shared _this instance, and it
        /// returns 0 until InstallApps has created the panel.
        /// </summary>
        internal int NumberOfAppPages {
            get {
                if (_this._appButtonPanel == null) {
                    return 0;
                }
                return _this._appButtonPanel.NumberOfPages;
            }
        }
        #endregion Singleton END
        #region Private data BEGIN
        /// <summary>
        /// Name of the controller I/O signal that Install sets to 1 and that Watchdog_Changed keeps
        /// at 1 while the screen runs.
        /// </summary>
        private const string WATCHDOG_SIGNAL = "ProdScrIsRunning";
        /// <summary>
        /// Name of the controller I/O signal that, when it goes above 0, brings the main screen
        /// layers to the front. See ForceMainScreen_Changed.
        /// </summary>
        private const string FORCEMAIN_SIGNAL = "ProdScrForceMain";
        internal ITpsViewLaunchServices _tpsSite = null;
        internal IProdScrLaunchServices _tpsProdScrLaunch = null;
        internal IProdScrAttentionServices _tpsProdScrAttention = null;

        private static ProductionScreen _this = null;
        private static bool _isWidgetsMovable = false;
        private static Controller _controller = null;
        internal TpsResourceManager _tpsRM = null;
        internal IProdScrAttentionAPI _attention = null;
        internal IProdScrOpListenerAPI _opListener = null;
        /// <summary>
        /// Default local working copy. The constructor replaces it with the controller path when
        /// not under WinCE, so load and save then work on the controller file directly.
        /// </summary>
        private string _localSetupFile = "temp/ProductionSetup.xml";
        /// <summary>
        /// Snapshot taken by StoreCurrentView and used once by RestoreStoredView. While it is
        /// non-null, further store calls are ignored.
        /// </summary>
        private StoredView _storedView = null;
        private bool _runningUnderWinCE = false;
        private AppButtonPanel _appButtonPanel;
        private WidgetPanel _widgetPanel;
        private ProductionScreenClose _psClose;
        private Panel _backPanel;
        /// <summary>
        /// Raised through OnCloseAppMenu on a mouse down on the form, on a Selected event from
        /// either panel, and on Deactivate.
        /// </summary>
        internal event CloseAppMenuHandler CloseAppMenu;
        /// <summary>
        /// Set by Activate when a visible app was shown again. The next task-bar activation message
        /// then leaves that app in front instead of resetting to the main layers, and the flag is
        /// cleared.
        /// </summary>
        private bool _reactivated;
        private string _controllerSetupFile;
        private ProjectInfo _projectSetup;
        private DigitalSignal _watchdog = null;
        private DigitalSignal _forceMainScreen = null;
        /// <summary>
        /// True while the close confirmation box is open. ReflectorMessage ignores all messages
        /// during that time.
        /// </summary>
        private bool _isClosingApplication = false;
        #endregion Private data END

        #region Constructor BEGIN
        /// <summary>
        /// Constructor. If an instance already exists, it returns at once, so a second object stays
        /// uninitialized and the singleton is unchanged.
        /// </summary>
        public ProductionScreen() {
            if (_this != null) {
                return;
            }
            try {
                // Decides whether the setup file must be copied between a local temp path and the
                // controller (WinCE) or used in place.
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    _runningUnderWinCE = true;
                } else {
                    _runningUnderWinCE = false;
                }
                _controller = new Controller();
                // Create path settings.
                _controllerSetupFile = _controller.FileSystem.GetEnvironmentVariableValue("HOME");
                _controllerSetupFile = Path.Combine(_controllerSetupFile, ProductionScreenSettings.RootDirectory);
                CreateDirectory(_controllerSetupFile);
                CreateDirectory(Path.Combine(_controllerSetupFile, "tps"));
                _controllerSetupFile = Path.Combine(_controllerSetupFile, "ProductionSetup.xml");
                // Off WinCE the controller is reached locally, so the working copy and the
                // controller file become the same path.
                if (!_runningUnderWinCE) { // If controller is local.
                    _localSetupFile = _controllerSetupFile;
                }
                // Create empty setup file.
                if (!_controller.FileSystem.Exists(_controllerSetupFile)) {
                    ProjectInfo pi = new ProjectInfo();
                    pi.SaveProjectToFile(_localSetupFile);
                    if (_runningUnderWinCE) {
                        _controller.FileSystem.PutFile(_localSetupFile, _controllerSetupFile);
                    }
                }
                // Resource manager creation BEGIN
                _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.ProductionScreen.strings", TafAssembly.Load("ProductionScreenTexts.dll"));
                if (_tpsRM == null) {
                    throw new GeneralException("Failed to load TpsResourceManager.", "ctor", "", "");
                }
                // Resource manager creation END
                // Initialize component
                _this = this;
                InitializeComponent();
                IsWidgetsMovable = false;
                // Removed the title bar to make the look more touch friendly.
                base.TitleBarVisible = false;
                // Keeps the white back panel on top of the form's other controls until the widget
                // and app panels are added in Install.
                _backPanel.BringToFront();
                MouseDown += new MouseEventHandler(Any_MouseDown);
                // Close button
                _psClose = new ProductionScreenClose();
                _psClose.MouseUp += new MouseEventHandler(Close_MouseUp);
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, "ProductionScreen constructor failed.", e);
                ExceptionHandler.HandleException(this, "ProductionScreen.ProductionScreen", e);
                // On any construction failure the error is logged and reported, then the form
                // closes and disposes itself, so the host is left with a disposed object.
                base.CloseMe();
                this.Dispose();
            }
        }
        #endregion Constructor END

        /// <summary>
        /// Releases everything Install and the constructor created, and clears _this so a later
        /// constructor can build a new singleton.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!base.IsDisposed) {
                try {
                    if (disposing) {
                        #region ResourceManager BEGIN
                        if (_tpsRM != null) {
                            _tpsRM = null;
                        }
                        #endregion ResourceManager END
                        #region Widget handling BEGIN
                        if (_projectSetup != null) {
                            // Each widget control is disposed before the panel that shows it, and
                            // its reference in WidgetInfo is cleared.
                            foreach (WidgetInfo wi in _projectSetup.Widgets) {
                                if (wi.Widget != null) {
                                    wi.Widget.Dispose();
                                    wi.Widget = null;
                                }
                            }
                            _projectSetup = null;
                        }
                        if (_widgetPanel != null) {
                            _widgetPanel.Dispose();
                            _widgetPanel = null;
                        }
                        #endregion Widget handling END
                        #region App button handling BEGIN
                        if (_appButtonPanel != null) {
                            _appButtonPanel.Dispose();
                            _appButtonPanel = null;
                        }
                        #endregion App button handling END
                        // The listener and attention objects are only torn down here, not disposed
                        // or nulled.
                        if (_opListener != null) {
                            _opListener.TearDown();
                        }
                        if (_attention != null) {
                            _attention.TearDown();
                        }
                        // Close buttons
                        if (_psClose != null) {
                            _psClose.Dispose();
                            _psClose = null;
                        }
                        #region Controller BEGIN
                        // The controller is static and shared, so disposing it here affects every
                        // user of ProductionScreen.Controller.
                        if (_controller != null) {
                            _controller.Dispose();
                            _controller = null;
                        }
                        #endregion Controller END
                        if (_backPanel != null) {
                            _backPanel.Dispose();
                            _backPanel = null;
                        }
                        if (_watchdog != null) {
                            _watchdog.Dispose();
                            _watchdog = null;
                        }
                        if (_forceMainScreen != null) {
                            _forceMainScreen.Dispose();
                            _forceMainScreen = null;
                        }
                        // From here on, static properties such as ResourceManager and Instance no
                        // longer reach this form.
                        _this = null;
                    }
                } finally {
                    try {
                        base.Dispose(disposing);
                    } catch (Exception e) {
                        ExceptionHandler.HandleException(this, "ProductionScreen.Dispose", e);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the fixed 640x390 white back panel that fills the form. The widget and app panels
        /// are layered above it later.
        /// </summary>
        private void InitializeComponent() {
            this._backPanel = new Panel();
            this.SuspendLayout();
            _backPanel.BackColor = Color.White;
            _backPanel.Location = new Point(0, 0);
            _backPanel.Name = "_backPanel";
            _backPanel.Size = new Size(640, 390);
            base.AutoScaleMode = AutoScaleMode.Inherit;
            base.BackColor = SystemColors.Window;
            base.Controls.Add(_backPanel);
            base.Size = new Size(640, 390);
            base.Controls.SetChildIndex(_backPanel, 0);
            this.ResumeLayout(false);
        }
        
        #region ITacSetup Members BEGIN
        /// <summary>
        /// Unhooks the watchdog handler, then drops the running signal to 0 so the controller sees
        /// the screen stop, then unhooks every other subscription made in Install with matching
        /// handler targets.
        /// </summary>
        void ITacSetup.Uninstall() {
            if (_watchdog != null) {
                _watchdog.Changed -= new SignalChangedEventHandler(Watchdog_Changed);
            }
            if (_watchdog != null) {
                _watchdog.Value = 0;
            }
            if (_forceMainScreen != null) {
                _forceMainScreen.Changed -= new SignalChangedEventHandler(ForceMainScreen_Changed);
            }
            // The handler and the two categories must match the SubscribeCategory call in Install
            // for the subscription to be removed.
            TafReflector.UnsubscribeCategory(null, new TafReflectorEventHandler(ReflectorMessage), "TASK BAR ITEM", "PRODUCTION SCREEN");
            #region Destruction of App buttons BEGIN
            // The null checks cover an Install that failed before these panels were created.
            if (_appButtonPanel != null) {
                _appButtonPanel.Selected -= new SelectedHandler(Any_Selected);
                _appButtonPanel.ButtonStateChanged -= new ButtonStateChangedHandler(AppButtonPanel_ButtonStateChanged);
                _appButtonPanel.Uninstall();
            }
            #endregion Destruction of App buttons END
            #region Destruction of widgets BEGIN
            if (_widgetPanel != null) {
                _widgetPanel.Selected -= new SelectedHandler(Any_Selected);
                _widgetPanel.Uninstall();
            }
            #endregion Destruction of widgets END
        }

        /// <summary>
        /// Called by the host with its services. Install sets the watchdog, finds the launch
        /// services, loads and merges the setup, then builds widgets, apps and pages in that order.
        /// It hooks the signal handlers last.
        /// </summary>
        bool ITacSetup.Install(object sender, object data) {
            if (sender is ITpsViewLaunchServices) {
                _tpsSite = sender as ITpsViewLaunchServices;
            }
            if (sender is IProdScrAttentionServices) {
                _tpsProdScrAttention = sender as IProdScrAttentionServices;
            }
            // GetSignal may return a signal of another kind, or none. The "as" cast then gives
            // null and all watchdog handling is skipped.
            _watchdog = _controller.IOSystem.GetSignal(WATCHDOG_SIGNAL) as DigitalSignal;
            if (_watchdog != null) {
                _watchdog.Value = 1;
            }
            _forceMainScreen = _controller.IOSystem.GetSignal(FORCEMAIN_SIGNAL) as DigitalSignal;
            // GetLaunchServicesByReflection returns null when the host's launch services cannot be
            // found; the screen then installs without them.
            _tpsProdScrLaunch = GetLaunchServicesByReflection();
            if (_tpsProdScrLaunch != null) {
                _tpsProdScrLaunch.RegisterProdScr(this);
            }
            // A new attention object is created on each Install. Dispose tears it down.
            _attention = new ProductionScreenAttention();
            TafReflector.SubscribeCategory(null, new TafReflectorEventHandler(ReflectorMessage), "TASK BAR ITEM", "PRODUCTION SCREEN");
            // Turns off the host's own close button. This screen shows its own close control
            // instead, attached to the main frame found by walking up the parent chain.
            TafReflector.DecactivateTafCloseButton();
            Control frame = GetMainFrame(this);
            _psClose.ShowMe(frame);
            try {
                _projectSetup = LoadProjectSetup();
                // MergeNewConfigurations runs before the null check because it can create a
                // ProjectInfo when loading failed but a new configuration exists.
                MergeNewConfigurations();
                if (_projectSetup == null) {
                    return false;
                }
                // Widgets must be created before InstallWidgetPages, because GetWidgetsForPage
                // only keeps entries whose Widget was set. Apps must be installed before
                // StartAutoLaunchApps uses _appButtonPanel.
                this.InstallWidgets(_projectSetup.Widgets, data);
                this.InstallApps(_projectSetup.Apps, _projectSetup.NoEmptyAppSlots, data);
                this.InstallWidgetPages(_projectSetup.Widgets, _projectSetup.WidgetPages);
                _appButtonPanel.StartAutoLaunchApps();
            } catch {
                GTPUMessageBox.Show(null, null, ResourceManager.GetString("PRODSCR_INSTALL_FAIL"));
                _psClose.CloseMe();
                TafReflector.ActivateTafCloseButton();
            }
            // The change handlers are attached only after setup, so signal changes cannot reach
            // panels that do not exist yet.
            if (_watchdog != null) {
                _watchdog.Changed += new SignalChangedEventHandler(Watchdog_Changed);
            }
            if (_forceMainScreen != null) {
                _forceMainScreen.Changed += new SignalChangedEventHandler(ForceMainScreen_Changed);
            }
            return true;
        }
        #endregion ITacSetup Members END
        
        #region ITacActivation Members BEGIN
        /// <summary>
        /// Closes any open app menu, deactivates both panels and swaps the custom close control
        /// back for the host's button. _this is checked first because Dispose may already have
        /// cleared it.
        /// </summary>
        void ITacActivation.Deactivate() {
            if (_this == null) {
                return;
            }
            _this.OnCloseAppMenu(EventArgs.Empty);
            if (_widgetPanel != null) {
                _widgetPanel.Deactivate();
            }
            if (_appButtonPanel != null) {
                _appButtonPanel.Deactivate();
            }
            TafReflector.ActivateTafCloseButton();
            if (_psClose != null) {
                _psClose.Hide();
            }
        }

        /// <summary>
        /// Reverses Deactivate. If an app was visible, it is shown again and _reactivated is set,
        /// so the next task-bar activation message keeps it in front.
        /// </summary>
        void ITacActivation.Activate() {
            TafReflector.DecactivateTafCloseButton();
            if (_psClose != null) {
                _psClose.Show();
            }
            if (_widgetPanel != null) {
                _widgetPanel.Activate();
            }
            if (_appButtonPanel != null) {
                _appButtonPanel.Activate();
            }
            if (AppButtonPanel.VisibleApp != null) {
                AppButtonPanel.VisibleApp.ShowApplication();
                _reactivated = true;
            }
            UpdateMemoryStatus();
        }
        #endregion ITacActivation Members END

        #region Setup notifications BEGIN
        /// <summary>
        /// Creates a folder on the controller's file system and tolerates one specific failure, so
        /// repeated startups reuse existing folders.
        /// </summary>
        private void CreateDirectory(string dir) {
            try {
                _controller.FileSystem.CreateDirectory(dir);
            } catch (GeneralException e) {
                // Any other HResult is rethrown and reaches the constructor's catch, which closes
                // the form.
                if (e.HResult != unchecked((int)0xC004A008)) { // Directory already exists.
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the parsed project, or null after showing a load-failure message. Under WinCE it
        /// first copies the controller file over the local working copy.
        /// </summary>
        private ProjectInfo LoadProjectSetup() {
            try {
                if (_runningUnderWinCE && _controller.FileSystem.Exists(_controllerSetupFile)) {
                    _controller.FileSystem.GetFile(_controllerSetupFile, _localSetupFile);
                }
            } catch (GeneralException e) {
                GTPUMessageBox.Show(null, null, ResourceManager.GetString("PRODSCR_LOAD_SETUP_FAIL"));
                ExceptionHandler.GenerateException(CURRENT_MODULE, "LoadProjectSetup", e);
                return null;
            }
            ProjectInfo pi = new ProjectInfo();
            // LoadProjectFromFile reports failure through its return value, not by throwing, so a
            // bad or unreadable XML lands here.
            if (!pi.LoadProjectFromFile(_localSetupFile)) {
                GTPUMessageBox.Show(null, null, ResourceManager.GetString("PRODSCR_LOAD_SETUP_FAIL"));
                return null;
            }
            return pi;
        }

        /// <summary>
        /// Writes the working copy first. Under WinCE it then pushes that copy to the controller,
        /// but only if the controller file already exists. It returns false if either step fails.
        /// </summary>
        private bool SaveProjectSetup() {
            if (!_projectSetup.SaveProjectToFile(_localSetupFile)) {
                return false;
            }
            try {
                if (_runningUnderWinCE && _controller.FileSystem.Exists(_controllerSetupFile)) {
                    _controller.FileSystem.PutFile(_localSetupFile, _controllerSetupFile);
                }
            } catch (GeneralException e) {
                GTPUMessageBox.Show(null, null, ResourceManager.GetString("PRODSCR_SAVE_SETUP_FAIL"));
                ExceptionHandler.GenerateException(CURRENT_MODULE, "SaveProjectSetup", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing unless the merger reports a new configuration. Otherwise it replaces the
        /// project's apps and widgets with the merged lists and saves the result.
        /// </summary>
        private void MergeNewConfigurations() {
            ProjectConfigMerger merger = new ProjectConfigMerger();
            if (!merger.NewConfigExists()) {
                return;
            }
            if (_projectSetup == null) {
                _projectSetup = new ProjectInfo();
            }
            // A failed check still applies the merged lists. It only adds a message listing each
            // problem flag the merger set, one localized line per flag.
            if (!merger.ConfigurationCheck(_projectSetup)) {
                StringBuilder sb = new StringBuilder();
                sb.Append(ResourceManager.GetString("PRODSCR_MERGE_ERRORS")).Append("\n");
                if (merger.DuplicateAppsDetected) {
                    sb.Append(ResourceManager.GetString("PRODSCR_MERGE_DUPLICATE_APPS")).Append("\n");
                }
                if (merger.AppRemoved) {
                    sb.Append(ResourceManager.GetString("PRODSCR_MERGE_APP_REMOVED")).Append("\n");
                }
                if (merger.AppPositionChanged) {
                    sb.Append(ResourceManager.GetString("PRODSCR_MERGE_APP_POSITION_CHANGED")).Append("\n");
                }
                if (merger.DuplicateWidgetDetected) {
                    sb.Append(ResourceManager.GetString("PRODSCR_MERGE_DUPLICATE_WIDGET")).Append("\n");
                }
                if (merger.OverlappingWidgetDetected) {
                    sb.Append(ResourceManager.GetString("PRODSCR_MERGE_OVERLAPPING_WIDGET")).Append("\n");
                }
                if (merger.WidgetLoadError) {
                    sb.Append(ResourceManager.GetString("PRODSCR_MERGE_WIDGET_LOAD")).Append("\n");
                }
                GTPUMessageBox.Show(null, null, sb.ToString());
            }
            _projectSetup.Apps = merger.Apps;
            _projectSetup.Widgets = merger.Widgets;
            SaveProjectSetup();
        }

        /// <summary>
        /// Creates each widget control by reflection from its assembly and type name. Entries that
        /// fail keep a null Widget and are left out of the pages later.
        /// </summary>
        private void InstallWidgets(List<WidgetInfo> widgetInfos, object data) {
            if (!_projectSetup.HasWidgets) {
                return;
            }
            // The excess is cut in list order, before sorting by ZIndex. For example, with 12
            // entries and a limit of 10, RemoveRange(10, 2) drops the last two entries whatever
            // their ZIndex.
            if (widgetInfos.Count > ProductionScreenSettings.MaxNumberOfWidgets) {
                widgetInfos.RemoveRange(ProductionScreenSettings.MaxNumberOfWidgets, widgetInfos.Count - ProductionScreenSettings.MaxNumberOfWidgets);
                GTPUMessageBox.Show(null, null, ResourceManager.GetString("PRODSCR_MAX_WIDGETS_EXCEEDED") + ProductionScreenSettings.MaxNumberOfWidgets + ".");
            }
            // The sort is ascending by ZIndex, so widgets are created, and later paged, from the
            // lowest layer up.
            widgetInfos.Sort(delegate(WidgetInfo a, WidgetInfo b) {
                return a.ZIndex.CompareTo(b.ZIndex);
            });
            foreach (WidgetInfo wi in widgetInfos) {
                object o = null;
                Assembly assem = null;
                Type t = null;
                try {
                    // LoadAssembly returns null on failure, so assem.GetType then throws. The
                    // catch sees assem == null and shows the "assembly not found" detail.
                    assem = LoadAssembly(wi.AssemblyName);
                    t = assem.GetType(wi.TypeName, false);
                    // If the type was not found, t is null and CreateInstance throws, which leads
                    // to the "type not found" detail below.
                    o = Activator.CreateInstance(t);
                    // A type that loads but does not implement IWidgetForm is rejected with a
                    // dedicated exception, so the catch can show the illegal-type text.
                    if (!(o is IWidgetForm)) {
                        o = null;
                        throw new ProductionScreenTypeException();
                    }
                } catch (Exception e) {
                    String msg = ResourceManager.GetString("PRODSCR_CREATE_WIDGET_FAIL") + " '" + wi.WidgetName + "'.";
                    // The checks run in this order, so a type or version exception wins over the
                    // null checks. If no case matches, only the generic create-failure text is
                    // shown.
                    if (e is ProductionScreenVersionException) {
                        string detail = String.Format(ResourceManager.GetString("PRODSCR_ASSEMBLY_ILLEGAL_VERSION"), wi.AssemblyName);
                        msg = String.Format("{0}\n\n{1}", msg, detail);
                    } else if (e is ProductionScreenTypeException) {
                        string detail = String.Format(ResourceManager.GetString("PRODSCR_WIDGET_ILLEGAL_TYPE"));
                        msg = String.Format("{0}\n\n{1}", msg, detail);
                    } else if (assem == null) {
                        string detail = String.Format(ResourceManager.GetString("PRODSCR_ASSEMBLY_NOT_FOUND"), wi.AssemblyName);
                        msg = String.Format("{0}\n\n{1}", msg, detail);
                    } else if (t == null) {
                        string detail = String.Format(ResourceManager.GetString("PRODSCR_TYPE_NOT_FOUND"), wi.TypeName);
                        msg = String.Format("{0}\n\n{1}", msg, detail);
                    }
                    ErrorHandler.AddErrorMessage(CURRENT_MODULE, String.Format("Faulty widget configuration: {0}", wi));
                    GTPUMessageBox.Show(null, null, msg);
                }
                // Only a valid widget is stored, and its size is taken from the widget itself
                // rather than from the setup.
                if (o != null) {
                    wi.Widget = o as TpsControl;
                    wi.Size = (o as IWidgetForm).WidgetSize;
                }
            }
        }

        /// <summary>
        /// Builds the widget panel from the first three page names, so pages must hold at least
        /// three entries. Fewer entries throw here, which is logged and rethrown to Install.
        /// </summary>
        private void InstallWidgetPages(List<WidgetInfo> widgetInfos, List<string> pages) {
            try {
                _widgetPanel = new WidgetPanel(pages[0], pages[1], pages[2]);
                _widgetPanel.Location = new Point(0, 0);
                this.Controls.Add(_widgetPanel);
                _widgetPanel.Selected += new SelectedHandler(Any_Selected);
                _widgetPanel.BringToFront();

                // Pages are numbered 1 to 3 to match WidgetInfo.PageId. A widget with any other
                // PageId is shown on no page.
                _widgetPanel.AddPage(GetWidgetsForPage(1, widgetInfos));
                _widgetPanel.AddPage(GetWidgetsForPage(2, widgetInfos));
                _widgetPanel.AddPage(GetWidgetsForPage(3, widgetInfos));

                _widgetPanel.Install(this, _projectSetup);
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, "Failed to install widgets.", e);
                throw;
            }
        }

        /// <summary>
        /// Caps the app list, creates the button panel at y=285 below the widget area and wires its
        /// events. The panel exists even when the project has no apps; only its Install is skipped.
        /// </summary>
        private void InstallApps(List<AppInfo> screenAppInfos, bool noEmptySlots, object data) {
            try {
                if (screenAppInfos.Count > ProductionScreenSettings.MaxNumberOfApps) {
                    screenAppInfos.RemoveRange(ProductionScreenSettings.MaxNumberOfApps, screenAppInfos.Count - ProductionScreenSettings.MaxNumberOfApps);
                    // The message ends with ")." where the widget message ends with ".", so each
                    // resource string must carry its own matching opening text.
                    GTPUMessageBox.Show(null, null, ResourceManager.GetString("PRODSCR_MAX_APPS_EXCEEDED") + ProductionScreenSettings.MaxNumberOfApps + ").");
                }
                // The panel is always created, even with no apps, because Install calls
                // StartAutoLaunchApps on it right after this method.
                _appButtonPanel = new AppButtonPanel(screenAppInfos, noEmptySlots);
                _appButtonPanel.Location = new Point(0, 285);
                this.Controls.Add(_appButtonPanel);
                _appButtonPanel.Selected += new SelectedHandler(Any_Selected);
                _appButtonPanel.ButtonStateChanged += new ButtonStateChangedHandler(AppButtonPanel_ButtonStateChanged);
                _appButtonPanel.BringToFront();
                if (_projectSetup.HasApps) {
                    _appButtonPanel.Install(this, data);
                }
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, "Failed to install apps.", e);
                throw;
            }
        }

        /// <summary>
        /// Walks private fields by reflection, from MainFrame through _RuntimeEnvironment and
        /// _RuntimeEngine to _siteServices, looking for an object that implements
        /// IProdScrLaunchServices. It returns null when any link is null or missing.
        /// </summary>
        private IProdScrLaunchServices GetLaunchServicesByReflection() {
            try {
                Assembly a = LoadAssembly("TAF.exe");
                Type rtEnvType = null;
                object rtEnvObject = null;
                Type rtType = null;
                object rt = null;
                Type siteType = null;
                object site = null;
                if (a != null) {
                    rtEnvType = a.GetType("DRAVEVIO.Robotics.WinCore.TPAppFwk.RuntimeEnvironment", false);
                    rtType = a.GetType("DRAVEVIO.Robotics.WinCore.TPAppFwk.RuntimeEngine", false);
                    siteType = a.GetType("DRAVEVIO.Robotics.WinCore.TPAppFwk.SiteServices", false);
                    if (rtEnvType != null && rtType != null && siteType != null) {
                        FieldInfo fi;
                        MainFrame mainFrame = GetMainFrame(this) as MainFrame;
                        fi = typeof(MainFrame).GetField("_RuntimeEnvironment", BindingFlags.Instance | BindingFlags.NonPublic);
                        // A missing field is only logged, and the next step runs with the previous
                        // object still null. Any exception along the chain is caught, shown to the
                        // user, and null is returned.
                        if (fi != null) {
                            rtEnvObject = fi.GetValue(mainFrame);
                            if (rtEnvObject == null) {
                                return null;
                            }
                        } else {
                            ErrorHandler.AddErrorMessage(CURRENT_MODULE, "Failed to get '_RuntimeEnvironment'.");
                        }
                        fi = rtEnvType.GetField("_RuntimeEngine", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (fi != null) {
                            rt = fi.GetValue(rtEnvObject);
                            if (rt == null) {
                                return null;
                            }
                        } else {
                            ErrorHandler.AddErrorMessage(CURRENT_MODULE, "Failed to get '_RuntimeEngine'.");
                        }
                        fi = rtType.GetField("_siteServices", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (fi != null) {
                            site = fi.GetValue(rt);
                            // The site object is returned only if it implements the interface.
                            // Otherwise the method falls through to return null.
                            if (site != null && site is IProdScrLaunchServices) {
                                return site as IProdScrLaunchServices;
                            }
                        } else {
                            ErrorHandler.AddErrorMessage(CURRENT_MODULE, "Failed to get '_siteServices'.");
                        }
                    } else {
                        ErrorHandler.AddErrorMessage(CURRENT_MODULE, "Failed to get launch services by reflection.");
                    }
                }
            } catch (Exception e) {
                GTPUMessageBox.Show(null, null, ResourceManager.GetString("PRODSCR_LAUNCH_SERVICES_ERROR"));
                ExceptionHandler.HandleException(this, "ProductionScreen.GetLaunchServicesByReflection", e);
            }
            return null;
        }

        /// <summary>
        /// Recursively climbs Parent links until a control whose runtime type name is exactly
        /// "MainFrame" is found. It returns null when it reaches the top without a match.
        /// </summary>
        private Control GetMainFrame(Control ctrl) {
            if (ctrl == null) {
                return null;
            }
            if (ctrl.GetType().Name == "MainFrame") {
                return ctrl;
            } else {
                return GetMainFrame(ctrl.Parent);
            }
        }


        /// <summary>
        /// Returns a new list holding only the entries on the given page that have a created
        /// widget. The order of the source list is kept, so a ZIndex-sorted input gives a sorted
        /// page.
        /// </summary>
        private List<WidgetInfo> GetWidgetsForPage(int pageId, List<WidgetInfo> widgets) {
            List<WidgetInfo> widgetsForPage = new List<WidgetInfo>();
            foreach (WidgetInfo w in widgets) {
                if (w.PageId == pageId && w.Widget != null) {
                    widgetsForPage.Add(w);
                }
            }
            return widgetsForPage;
        }
        #endregion Setup notifications END

        #region Public methods BEGIN
        /// <summary>
        /// Forwards to the widget panel if it exists. Activate calls it on every activation.
        /// </summary>
        internal void UpdateMemoryStatus() {
            if (_widgetPanel != null) {
                _widgetPanel.UpdateMemoryStatus();
            }
        }
        #endregion Public methods END
        
        #region Internal methods BEGIN
        /// <summary>
        /// Under WinCE the name is loaded as a file path with LoadFrom; elsewhere it is treated as
        /// an assembly name with Load. Failures are logged and return null, and callers must check
        /// for it.
        /// </summary>
        internal static Assembly LoadAssembly(string assemblyName) {
            Assembly assembly = null;
            try {
                // Reads Instance, so this static helper needs a constructed ProductionScreen.
                if (Instance._runningUnderWinCE) {
                    assembly = Assembly.LoadFrom(assemblyName);
                } else {
                    assembly = Assembly.Load(assemblyName);
                }
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, String.Format("Failed to load assembly: '{0}'", assemblyName), e);
                return null;
            }
            return assembly;
        }

        /// <summary>
        /// Renumbers the page's widgets to 0..n-1 in their current ZIndex order and saves. For
        /// example, ZIndex values 3, 7, 5 become 0, 2, 1.
        /// </summary>
        internal void ReorderZForPage(int pageId) {
            List<WidgetInfo> widgetsForPage = this.GetWidgetsForPage(pageId, _projectSetup.Widgets);
            widgetsForPage.Sort(delegate(WidgetInfo a, WidgetInfo b) {
                return a.ZIndex.CompareTo(b.ZIndex);
            });
            int i = 0;
            foreach (WidgetInfo w in widgetsForPage) {
                w.ZIndex = i++;
            }
            SaveProjectSetup();
        }

        internal bool SaveProject() {
            return SaveProjectSetup();
        }

        /// <summary>
        /// Records the widget page, app page, visible app and whether the production screen is the
        /// active application. A second call before RestoreStoredView keeps the first snapshot.
        /// </summary>
        internal void StoreCurrentView() {
            if (_storedView != null) {
                return;
            }
            _storedView = new StoredView();
            _storedView.WidgetPage = _widgetPanel.SelectedPage;
            _storedView.AppPage = _appButtonPanel.SelectedPage;
            _storedView.VisibleApp = AppButtonPanel.VisibleApp;
            _storedView.ProdScrActive = _tpsProdScrAttention.IsActiveApplication(this);
        }

        /// <summary>
        /// Applies the snapshot on the UI thread through Invoke. The null check is repeated inside
        /// because another restore may have run in the meantime. The finally block clears the
        /// snapshot, so each store is restored at most once.
        /// </summary>
        internal void RestoreStoredView() {
            if (_storedView == null) {
                return;
            }
            this.Invoke(new EventHandler(
            delegate(object a, EventArgs b) {
                try {
                    if (_storedView == null) {
                        return;
                    }
                    if (_widgetPanel != null) {
                        _widgetPanel.SelectedPage = _storedView.WidgetPage;
                    }
                    if (_appButtonPanel != null) {
                        _appButtonPanel.SelectedPage = _storedView.AppPage;
                    }
                    AppButtonPanel.VisibleApp = _storedView.VisibleApp;
                    if (AppButtonPanel.VisibleApp != null) {
                        AppButtonPanel.VisibleApp.ShowApplication();
                    }
                    // The active state is only changed when it differs from the stored one, which
                    // avoids a needless activate or deactivate call.
                    if (_storedView.ProdScrActive && !_tpsProdScrAttention.IsActiveApplication(this)) {
                        _tpsProdScrAttention.ActivateProdScr();
                    } else if (!_storedView.ProdScrActive && _tpsProdScrAttention.IsActiveApplication(this)) {
                        _tpsProdScrAttention.DeactivateProdScr();
                    }
                } catch (Exception e) {
                    ErrorHandler.AddErrorMessage(CURRENT_MODULE, e);
                } finally {
                    _storedView = null;
                }
            }));
        }

        /// <summary>
        /// Brings the production screen forward and shows the widget's page. FindWidgetPage returns
        /// -1 for a widget not in the setup, and nothing happens then.
        /// </summary>
        internal void FocusOnWidget(WidgetForm widget) {
            try {
                int page = FindWidgetPage(widget);
                if (page < 0) {
                    return;
                }
                this.Invoke(new EventHandler(
                delegate(object a, EventArgs b) {
                    if (!_tpsProdScrAttention.IsActiveApplication(this)) {
                        _tpsProdScrAttention.ActivateProdScr();
                    }
                    _widgetPanel.SelectedPage = page;
                    // The order of these calls leaves the app panel on top, then the widget panel,
                    // then the back panel. Clearing VisibleApp means no app covers them.
                    _backPanel.BringToFront();
                    _widgetPanel.BringToFront();
                    _appButtonPanel.BringToFront();
                    AppButtonPanel.VisibleApp = null;
                }));
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, e);
                return;
            }
        }

        /// <summary>
        /// Switches to the app's button page. Only if the app is running is its button focused, and
        /// the app is shown only when viewApp is true.
        /// </summary>
        internal void FocusOnApp(TpsControl app, bool viewApp) {
            try {
                int page = FindAppPage(app);
                if (page < 0) {
                    return;
                }
                AppButton btn = AppButtonPanel.FindAppButton(app);
                if (btn == null) {
                    return;
                }
                this.Invoke(new EventHandler(
                delegate(object a, EventArgs b) {
                    if (!_tpsProdScrAttention.IsActiveApplication(this)) {
                        _tpsProdScrAttention.ActivateProdScr();
                    }
                    _appButtonPanel.SelectedPage = page;
                    _backPanel.BringToFront();
                    _widgetPanel.BringToFront();
                    _appButtonPanel.BringToFront();
                    if (btn.RunningState) {
                        btn.IsFocused = true;
                        if (viewApp) {
                            AppButtonPanel.VisibleApp = btn;
                            AppButtonPanel.VisibleApp.ShowApplication();
                        }
                    }
                }));
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, e);
                return;
            }
        }

        /// <summary>
        /// Starts the app on the UI thread. Invoke blocks the caller until the start call returns.
        /// </summary>
        internal void StartApp(AppButton btn) {
            try {
                this.Invoke(new EventHandler(
                delegate(object a, EventArgs b) {
                    btn.StartApplication(false);
                }));
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, e);
                return;
            }
        }

        /// <summary>
        /// Clears the focus highlight and repaints the button on the UI thread. Apps without a
        /// button are ignored.
        /// </summary>
        internal void ReleaseFocusOnApp(TpsControl app) {
            try {
                AppButton btn = AppButtonPanel.FindAppButton(app);
                if (btn == null) {
                    return;
                }
                this.Invoke(new EventHandler(
                delegate(object a, EventArgs b) {
                    btn.IsFocused = false;
                    btn.Invalidate();
                }));
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, e);
                return;
            }
        }

        /// <summary>
        /// These four methods pass straight to the attention services given by the host in Install.
        /// Before Install they throw on the null reference.
        /// </summary>
        internal bool EnableBlink() {
            return _tpsProdScrAttention.ActivateBlink();
        }

        internal bool DisableBlink() {
            return _tpsProdScrAttention.DeactivateBlink();
        }

        internal bool BringMainToFront() {
            return _tpsProdScrAttention.ActivateProdScr();
        }

        internal bool SendMainToBack() {
            return _tpsProdScrAttention.DeactivateProdScr();
        }

        /// <summary>
        /// Accepts pages 1 to NumberOfWidgetPages. BeginInvoke queues the change, so true means the
        /// request was accepted, not that the page is already shown.
        /// </summary>
        internal bool ActivateWidgetPage(int page) {
            if (page < 1 || page > ProductionScreenSettings.NumberOfWidgetPages) {
                return false;
            }
            this.BeginInvoke(new EventHandler(
            delegate(object a, EventArgs b) {
                _widgetPanel.SelectedPage = page;
            }));
            return true;
        }

        /// <summary>
        /// Valid pages depend on the app panel's own page count, so this requires InstallApps to
        /// have run.
        /// </summary>
        internal bool ActivateAppPage(int page) {
            if (page < 1 || page > _appButtonPanel.NumberOfPages) {
                return false;
            }
            try {
                this.BeginInvoke(new EventHandler(
                delegate(object a, EventArgs b) {
                    _appButtonPanel.SelectedPage = page;
                }));
                return true;
            } catch (Exception e) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, e);
                return false;
            }
        }

        /// <summary>
        /// Compares by reference against each created widget and returns its PageId, or -1 if none
        /// match.
        /// </summary>
        internal int FindWidgetPage(TpsControl widget) {
            foreach (WidgetInfo wi in _projectSetup.Widgets) {
                if (wi.Widget == widget) {
                    return wi.PageId;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the app's button by reference and asks the panel which page holds it. It returns
        /// -1 when no button hosts the app.
        /// </summary>
        internal int FindAppPage(TpsControl app) {
            foreach (AppButton btn in Apps) {
                if (btn.Application == app) {
                    return AppButtonPanel.GetPageNumber(btn);
                }
            }
            return -1;
        }
        #endregion Internal methods END
        

        #region Event handling BEGIN
        /// <summary>
        /// Queues a UI-thread update. Any button state that is not all OK starts the attention
        /// blink, and an all-OK state stops it.
        /// </summary>
        private void AppButtonPanel_ButtonStateChanged(object sender, ButtonStateEventArgs e) {
            try {
                this.BeginInvoke(new EventHandler(
                delegate(object a, EventArgs b) {
                    if (!e.AllOK) {
                        if (_attention != null) {
                            _attention.EnableButtonBlink(this);
                        }
                    } else {
                        if (_attention != null) {
                            _attention.DisableButtonBlink(this);
                        }
                    }
                }));
            } catch (Exception ex) {
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, ex);
                return;
            }
        }

        /// <summary>
        /// Reacts only to values above 0. It brings the main layers forward, hides any visible app
        /// and writes the signal back to 0, so the next rise triggers again.
        /// </summary>
        private void ForceMainScreen_Changed(object sender, SignalChangedEventArgs e) {
            if (e.NewSignalState.Value > 0) {
                this.Invoke(new EventHandler(
                delegate(object a, EventArgs b) {
                    _this._backPanel.BringToFront();
                    _this._widgetPanel.BringToFront();
                    _this._appButtonPanel.BringToFront();
                    AppButtonPanel.VisibleApp = null;
                    _forceMainScreen.Value = 0;
                }));
            }
        }

        /// <summary>
        /// Whenever the watchdog signal changes, it is driven back to 1, or to 0 if the controller
        /// is in system failure. This keeps the signal showing whether the screen is alive.
        /// </summary>
        private void Watchdog_Changed(object sender, SignalChangedEventArgs e) {
            if (_controller.State == ControllerState.SystemFailure) {
                _watchdog.Value = 0;
            } else {
                _watchdog.Value = 1;
            }
        }

        /// <summary>
        /// Copies nothing and raises CloseAppMenu only when it has subscribers.
        /// </summary>
        private void OnCloseAppMenu(EventArgs e) {
            if (this.CloseAppMenu != null) {
                this.CloseAppMenu(this, e);
            }
        }
        #endregion Event handling END
        
        #region AboutToClose handling
        private void Any_Selected(object sender, EventArgs e) {
            OnCloseAppMenu(EventArgs.Empty);
        }

        private void Any_MouseDown(object sender, MouseEventArgs e) {
            OnCloseAppMenu(EventArgs.Empty);
        }

        /// <summary>
        /// Marks the close as pending before the question box opens, so reflector messages do not
        /// change the layers while the user decides.
        /// </summary>
        private void Close_MouseUp(object sender, MouseEventArgs e) {
            _isClosingApplication = true;
            GTPUMessageBox.Show(this, new MessageBoxEventHandler(MessageBox_Closed), ResourceManager.GetString("PRODSCR_APPLICATION_CLOSE_CONFIRMATION"), ResourceManager.GetString("PRODSCR_APPLICATION_CLOSE_CAPTION"), MessageBoxIcon.Question, MessageBoxButtons.YesNo);
        }

        /// <summary>
        /// Yes closes the custom close control and the form, then disposes it. No clears the
        /// pending flag so reflector messages are handled again.
        /// </summary>
        private void MessageBox_Closed(object sender, MessageBoxEventArgs e) {
            try {
                if (e.DialogResult == DialogResult.Yes) {
                    _psClose.CloseMe();
                    base.CloseMe();
                    this.Dispose();
                } else {
                    _isClosingApplication = false;
                }
            } catch (Exception ex) {
                ExceptionHandler.HandleException(this, "MessageBox_Closed", ex);
            }
        }
        #endregion

        /// <summary>
        /// Plain holder for the four values StoreCurrentView captures and RestoreStoredView
        /// applies.
        /// </summary>
        private class StoredView {
            private int _widgetPage;
            private int _appPage;
            private AppButton _visibleApp;
            private bool _prodScrActive;

            internal int WidgetPage {
                get { return _widgetPage; }
                set { _widgetPage = value; }
            }

            internal int AppPage {
                get { return _appPage; }
                set { _appPage = value; }
            }

            internal AppButton VisibleApp {
                get { return _visibleApp; }
                set { _visibleApp = value; }
            }

            internal bool ProdScrActive {
                get { return _prodScrActive; }
                set { _prodScrActive = value; }
            }
        }

        #region Reflector message handling BEGIN
        /// <summary>
        /// Static handler for the host's reflector messages. It reads and changes panels through
        /// _this, so it depends on the live singleton and is ignored while a close confirmation is
        /// pending.
        /// </summary>
        private static void ReflectorMessage(object sender, TafReflectionMessage message) {
            try {
                if (_this != null && _this._isClosingApplication) {
                    return;
                }
                if (message.Category == "TASK BAR ITEM") {
                    // Applies only to the task-bar item whose control name equals this screen's
                    // menu title key. Activations of other items are ignored.
                    if (message.Message == "ACTIVATED" && message.Data != null && message.Data is Control && (message.Data as Control).Name == "PRODSCR_DRAVEVIO_MENU_TITLE") {
                        // The main layers are reset unless Activate has just shown an app again,
                        // or there is no visible app at all. Either way _reactivated is cleared,
                        // so the exception applies to one message only.
                        if (!_this._reactivated || AppButtonPanel.VisibleApp == null) {
                            _this._backPanel.BringToFront();
                            _this._widgetPanel.BringToFront();
                            _this._appButtonPanel.BringToFront();
                            AppButtonPanel.VisibleApp = null;
                        }
                        _this._reactivated = false;
                    } else if (message.Message == "ACTIVATEDBYTAF") {
                        if (!_this._reactivated || AppButtonPanel.VisibleApp == null) {
                            _this._backPanel.BringToFront();
                            _this._widgetPanel.BringToFront();
                            _this._appButtonPanel.BringToFront();
                            AppButtonPanel.VisibleApp = null;
                        }
                        _this._reactivated = false;
                    }
                } else if (message.Category == "PRODUCTION SCREEN") {
                    // When the host creates an app for this screen, the main layers are raised and
                    // that app's button, if any, becomes the visible app and is shown.
                    if (message.Message == "CREATEDBYTAF" && message.Data != null && message.Data is TpsControl) {
                        _this._backPanel.BringToFront();
                        _this._widgetPanel.BringToFront();
                        _this._appButtonPanel.BringToFront();
                        AppButtonPanel.VisibleApp = AppButtonPanel.FindAppButton(message.Data as TpsControl);
                        if (AppButtonPanel.VisibleApp != null) {
                            AppButtonPanel.VisibleApp.ShowApplication();
                        }
                        _this._reactivated = false;
                    }
                }
            } catch (Exception e) {
                // Errors are both logged and passed to the exception handler, so a failing message
                // cannot escape into the host's dispatch.
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, "Reflector message handling failed.", e);
                ExceptionHandler.HandleException(CURRENT_MODULE, "ReflectorMessage", e);
            }
        }
        #endregion Reflector message handling END
    }
}
