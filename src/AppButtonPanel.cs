#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using TpsFont = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont;
using DRAVEVIO.Robotics.ProductionScreen.Base;

#endregion

namespace DRAVEVIO.Robotics.ProductionScreen {
    internal class AppButtonPanel : ControlBase {
        #region Constants
        internal const string CURRENT_MODULE = "AppButtonPanel";

        //this is the name of the io signal that is used to control which page of apps that is showed when a app widget button is pressed
        private const string IO_APP_PAGE_SIGNAL = "ProdScrAppPage";

        //How much pixels that the apps are moved from the left side initially
        private const int LEFT_OFFSET = 38;
        #endregion

        #region Events

        ///<summary>
        /// event when a app button state is changed
        /// </summary>
        internal event ButtonStateChangedHandler ButtonStateChanged;

        #endregion

        #region Fields
        private static readonly int SWIPE_TOLERANCE = 50;

        //the controller object
        private Controller _controller;

        //the active page i the setup
        private int _activePage;

        //dictionary containing all the buttons
        private Dictionary<int, AppButton[]> _buttons;

        //button to scroll left
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button btnScrollLeft;
        //button to scroll right
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button btnScrollRight;

        ///<summary>
        /// uTAC that shows nuber of pages(dots)
        /// </summary>
        private AppPageIndicatorControl _pageIndicator;

        //mouse actions helper
        private MouseActions _mouseActions;

        //the last button that had mouse down
        private AppButton _lastButtonDown;

        //this is a static reference to the panel itself
        internal static AppButtonPanel _this = null;

        //reference to the active/visible app
        private AppButton _visibleApp;

        //the io signal that trigers the pages
        private GroupSignal _appPageNumber;

        //images for the scroll buttons
        Image scrollLeftImage;
        Image scrollRightImage;
        Image scrollLeftRedImage;
        Image scrollRightRedImage;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the panel and places the buttons of the given apps on their pages
        /// </summary>
        /// <param name="apps">The apps of the setup</param>
        /// <param name="noEmptySlots">True to place the apps in index order without gaps</param>
        internal AppButtonPanel(List<AppInfo> apps, bool noEmptySlots) {
            // The panel owns this Controller and disposes it in Dispose.
            _controller = new Controller();
            // These are the gesture settings shared by panel and button input.
            _mouseActions = new MouseActions(1000, -1, -1);
            InitializeComponent();
            scrollLeftImage = ProductionScreen.ResourceManager.GetImage("GapScrollLeft.png");
            // A blank bitmap is used when a resource is missing, so the scroll buttons always get
            // an image.
            scrollLeftImage = scrollLeftImage == null ? new Bitmap(28, 71) : scrollLeftImage;
            scrollRightImage = ProductionScreen.ResourceManager.GetImage("GapScrollRight.png");
            scrollRightImage = scrollRightImage == null ? new Bitmap(28, 71) : scrollRightImage;
            scrollLeftRedImage = ProductionScreen.ResourceManager.GetImage("GapScrollLeftRed.png");
            scrollLeftRedImage = scrollLeftRedImage == null ? new Bitmap(28, 71) : scrollLeftRedImage;
            scrollRightRedImage = ProductionScreen.ResourceManager.GetImage("GapScrollRightRed.png");
            scrollRightRedImage = scrollRightRedImage == null ? new Bitmap(28, 71) : scrollRightRedImage;
            MouseDown += AppButtonPanel_Down;
            MouseUp += AppButtonPanel_Up;
            _buttons = new Dictionary<int, AppButton[]>();

            List<string> failedApps = new List<string>();
            int maxPage = 0;

            if (noEmptySlots) {
                apps.Sort((x, y) => x.Index.CompareTo(y.Index));
                int slot = 0;
                for (int i = 0; i < apps.Count; i++) {
                    if (apps[i].IsValid) {
                        // Here the count of valid apps before this one decides the slot, not
                        // Index. With 4 apps per page, the sixth valid app (slot 5) goes to page
                        // 2, slot 1. An invalid entry takes no slot, so it leaves no gap.
                        int page = (slot / ProductionScreenSettings.NumberOfAppsPerPage) + 1;
                        int buttonIndex = slot++ % ProductionScreenSettings.NumberOfAppsPerPage;
                        if (!_buttons.ContainsKey(page)) {
                            _buttons.Add(page, new AppButton[ProductionScreenSettings.NumberOfAppsPerPage]);
                        }
                        _buttons[page][buttonIndex] = new AppButton(apps[i]);
                        maxPage = page > maxPage ? page : maxPage;
                    } else {
                        //Need to handle broken applications
                        ErrorHandler.AddErrorMessage(CURRENT_MODULE, string.Format("Faulty app configuration: {0}", apps[i]));
                        failedApps.Add(apps[i].ApplicationName);
                    }
                }
            } else {
                apps.ForEach((app) => {
                    if (app.IsValid) {
                        //the "Index" divides the apps into "slots", starting at 1.
                        // The page is (Index - 1) / NumberOfAppsPerPage + 1,
                        // the position on the page is (Index - 1) % NumberOfAppsPerPage.
                        int page = (app.Index - 1) / ProductionScreenSettings.NumberOfAppsPerPage + 1;
                        int buttonIndex = (app.Index - 1) % ProductionScreenSettings.NumberOfAppsPerPage;
                        if (!_buttons.ContainsKey(page)) {
                            _buttons.Add(page, new AppButton[ProductionScreenSettings.NumberOfAppsPerPage]);
                        }
                        // When two apps have the same Index, the first one keeps the slot and the
                        // later one is reported as failed.
                        if (_buttons[page][buttonIndex] == null) {
                            _buttons[page][buttonIndex] = new AppButton(app);
                            maxPage = page > maxPage ? page : maxPage;
                        } else {
                            failedApps.Add(app.ApplicationName);
                        }
                    } else {
                        ErrorHandler.AddErrorMessage(CURRENT_MODULE, string.Format("Faulty app configuration: {0}", app));
                        failedApps.Add(app.ApplicationName);
                    }
                });
            }
            if (failedApps.Count > 0) {
                StringBuilder sb = new StringBuilder();
                sb.Append(ProductionScreen.ResourceManager.GetString("PRODSCR_INSTALL_APP_FAIL")).Append("\n\n");
                failedApps.ForEach((x) => { sb.Append("'").Append(x).Append("'").Append("\n"); });
                GTPUMessageBox.Show(null, null, sb.ToString().Trim());
            }
            // This has to be set before RemoveEmptyPages, because that method only scans pages up
            // to NumberOfPages.
            NumberOfPages = maxPage;
            RemoveEmptyPages();
            ShowAppButtons();
            ShowScrollButtons();
            // The static properties return null, 0 or -1 until construction has finished. Only the
            // most recently built panel is reachable through them.
            _this = this;
        }
        #endregion

        #region Properties

        ///<summary>
        ///Gets or sets the visible app. Every time a app is activated it eventually sets this value to itself, so a referende to the active app can
        ///always be found here.
        ///</summary>
        internal static AppButton VisibleApp {
            get {
                return _this == null ? null : _this._visibleApp;
            }
            // The order matters: the previous app is deactivated and marked inactive before the
            // new one is stored and activated. Setting null only deactivates the current app.
            set {
                if (_this == null) return;
                if (_this._visibleApp != null) {
                    //Deactivate the previous app
                    if (_this._visibleApp is ITpsViewActivation) {
                        (_this._visibleApp as ITpsViewActivation).Deactivate();
                    }
                    ITacActivation previous = _this._visibleApp as ITacActivation;
                    if (previous != null) {
                        previous.Deactivate();
                    }
                    _this._visibleApp.AppActive = false;
                }
                _this._visibleApp = value;
                if (_this._visibleApp != null) {
                    //Activate the current/new app
                    _this._visibleApp.AppActive = true;
                    if (_this._visibleApp is ITpsViewActivation) {
                        (_this._visibleApp as ITpsViewActivation).Activate();
                    }
                    ITacActivation current = _this._visibleApp as ITacActivation;
                    if (current != null) {
                        current.Activate();
                    }
                }
            }
        }

        ///<summary>
        ///Gets the number of running apps
        /// </summary>
        internal static int NumberOfRunningApps {
            get {
                if (_this == null) return 0;
                int numberOfRunningApps = 0;
                foreach (var page in _this._buttons.Values) {
                    foreach (AppButton btn in page) {
                        if (btn != null && btn.RunningState) {
                            ++numberOfRunningApps;
                        }
                    }
                }
                return numberOfRunningApps;
            }
        }

        ///<summary>
        /// Gets or sets the selected page
        /// </summary>
        internal int SelectedPage {
            get {
                return _activePage;
            }
            set {
                // Setting the current page again returns early, so the IO signal is not written
                // back and the buttons are not laid out again.
                if (value == SelectedPage)
                    return;
                int page = value;
                page = page < 1 ? NumberOfPages : page;
                // Out-of-range values wrap around: below 1 goes to the last page and above
                // NumberOfPages goes to page 1. With 3 pages, 0 becomes 3 and 4 becomes 1, so
                // scrolling left from page 1 lands on the last page.
                page = page <= NumberOfPages ? page : 1;
                _activePage = page;
                ShowAppButtons();
                ShowScrollButtons();
                _pageIndicator.UpdateCurrent(_activePage);
                // The chosen page is written to the group signal, so the controller I/O always
                // follows the screen. Because of the early return above, a value that came from
                // that signal is not written back to it.
                if (_appPageNumber != null) {
                    _appPageNumber.GroupValue = (uint)_activePage;
                }
            }
        }

        ///<summary>
        /// Gets or sets the number of pages that is displayed on the panel
        /// </summary>
        internal int NumberOfPages {
            get {
                return _numOfPages;
            }
            private set {
                _numOfPages = value;
                if (_numOfPages <= 1) {
                    _pageIndicator.Visible = false;
                    return;
                } else {
                    _pageIndicator.Visible = true;
                }
                _pageIndicator.UpdateMax(_numOfPages);
            }
        }
        private int _numOfPages = 1;
        #endregion

        ///<summary>
        /// Gets a list of all the apps in a setup that is valid.
        /// </summary>
        internal List<AppButton> AppButtons {
            get {
                List<AppButton> res = new List<AppButton>();
                foreach (AppButton[] pageArr in _buttons.Values) {
                    foreach (AppButton pageItem in pageArr) {
                        // Placeholder buttons take up slots but are not counted as apps here.
                        if (pageItem != null && !pageItem.IsPlaceHolder) {
                            res.Add(pageItem);
                        }
                    }
                }
                return res;
            }
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AppButtonPanel));
            this.btnScrollLeft = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this.btnScrollRight = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();

            this.SuspendLayout();
            //
            // btnScrollLeft
            //
            this.btnScrollLeft.BackColor = SystemColors.Window;
            this.btnScrollLeft.BackgroundImage = null;
            this.btnScrollLeft.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.btnScrollLeft.Font = TpsFont.Font12b;
            this.btnScrollLeft.Location = new System.Drawing.Point(0, 0);
            this.btnScrollLeft.Size = new System.Drawing.Size(30, 80);
            this.btnScrollLeft.TabIndex = 0;
            this.btnScrollLeft.Text = "";
            this.btnScrollLeft.TextAlign = DRAVEVIO.Robotics.Tps.Windows.Forms.ContentAlignmentDRAVEVIO.TopLeft;
            this.btnScrollLeft.Click += new System.EventHandler(this.ScrollLeft_Click);
            //
            // btnScrollRight
            //
            this.btnScrollRight.BackColor = SystemColors.Window;
            this.btnScrollRight.BackgroundImage = null;
            this.btnScrollRight.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.btnScrollRight.Font = TpsFont.Font12b;
            this.btnScrollRight.Location = new System.Drawing.Point(610, 0);
            this.btnScrollRight.Size = new System.Drawing.Size(30, 80);
            this.btnScrollRight.TabIndex = 1;
            this.btnScrollRight.Text = "";
            this.btnScrollRight.TextAlign = DRAVEVIO.Robotics.Tps.Windows.Forms.ContentAlignmentDRAVEVIO.TopLeft;
            this.btnScrollRight.Click += new System.EventHandler(this.ScrollRight_Click);
            //
            _pageIndicator = new AppPageIndicatorControl(1);
            _pageIndicator.Location = new Point(598, 83);

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnScrollRight);
            this.Controls.Add(this.btnScrollLeft);
            this.Controls.Add(_pageIndicator);
            this.Size = new Size(640, 104);
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing) {
            // Repeated Dispose calls do nothing. base.Dispose still runs even if releasing an
            // owned object throws.
            if (!IsDisposed) {
                try {
                    if (disposing) {
                        MouseDown -= AppButtonPanel_Down;
                        MouseUp -= AppButtonPanel_Up;
                        if (_controller != null) {
                            _controller.Dispose();
                            _controller = null;
                        }
                        if (_buttons != null) {
                            foreach (var page in _buttons.Values) {
                                foreach (AppButton btn in page) {
                                    if (btn != null)
                                        btn.Dispose();
                                }
                            }
                            _buttons = null;
                        }
                        if (btnScrollLeft != null) {
                            btnScrollLeft.Click -= new System.EventHandler(this.ScrollLeft_Click);
                            btnScrollLeft.Dispose();
                            btnScrollLeft = null;
                        }
                        if (btnScrollRight != null) {
                            btnScrollRight.Click -= new System.EventHandler(this.ScrollRight_Click);
                            btnScrollRight.Dispose();
                            btnScrollRight = null;
                        }
                        if (_mouseActions != null) {
                            _mouseActions.Dispose();
                            _mouseActions = null;
                        }
                        if (_appPageNumber != null) {
                            _appPageNumber.Dispose();
                            _appPageNumber = null;
                        }
                        if (_pageIndicator != null) {
                            _pageIndicator.Dispose();
                            _pageIndicator = null;
                        }
                    }
                } finally {
                    base.Dispose(disposing);
                }
            }
        }

        public override void Uninstall() {
            foreach (KeyValuePair<int, AppButton[]> page in _buttons) {
                foreach (AppButton btn in page.Value) {
                    if (btn != null) {
                        btn.Selected -= AppButton_Selected;
                        btn.MouseDown -= AppButton_Down;
                        btn.MouseUp -= AppButton_Up;
                        btn.Uninstall();
                    }
                }
            }
            if (_mouseActions != null) {
                _mouseActions.MouseActionSwipe -= AppButton_MouseSwipe;
                _mouseActions.MouseActionTapAndHold -= AppButton_TapAndHold;
            }
        }

        public override bool Install(object sender, object data) {
            foreach (KeyValuePair<int, AppButton[]> page in _buttons) {
                foreach (AppButton btn in page.Value) {
                    if (btn != null) {
                        btn.Selected += AppButton_Selected;
                        btn.MouseDown += AppButton_Down;
                        btn.MouseUp += AppButton_Up;
                        btn.Install(sender, data);
                    }
                }
            }
            if (_mouseActions != null) {
                _mouseActions.MouseActionSwipe += AppButton_MouseSwipe;
                _mouseActions.MouseActionTapAndHold += AppButton_TapAndHold;
            }

            // The signal may be missing or may not be a group signal. In that case paging works
            // only from the screen and the IO write is skipped.
            _appPageNumber = _controller.IOSystem.GetSignal(IO_APP_PAGE_SIGNAL) as GroupSignal;
            // This runs after the signal is looked up, so page 1 is written to the IO. The early
            // return means nothing is written if page 1 was already selected.
            SelectedPage = 1;
            return true;
        }

        public override void Deactivate() {
            if (_appPageNumber != null) {
                _appPageNumber.Changed -= AppPage_ValueChanged;
            }
            foreach (KeyValuePair<int, AppButton[]> page in _buttons) {
                foreach (AppButton btn in page.Value) {
                    if (btn != null) {
                        btn.Deactivate();
                    }
                }
            }
        }

        public override void Activate() {
            // The handler is attached only while the panel is active and removed in Deactivate, so
            // signal changes while inactive do not move the page.
            if (_appPageNumber != null) {
                _appPageNumber.Changed += AppPage_ValueChanged;
            }

            foreach (KeyValuePair<int, AppButton[]> page in _buttons) {
                foreach (AppButton btn in page.Value) {
                    if (btn != null) {
                        btn.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the shutdown command to all the apps that are running
        /// </summary>
        internal void ShutdownAllApps() {
            foreach (AppButton[] pageArr in _buttons.Values) {
                foreach (AppButton item in pageArr) {
                    if (item != null && item.RunningState) {//Only shut down the running apps
                        item.ShutdownApp();
                    }
                }
            }
        }

        ///<summary>
        ///Finds the button that matches the argument.
        ///</summary>
        ///<param name="control">The apps that the button contains. This must be an class that derives from TpsControl, else the button will never be found and null will be returned.</param>
        ///<returns> The button on success, null on failure</returns>
        internal static AppButton FindAppButton(DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl control) {
            if (_this == null) return null;
            foreach (KeyValuePair<int, AppButton[]> pair in _this._buttons) {
                foreach (AppButton item in pair.Value) {
                    if (item != null && item.Application == control) {
                        return item;
                    }
                }
            }
            return null;
        }

        ///<summary>
        ///Starts all the apps with the Launch Type "AutoLaunch" specified. This is normally performed when the panel hander initializes
        ///</summary>
        internal void StartAutoLaunchApps() {
            // This reads the static instance, not this object, so it acts on the most recently
            // built panel.
            foreach (var page in _this._buttons.Values) {
                foreach (AppButton btn in page) {
                    if (btn != null && btn.AppInfo.AutoLaunch) {
                        btn.StartApplication(true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the page number of a certain button
        /// </summary>
        /// <param name="button">The button to look for</param>
        /// <returns>The page number, or -1 if the button is not found</returns>
        internal static int GetPageNumber(AppButton button) {
            if (_this == null) return -1;
            // The lookup depends on page keys running from 1 to NumberOfPages with no gaps, which
            // RemoveEmptyPages ensures.
            for (int i = 1; i <= _this.NumberOfPages; ++i) {
                foreach (AppButton btn in _this._buttons[i]) {
                    if (btn == button) {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Loops through all buttons and dispatch the state of the "worst button" to whom ever is listening.
        /// </summary>
        internal void DispatchStateChange() {
            // The scan is skipped when there are no listeners. Otherwise each flag is true if any
            // valid app has that state.
            if (ButtonStateChanged != null) {
                bool containsFocusedApp = false;
                bool containsAppInError = false;
                bool containsAppInAlert = false;

                foreach (AppButton btn in AppButtons) {
                    if (btn.IsFocused) {
                        containsFocusedApp = true;
                    }
                    if (btn.IsInErrorState) {
                        containsAppInError = true;
                    }
                    if (btn.IsInAlertState) {
                        containsAppInAlert = true;
                    }
                }

                ButtonStateEventArgs arg = new ButtonStateEventArgs(containsAppInError, containsAppInAlert, containsFocusedApp);
                ButtonStateChanged(this, arg);
            }
        }

        /// <summary>
        /// Removes pages that doesnt contain as much as an single "none empty button". This can happen if a user has created gaps in a setup.
        /// </summary>
        private void RemoveEmptyPages() {
            try {
                int pages = NumberOfPages;
                // Key 0 is checked as well as the pages 1..NumberOfPages. Every key is at most
                // maxPage because NumberOfPages was set to maxPage before this call.
                for (int i = 0; i <= pages; i++) {
                    if (_buttons.ContainsKey(i)) {
                        bool pageHasButtons = false;
                        foreach (AppButton btn in _buttons[i]) {
                            if (btn != null && !btn.IsPlaceHolder) {
                                pageHasButtons = true;
                                break;
                            }
                        }
                        if (!pageHasButtons) {
                            _buttons.Remove(i);
                        }
                    }
                }
                var sortedPages = new List<KeyValuePair<int, AppButton[]>>();
                foreach (KeyValuePair<int, AppButton[]> pair in _buttons) {
                    sortedPages.Add(pair);
                }
                sortedPages.Sort((x, y) => x.Key.CompareTo(y.Key));
                int page = 1;
                _buttons.Clear();
                // Pages are renumbered 1..n in their old order. Slot positions inside each page
                // are kept. For example, pages {1, 3, 4} become {1, 2, 3}. GetPageNumber and
                // SelectedPage rely on these keys having no gaps.
                sortedPages.ForEach((x) => _buttons.Add(page++, x.Value));
                // The count is taken from the renumbered keys. It can be 0 when no valid app
                // exists, and then the page indicator is hidden.
                NumberOfPages = page - 1;
            } catch (Exception e) {
                // A failure here is logged and does not stop construction, so the pages may stay
                // as they were before renumbering.
                ErrorHandler.AddErrorMessage(CURRENT_MODULE, e);
            }
        }

        /// <summary>
        /// This methods shows the current app buttons in the _buttons array.
        /// This should obviously be called only to update the panel after the button changes.
        /// </summary>
        private void ShowAppButtons() {
            foreach (KeyValuePair<int, AppButton[]> pair in _buttons) {
                for (int i = 0; i < ProductionScreenSettings.NumberOfAppsPerPage; i++) {
                    if (pair.Key == SelectedPage) {
                        if (pair.Value[i] != null) {
                            pair.Value[i].Parent = this;
                            pair.Value[i].Visible = true;
                            // LEFT_OFFSET is kept free on both sides. The remaining width is split
                            // evenly into slots. At a width of 640 with 4 apps per page, slot 2 is at
                            // 38 + 2*141 = 320.
                            int x = LEFT_OFFSET + i * ((Size.Width - 2 * LEFT_OFFSET) / ProductionScreenSettings.NumberOfAppsPerPage);
                            pair.Value[i].Location = new Point(x, 0);
                        }
                    } else {
                        if (pair.Value[i] != null) {
                            // Buttons on pages that are not shown are taken off the panel, not
                            // only hidden. Only the active page's buttons are children of the
                            // panel.
                            pair.Value[i].Parent = null;
                            pair.Value[i].Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Make sure that the scroll buttons are visible/changes images if necessary
        /// </summary>
        internal void ShowScrollButtons() {
            if (NumberOfPages <= 1) {
                btnScrollLeft.Visible = false;
                btnScrollRight.Visible = false;
            } else {
                btnScrollLeft.Visible = true;
                btnScrollRight.Visible = true;
                btnScrollLeft.Image = scrollLeftImage;
                btnScrollRight.Image = scrollRightImage;
                //check if any app on any other page is in error status and show red arrow if true.
                foreach (KeyValuePair<int, AppButton[]> page in _buttons) {
                    foreach (AppButton btn in page.Value) {
                        if (btn != null && btn.IsInErrorState) {
                            btnScrollLeft.Image = scrollLeftRedImage;
                            btnScrollRight.Image = scrollRightRedImage;
                            break;
                        }
                    }
                }
            }
        }

        private void SelectPage(int deltaX) {
            // A horizontal drag must be more than 50 pixels to change the page. A positive delta
            // moves to the next page and a negative one to the previous page, wrapping at the
            // ends.
            if (deltaX > SWIPE_TOLERANCE) {
                SelectedPage++;
            } else if (deltaX < (-SWIPE_TOLERANCE)) {
                SelectedPage--;
            }
        }

        #region EventHandlers
        private void AppPage_ValueChanged(object sender, SignalChangedEventArgs e) {
            // The signal event can arrive off the UI thread, so the page change is marshalled
            // through Invoke. A signal value outside 1..NumberOfPages wraps through SelectedPage.
            Invoke(new EventHandler(delegate {
                int page = 0;
                if (_appPageNumber != null) {
                    page = (int)e.NewSignalState.GroupValue;
                }
                SelectedPage = page;
            }));
        }

        private void ScrollLeft_Click(object sender, System.EventArgs e) {
            SelectedPage--;
            OnSelected(EventArgs.Empty);
        }

        private void ScrollRight_Click(object sender, System.EventArgs e) {
            SelectedPage++;
            OnSelected(EventArgs.Empty);
        }

        private void AppButtonPanel_Down(object sender, MouseEventArgs e) {
            _mouseActions.MouseDown(MouseActionType.TapAndHold, sender, e);
            OnSelected(EventArgs.Empty);
        }

        private void AppButtonPanel_Up(object sender, MouseEventArgs e) {
            // A click is checked first. Only when the release is not a click is it handled as a
            // swipe.
            if (_mouseActions.MouseUp(MouseActionType.Click, sender, e)) {
                OnSelected(EventArgs.Empty);
                return;
            }
            _mouseActions.MouseUp(MouseActionType.Swipe, sender, e);
        }

        private void AppButton_Down(object sender, MouseEventArgs e) {
            _lastButtonDown = sender as AppButton;
            _mouseActions.MouseDown(MouseActionType.TapAndHold, sender, e);
        }

        private void AppButton_Up(object sender, MouseEventArgs e) {
            if (_mouseActions.MouseUp(MouseActionType.Click, sender, e)) {
                OnSelected(EventArgs.Empty);
                _lastButtonDown = null;
                return;
            }
            // A release that is neither a click nor a swipe starts the app. The start is refused
            // once the number of running apps reaches the maximum.
            if (!_mouseActions.MouseUp(MouseActionType.Swipe, sender, e)) {
                // check the running application's quantity
                if (NumberOfRunningApps >= ProductionScreenSettings.MaxNumberOfRunningApps) {
                    GTPUMessageBox.Show(ProductionScreen.Instance, null, string.Format("{0} {1}",
                             ProductionScreen.ResourceManager.GetString("PRODSCR_MAX_RUNNING_APPS_EXCEEDED"),
                             ProductionScreenSettings.MaxNumberOfRunningApps));
                } else {
                    // start application
                    AppButton b = sender as AppButton;
                    if (b != null) {
                        b.StartApplication(false);
                    }
                }
            }
            _lastButtonDown = null;
        }

        private void AppButton_TapAndHold(object sender, EventArgs e) {
            if (_lastButtonDown != null) {
                // Only a hold that began on an app button opens a menu. A hold on the empty panel
                // area does nothing, because _lastButtonDown is cleared on every button release.
                _lastButtonDown.ShowMenu();
            }
        }

        private void AppButton_Selected(object sender, EventArgs e) {
            OnSelected(e);
        }

        /// <summary>
        /// Catch the event that the button has been swiped, change the next page selected
        /// </summary>
        private void AppButton_MouseSwipe(object sender, MouseActionSwipeEventArgs e) {
            SelectPage(e.Delta.X);
        }
        #endregion
    }
}
