/*
 * Hosts a set of widget pages stacked at one point in a 640 by 285 panel, and switches which page
 * is shown while keeping a controller group signal, a title label and a page indicator in step
 * with the choice. The SelectedPage setter is the single path for changing pages. The indicator,
 * the arrow buttons, swipes, double clicks on a page's outer thirds and changes of the group
 * signal all end there, and the setter deactivates the old page and activates the new one. Pages
 * are added with AddPage before Install places them, hooks their events and creates the reorganize
 * panel used while a widget is moved; Uninstall unhooks the same events. Touches on the panel show
 * the arrow buttons, and a timer that disables itself on its first tick hides them 2500 ms later.
 */
namespace DRAVEVIO.Robotics.ProductionScreen
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
    using DRAVEVIO.Robotics.ProductionScreen.Base;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    /// <summary>
    /// Widget Panel class.
    /// </summary>
    internal class WidgetPanel : ControlBase
    {
        /// <summary>
        /// Force show bit.
        /// </summary>
        private const int     FORCE_SHOW_BIT = 4;

        /// <summary>
        /// Widget Page Bitmask
        /// </summary>
        private const int WIDGET_PAGE_BITMASK = 3;

        /// <summary>
        /// Closing button timeout
        /// </summary>
        private const int CLOSE_BUTTON_TIMEOUT = 2500;

        /// <summary>
        /// IO group signal name.
        /// </summary>
        private const string IO_WIDGET_PAGE_GROUP = "ProdScrWidgetPage";

        /// <summary>
        /// Widget page names.
        /// </summary>
        private string[] _widgetPageNames;

        /// <summary>
        /// List of widget pages.
        /// </summary>
        private List<WidgetPanelPage> _widgetPages;

        /// <summary>
        /// Indicator(panel) of selected widget page.
        /// </summary>
        private SelectedPanelIndicator _selectedIndicator;

        /// <summary>
        /// Index of selected widget page.
        /// </summary>
        private int _selectedWidgetPage;

        /// <summary>
        /// Separator up picture control.
        /// </summary>
        private DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox _separatorUpPictureBox;

        /// <summary>
        /// Separator down picture control.
        /// </summary>
        private DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox _separatorDownPictureBox;

        /// <summary>
        /// Label for Widget Section 
        /// </summary>
        private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lblTitle;

        /// <summary>
        /// Memory drive indicator control.
        /// </summary>
        private MemoryIndicatorControl _memShow;

        /// <summary>
        /// Reorginization panel.
        /// </summary>
        private WidgetReorganizePanel _widgetReorganizePanel;

        /// <summary>
        /// IO signal _widgetPageNumber.
        /// </summary>
        private GroupSignal _widgetPageNumber;

        /// <summary>
        /// Left button for widget pages.
        /// </summary>
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _leftButton;

        /// <summary>
        /// Right button for widget pages.
        /// </summary>
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _rightButton;

        /// <summary>
        /// Movable button for widgets.
        /// </summary>
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _movableButton;

        /// <summary>
        /// Movable 'ON' image.
        /// </summary>
        private Image _movableOnImage;

        /// <summary>
        /// Movable 'OFF' image.
        /// </summary>
        private Image _movableOffImage;

        /// <summary>
        /// Timer for closing buttons.
        /// </summary>
        private System.Windows.Forms.Timer _tmrClosing;

        // Properties

        /// <summary>
        /// Gets or sets selected widget page.
        /// </summary>
        internal int SelectedPage
        {
            // The field is zero-based and the property is one-based, so field 0 reads as page 1;
            // the group signal and every caller use the one-based number.
            get
            {
                return _selectedWidgetPage + 1;
            }

            set
            {
                // Re-selecting the page already shown does nothing, so the signal is not rewritten
                // and the page is not deactivated and reactivated.
                if (value == this.SelectedPage)
                {
                    return;
                }

                // Values outside 1..Count are dropped without error; with three pages, 0 and 4
                // leave the shown page as it is.
                if (value < 1 || value > _widgetPages.Count)
                {
                    return;
                }

                // The signal is written before the pages switch. It is null when Install found no
                // such group signal, and then page selection stays local to the panel.
                if (_widgetPageNumber != null) 
                {
                    _widgetPageNumber.GroupValue = (uint)value;
                }

                // The old index is checked before it is used, so only a page that exists is
                // deactivated when it is left.
                if ((_selectedWidgetPage >= 0) && (_selectedWidgetPage < _widgetPages.Count))
                {
                    _widgetPages[_selectedWidgetPage].Deactivate();
                }

                // Value 2 becomes index 2 - 1 = 1, the second page in the list.
                _selectedWidgetPage = value - 1;

                _widgetPages[_selectedWidgetPage].Activate();

                // While the reorganize panel is active it has to stay on top, so the new page is
                // activated but not raised; RefreshPage can raise it afterwards.
                if (!WidgetReorganizePanel.Instance.Active)
                {
                    _widgetPages[_selectedWidgetPage].BringToFront();

                    // Raising the page covers any visible arrow buttons, so they are raised again
                    // above it.
                    if (_leftButton.Visible)
                    {
                        _leftButton.BringToFront();
                    }

                    if (_rightButton.Visible)
                    {
                        _rightButton.BringToFront();
                    }
                }

                // Titles use the same zero-based index, so title1 from the constructor names page
                // 1.
                _lblTitle.Text = _widgetPageNames[_selectedWidgetPage];

                _selectedIndicator.SelectedPanel = _selectedWidgetPage;
            }
        }

        /// <summary>
        /// Initializes a new instance of the WidgetPanel class.
        /// </summary>
        /// <param name="title1">Title for widget section 1.</param>
        /// <param name="title2">Title for widget section 2.</param>
        /// <param name="title3">Title for widget section 3.</param>
        internal WidgetPanel(string title1, string title2, string title3)
        {
            // The child controls are created first, because the lines below set images on them.
            this.InitializeComponentEx();

            // new Bitmap copies each resource image, so the panel owns the copies; Dispose frees
            // the separator and arrow copies through their controls and the two movable images
            // directly.
            _separatorUpPictureBox.Image = new Bitmap(ProductionScreen.ResourceManager.GetImage(@"GapSeparator.png"));

            _leftButton.Image = new Bitmap(ProductionScreen.ResourceManager.GetImage(@"GapScrollLeft.png"));
            _leftButton.Image = (_leftButton.Image != null) ? _leftButton.Image : new Bitmap(28, 71);

            _rightButton.Image = new Bitmap(ProductionScreen.ResourceManager.GetImage(@"GapScrollRight.png"));
            _rightButton.Image = (_rightButton.Image != null) ? _rightButton.Image : new Bitmap(28, 71);

            _movableOnImage = new Bitmap(ProductionScreen.ResourceManager.GetImage(@"GapMovable16.png"));
            _movableOnImage = (_movableOnImage != null) ? _movableOnImage : new Bitmap(16, 16);

            _movableOffImage = new Bitmap(ProductionScreen.ResourceManager.GetImage(@"GapNotMovable16.png"));
            _movableOffImage = (_movableOffImage != null) ? _movableOffImage : new Bitmap(16, 16);
            // The button starts with the off image; Movable_Click then sets the image to match the
            // static flag each time it flips it.
            _movableButton.Image = _movableOffImage;

            _widgetPages = new List<WidgetPanelPage>();
            // Three titles, looked up by the zero-based selected page.
            _widgetPageNames = new string[] { title1, title2, title3 };

            // The timer hides the arrow buttons 2500 ms after it is enabled. Closing_Tick disables
            // it, so each time it is enabled it ticks once.
            _tmrClosing = new System.Windows.Forms.Timer();
            _tmrClosing.Interval = CLOSE_BUTTON_TIMEOUT;
            _tmrClosing.Tick += new EventHandler(this.Closing_Tick);
        }

        /// <summary>
        /// Dispose everything.
        /// </summary>
        /// <param name="disposing">Flag for disposing managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.IsDisposed)
            {
                // The try/finally makes base.Dispose run even if disposing one of the children
                // throws.
                try
                {
                    // If disposing equals true, dispose all managed
                    // and unmanaged resources.
                    if (disposing)
                    {
                        _widgetPageNames = null;

                        if (_widgetPages != null)
                        {
                            // Each page is disposed before the list reference is dropped.
                            foreach (WidgetPanelPage page in _widgetPages)
                            {
                                page.Dispose();
                            }

                            _widgetPages = null;
                        }

                        if (_selectedIndicator != null)
                        {
                            _selectedIndicator.Dispose();

                            _selectedIndicator = null;
                        }

                        if (_widgetReorganizePanel != null)
                        {
                            _widgetReorganizePanel.Dispose();

                            _widgetReorganizePanel = null;
                        }

                        if (_lblTitle != null)
                        {
                            _lblTitle.Dispose();

                            _lblTitle = null;
                        }

                        if (_separatorUpPictureBox != null)
                        {
                            // This image is the copy made in the constructor, so it is disposed
                            // together with its box.
                            _separatorUpPictureBox.Image.Dispose();
                            _separatorUpPictureBox.Dispose();

                            _separatorUpPictureBox = null;
                        }

                        if (_separatorDownPictureBox != null)
                        {
                            _separatorDownPictureBox.Dispose();

                            _separatorDownPictureBox = null;
                        }

                        if (_widgetPageNumber != null)
                        {
                            _widgetPageNumber.Dispose();

                            _widgetPageNumber = null;
                        }

                        if (_leftButton != null)
                        {
                            // The arrow images are the constructor's copies too, and are disposed
                            // before their buttons.
                            _leftButton.Image.Dispose();
                            _leftButton.Dispose();

                            _leftButton = null;
                        }

                        if (_rightButton != null)
                        {
                            _rightButton.Image.Dispose();
                            _rightButton.Dispose();

                            _rightButton = null;
                        }

                        if (_movableButton != null)
                        {
                            _movableButton.Dispose();

                            _movableButton = null;
                        }

                        // The image copies made in the constructor are the panel's own.
                        _movableOnImage.Dispose();
                        _movableOffImage.Dispose();

                        if (_tmrClosing != null)
                        {
                            _tmrClosing.Dispose();

                            _tmrClosing = null;
                        }

                        if (_memShow != null)
                        {
                            _memShow.Dispose();

                            _memShow = null;
                        }
                    }
                }
                finally
                {
                    // Call the base class's Dispose method.
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Method for initializing all user interface components.
        /// </summary>
        private void InitializeComponentEx()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WidgetPanel));
            this._separatorUpPictureBox = new DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox();
            this._separatorDownPictureBox = new DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox();
            this._lblTitle = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            // Layout is suspended while the children are sized and added. It is resumed once at
            // the end without forcing a layout pass.
            this.SuspendLayout();

            //
            // _separatorUpPictureBox
            //
            this._separatorUpPictureBox.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
            // The upper separator runs the full 640-pixel width just below the 18-pixel-high title
            // at y 2.
            this._separatorUpPictureBox.Location = new System.Drawing.Point(0, 21);
            this._separatorUpPictureBox.Size = new System.Drawing.Size(640, 4);
            this._separatorUpPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal;

            //
            // _lblTitle
            //
            this._lblTitle.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            this._lblTitle.Location = new System.Drawing.Point(3, 2);
            this._lblTitle.Size = new System.Drawing.Size(350, 18);
            this._lblTitle.TabIndex = 1;
            this._lblTitle.TextAlignment = ContentAlignment.TopLeft;
            this._lblTitle.Title = "Title";

            //
            // _separatorDownPictureBox
            //
            this._separatorDownPictureBox.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
            // The lower separator sits at y 276, near the bottom of the 285-pixel panel. It gets
            // an image only when the project's Separator flag is set in Install.
            this._separatorDownPictureBox.Location = new System.Drawing.Point(0, 276);
            this._separatorDownPictureBox.Size = new System.Drawing.Size(640, 4);
            this._separatorDownPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal;

            //
            // _leftButton
            // 
            this._leftButton = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._leftButton.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._leftButton.BackColor = System.Drawing.Color.White;
            this._leftButton.AllowMultipleStates = false;
            // The arrows are 28 by 71 pixels, at the left edge and at 612 = 640 - 28 on the right,
            // both at y 110.
            this._leftButton.Location = new System.Drawing.Point(0, 110);
            this._leftButton.Size = new System.Drawing.Size(28, 71);
            // Tag holds the page step that Button_Click adds: -1 here and +1 on the right button.
            this._leftButton.Tag = -1;
            this._leftButton.Click += new System.EventHandler(this.Button_Click);
            // Hidden until ActivateButtons shows them after a touch.
            this._leftButton.Visible = false;

            //
            // _rightButton
            // 
            this._rightButton = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._rightButton.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._rightButton.BackColor = System.Drawing.Color.White;
            this._rightButton.AllowMultipleStates = false;
            this._rightButton.Location = new System.Drawing.Point(612, 110);
            this._rightButton.Size = new System.Drawing.Size(28, 71);
            this._rightButton.Tag = 1;
            this._rightButton.Click += new System.EventHandler(this.Button_Click);
            this._rightButton.Visible = false;

            //
            // _selectedIndicator
            //
            this._selectedIndicator = new SelectedPanelIndicator();
            this._selectedIndicator.Location = new Point(490, 2);
            // Picking a page on the indicator goes through WidgetPageSelected to the SelectedPage
            // setter.
            this._selectedIndicator.WidgetPageSelected += new WidgetPageSelectedHandler(this.WidgetPageSelected);
            _selectedIndicator.BringToFront();

            //
            // _memShow
            //
            this._memShow = new MemoryIndicatorControl();
            // The memory indicator sits in the title row, between the title and the page indicator
            // at x 490.
            this._memShow.Location = new Point(370, 5);

            //
            // _movableButton
            // 
            this._movableButton = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._movableButton.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._movableButton.BackColor = System.Drawing.Color.White;
            this._movableButton.AllowMultipleStates = false;
            // An icon-sized button at the top right of the title row.
            this._movableButton.Location = new System.Drawing.Point(610, 3);
            this._movableButton.Size = new System.Drawing.Size(16, 16);
            this._movableButton.Click += new System.EventHandler(this.Movable_Click);
            this._movableButton.Visible = true;

            // WidgetPanel
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;

            this.Controls.Add(this._lblTitle);
            this.Controls.Add(this._selectedIndicator);
            this.Controls.Add(this._memShow);
            this.Controls.Add(this._separatorUpPictureBox);
            this.Controls.Add(this._separatorDownPictureBox);
            this.Controls.Add(this._leftButton);
            this.Controls.Add(this._rightButton);
            this.Controls.Add(this._movableButton);

            // The pages placed in Install start at y 30, below the upper separator at y 21.
            this.Size = new System.Drawing.Size(640, 285);

            // The hidden arrows are sent to the back so the pages added later in Install cover
            // them; ActivateButtons raises them again.
            _leftButton.SendToBack();
            _rightButton.SendToBack();

            this.ResumeLayout(false);
        }

        #region IProductionScreenView Members

        /// <summary>
        /// Uninstall view.
        /// </summary>
        public override void Uninstall()
        {
            // These unsubscriptions mirror the subscriptions made in Install, so a later Install
            // hooks them again.
            if (_widgetPageNumber != null)
            {
                _widgetPageNumber.Changed -= this.WidgetPage_ValueChanged;
            }

            if (_widgetReorganizePanel != null)
            {
                _widgetReorganizePanel.Selected -= this.Any_Selected;
            }

            this.MouseDown -= this.Any_MouseDown;
            _separatorUpPictureBox.MouseDown -= this.Any_MouseDown;
            _separatorDownPictureBox.MouseDown -= this.Any_MouseDown;
            _lblTitle.MouseDown -= this.Any_MouseDown;
            _selectedIndicator.MouseDown -= this.Any_MouseDown;

            // Each page is uninstalled and its four events are unhooked; the pages stay in the
            // list.
            foreach (WidgetPanelPage panel in _widgetPages)
            {
                panel.Uninstall();

                panel.Selected -= this.Any_Selected;
                panel.WidgetSelected -= this.Widget_Selected;
                panel.MouseActionSwipe -= this.Page_MouseSwipe;
                panel.WidgetPanelDoubleClick -= this.Panel_DoubleClick;
            }
        }

        /// <summary>
        /// Install view.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="data">Product info.</param>
        /// <returns>Returns whether install succeeded.</returns>
        public override bool Install(object sender, object data)
        {
            // Anything other than a ProjectInfo fails the install before any control is touched.
            ProjectInfo projectInfo = data as ProjectInfo;

            if (projectInfo == null)
            {
                return false;
            }

            try
            {
                this.SuspendLayout();

                // Every page sits at the same point (20, 30), so only z-order decides which page
                // shows. Only the pages already added through AddPage are installed.
                foreach (WidgetPanelPage panel in _widgetPages)
                {
                    panel.Location = new Point(20, 30);
                    this.Controls.Add(panel);

                    panel.Selected += this.Any_Selected;
                    panel.WidgetSelected += this.Widget_Selected;
                    panel.MouseActionSwipe += this.Page_MouseSwipe;
                    panel.WidgetPanelDoubleClick += this.Panel_DoubleClick;

                    // Each page gets the project's grid.
                    panel.Install(this, projectInfo.Grid);
                }

                // A panel left by an earlier Install is disposed, which also takes it off Controls.
                if (_widgetReorganizePanel != null)
                {
                    _widgetReorganizePanel.Dispose();
                }

                // The reorganize panel shares the pages' location and is sent to the back, so it
                // stays behind the pages until something brings it forward.
                _widgetReorganizePanel = new WidgetReorganizePanel();
                _widgetReorganizePanel.Location = new Point(20, 30);
                this.Controls.Add(_widgetReorganizePanel);

                _widgetReorganizePanel.Selected += new SelectedHandler(this.Any_Selected);
                // A widget moved in the reorganize panel ends in Widget_Moved, which puts it on
                // its new page and saves the project.
                _widgetReorganizePanel.WidgetMoved += new WidgetMovedHandler(this.Widget_Moved);

                _widgetReorganizePanel.SendToBack();
                _widgetReorganizePanel.Install(this, null);

                if (projectInfo.Separator)
                {
                    _separatorDownPictureBox.Image = ProductionScreen.ResourceManager.GetImage(@"GapSeparatorDown.png");
                }

                // The as-cast gives null when the signal is missing or is not a group signal, and
                // the code after it checks for that.
                _widgetPageNumber = ProductionScreen.Controller.IOSystem.GetSignal(IO_WIDGET_PAGE_GROUP) as GroupSignal;

                if (_widgetPageNumber != null)
                {
                    // Changes made to the signal from the controller select pages through
                    // WidgetPage_ValueChanged.
                    _widgetPageNumber.Changed += this.WidgetPage_ValueChanged;
                }

                // _selectedWidgetPage starts at 0, which already reads as page 1, so this
                // assignment returns early: page 1 is activated by Activate, and written to the
                // signal here, so the controller shows the page that is shown.
                this.SelectedPage = 1;
                if (_widgetPageNumber != null)
                {
                    _widgetPageNumber.GroupValue = 1;
                }

                // Pressing the panel's own background, either separator, the title or the
                // indicator shows the arrow buttons.
                this.MouseDown += this.Any_MouseDown;
                _separatorUpPictureBox.MouseDown += this.Any_MouseDown;
                _separatorDownPictureBox.MouseDown += this.Any_MouseDown;
                _lblTitle.MouseDown += this.Any_MouseDown;
                _selectedIndicator.MouseDown += this.Any_MouseDown;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Layout is resumed whether or not an install step threw, and the exception still
                // propagates.
                this.ResumeLayout();
            }

            return true;
        }

        /// <summary>
        /// Deactivate view.
        /// </summary>
        public override void Deactivate()
        {
            // The bounds check prevents an index error when no pages have been added.
            if (_widgetPages != null && _widgetPages.Count > _selectedWidgetPage)
            {
                _widgetPages[_selectedWidgetPage].Deactivate();
            }

            if (_widgetReorganizePanel != null)
            {
                _widgetReorganizePanel.Deactivate();
            }
        }

        /// <summary>
        /// Activate view.
        /// </summary>
        public override void Activate()
        {
            if (_widgetPages != null && _widgetPages.Count > _selectedWidgetPage)
            {
                _widgetPages[_selectedWidgetPage].Activate();
            }

            if (_widgetReorganizePanel != null)
            {
                _widgetReorganizePanel.Activate();
            }

            // The indicator and title are set from the field directly, because the setter returns
            // early for the page that is already selected.
            _selectedIndicator.SelectedPanel = _selectedWidgetPage;
            _lblTitle.Text = _widgetPageNames[_selectedWidgetPage];
        }
        #endregion

        /// <summary>
        /// Add a page to the list.
        /// </summary>
        /// <param name="widgets">List of widget infos.</param>
        internal void AddPage(List<WidgetInfo> widgets)
        {
            // The limit comes from the settings; adding past it throws rather than dropping the
            // page.
            if (_widgetPages.Count >= ProductionScreenSettings.NumberOfWidgetPages)
            {
                throw new GeneralException(string.Format("Max {0} widget pages supported.", 
                                                          ProductionScreenSettings.NumberOfWidgetPages), "AddPage", "", "");
            }

            _widgetPages.Add(new WidgetPanelPage(widgets));
        }

        /// <summary>
        /// Checks if location is free;
        /// </summary>
        /// <param name="position">Position coordinates.</param>
        /// <param name="size">Size in cells.</param>
        /// <returns>Returns true if location is free, otherwise false.</returns>
        internal static bool VerifyLocation(Point position, Point size)
        {
            // A widget at column X with a width of W cells covers columns X through X + W - 1. At
            // X 2 with width 3 it covers 2 to 4, and it fails when 4 exceeds the maximum column.
            // Only the grid bounds are tested; other widgets are not consulted.
            if (position.X < ProductionScreenSettings.MinColumnNumber || 
                position.X + size.X - 1 > ProductionScreenSettings.MaxColumnNumber)
            {
                return false;
            }

            // Rows follow the same rule, using Y and the height in cells.
            if (position.Y < ProductionScreenSettings.MinRowNumber ||
                position.Y + size.Y - 1 > ProductionScreenSettings.MaxRowNumber)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refresh page
        /// </summary>
        internal void RefreshPage()
        {
            // The setter returns when the value is unchanged and raises no page while the
            // reorganize panel is active, so the selected page is raised here, with the arrow
            // buttons above it when they show.
            _widgetPages[_selectedWidgetPage].BringToFront();

            if (_leftButton.Visible)
            {
                _leftButton.BringToFront();
            }

            if (_rightButton.Visible)
            {
                _rightButton.BringToFront();
            }
        }

        /// <summary>
        /// Update Memory drive status.
        /// </summary>
        internal void UpdateMemoryStatus()
        {
            // Forwards the refresh to the memory indicator in the title row.
            _memShow.UpdateMemoryStatus();
        }

        /// <summary>
        /// Close buttons.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void Closing_Tick(object sender, EventArgs e)
        {
            // Invoke runs the hide on the panel's UI thread. The timer is disabled first so the
            // tick does not repeat.
            this.Invoke(new EventHandler(delegate(object a, EventArgs b)
            {
                _tmrClosing.Enabled = false;
                this.DeactivateButtons();
            }));
        }

        /// <summary>
        /// Widget page signal changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void WidgetPage_ValueChanged(object sender, SignalChangedEventArgs e)
        {
            // Switch to the UI thread in order to avoid access violation.
            this.Invoke(new EventHandler(delegate(object a, EventArgs b)
            {
                // A missing signal leaves 0, which the clamp below turns into page 1.
                int val = 0;

                if (_widgetPageNumber != null)
                {
                    val = (int)_widgetPageNumber.GroupValue;
                }

                // Clamps to the range 1..Count: with three pages, a signal value of 7 selects page
                // 3 and a value of 0 selects page 1.
                val = (val > _widgetPages.Count) ? _widgetPages.Count : val;
                val = (val < 1) ? 1 : val;

                // A value equal to the page already shown ends in the setter's early return.
                this.SelectedPage = val;
            }));
        }

        /// <summary>
        /// Any MouseDown handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void Any_MouseDown(object sender, MouseEventArgs e)
        {
            // Raises the panel's Selected event first, then shows the arrows only when the
            // reorganize panel is not active.
            this.OnSelected(EventArgs.Empty);

            if (!WidgetReorganizePanel.Instance.Active)
            {
                this.ActivateButtons();
                // Setting Enabled on a WinForms timer that is already running does not restart it,
                // so repeated touches keep the first countdown; Button_Click restarts it
                // explicitly.
                _tmrClosing.Enabled = true;
            }
        }

        /// <summary>
        /// WidgetPageSelected Handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void WidgetPageSelected(object sender, WidgetPageSelectedEventArgs e)
        {
            // PageNumber is one-based like SelectedPage, and the setter ignores numbers that are
            // out of range.
            this.SelectedPage = e.PageNumber;

            if (!WidgetReorganizePanel.Instance.Active)
            {
                this.OnSelected(EventArgs.Empty);
            }
        } 

        /// <summary>
        /// WidgetSelected Handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void Widget_Selected(object sender, WidgetSelectedEventArgs e)
        {
            // Picking a widget hides the arrows and stops the timer before the reorganize panel
            // shows that widget.
            this.DeactivateButtons();
            _tmrClosing.Enabled = false;
            _widgetReorganizePanel.ShowMe(e.Widget);
        }

        /// <summary>
        /// Selected Handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void Any_Selected(object sender, EventArgs e)
        {
            // Pages and the reorganize panel report selection here, and it takes the same steps as
            // a press on the panel itself.
            this.OnSelected(EventArgs.Empty);

            if (!WidgetReorganizePanel.Instance.Active)
            {
                this.ActivateButtons();
                _tmrClosing.Enabled = true;
            }
        }

        /// <summary>
        /// WidgetMoved Handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void Widget_Moved(object sender, WidgetMovedEventArgs e)
        {
            // A null event argument is ignored.
            if (e == null)
            {
                return;
            }

            // The moved widget gets the top z index and is raised. Then the whole page's z-order
            // is renumbered, and the project is saved with the widget's new page and order.
            e.Widget.ZIndex = WidgetInfo.MaxZIndex;
            this.MoveWidgetPage(e.Widget);
            e.Widget.Widget.BringToFront();

            ProductionScreen.Instance.ReorderZForPage(e.Widget.PageId);
            ProductionScreen.Instance.SaveProject();
        }

        /// <summary>
        /// Page_MouseSwipe.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void Page_MouseSwipe(object sender, MouseActionSwipeEventArgs e)
        {
            // Only the horizontal part of the swipe decides the page.
            this.SwipeSelectPage(e.Delta.X);
        }

        /// <summary>
        /// Panel_DoubleClick.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void Panel_DoubleClick(object sender, WidgetPanelEventArgs e)
        {
            // The grid's width in pixels is split into thirds. A double click in the right third
            // goes to the next page and one in the left third goes to the previous page, both
            // wrapping, while the middle third does nothing. With a width of 600, X above 400 goes
            // forward and X below 200 goes back; with integer division, a width of 601 gives the
            // same bounds.
            int totWidth = ProductionScreenSettings.WidgetCellWidth *
                           ProductionScreenSettings.MaxColumnNumber;

            Point pos = e.WidgetCoordinates;
            
            if (pos.X > (totWidth / 3) * 2)
            {
                // Wraps from the last page to page 1.
                if (this.SelectedPage >= _widgetPages.Count)
                {
                    this.SelectedPage = 1;
                }
                else
                {
                    this.SelectedPage = this.SelectedPage + 1;
                }
            }
            else if (e.WidgetCoordinates.X < (totWidth / 3))
            {
                // Wraps from page 1 to the last page.
                if (this.SelectedPage <= 1)
                {
                    this.SelectedPage = _widgetPages.Count;
                }
                else
                {
                    this.SelectedPage = this.SelectedPage - 1;
                }
            }
        }

        /// <summary>
        /// Button_Click.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void Button_Click(object sender, EventArgs e)
        {
            // Disabling and then re-enabling restarts the countdown, so each arrow press keeps the
            // buttons up for another 2500 ms.
            _tmrClosing.Enabled = false;
            _tmrClosing.Interval = CLOSE_BUTTON_TIMEOUT;
            _tmrClosing.Enabled = true;

            // A sender without an int Tag changes no page.
            if ((sender as Control).Tag is int)
            {
                // The Tag step wraps around. With three pages, left on page 1 gives 0, which
                // becomes 3, and right on page 3 gives 4, which becomes 1.
                int val = this.SelectedPage + (int)(sender as Control).Tag;

                if (val < 1)
                {
                    val = _widgetPages.Count;
                }
                else if (val > _widgetPages.Count)
                {
                    val = 1;
                }

                this.SelectedPage = val;
            }
        }

        /// <summary>
        /// Movable Click Handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        private void Movable_Click(object sender, EventArgs e)
        {
            // Flips the static flag held on ProductionScreen and shows the icon that matches its
            // new value.
            if (ProductionScreen.IsWidgetsMovable)
            {
                ProductionScreen.IsWidgetsMovable = false;
                _movableButton.Image = _movableOffImage;
            }
            else
            {
                ProductionScreen.IsWidgetsMovable = true;
                _movableButton.Image = _movableOnImage;
            }
        }

        /// <summary>
        /// Activate left and right buttons for widget pages.
        /// </summary>
        private void ActivateButtons()
        {
            // The buttons are raised before they are made visible, so they draw above the stacked
            // pages.
            _leftButton.BringToFront();
            _rightButton.BringToFront();
            _leftButton.Visible = true;
            _rightButton.Visible = true;

            _leftButton.Invalidate();
            _rightButton.Invalidate();
        }

        /// <summary>
        /// Deactivate left and right buttons for widget pages.
        /// </summary>
        private void DeactivateButtons()
        {
            // The buttons are hidden and sent back, and the whole panel is invalidated so the area
            // they covered is repainted.
            _leftButton.Visible = false;
            _rightButton.Visible = false;

            _leftButton.SendToBack();
            _rightButton.SendToBack();

            this.Invalidate();
        }

        /// <summary>
        /// Move widget page into new page.
        /// </summary>
        /// <param name="info">Widget info.</param>
        private void MoveWidgetPage(WidgetInfo info)
        {
            // Remove widget from any page.
            foreach (WidgetPanelPage page in _widgetPages)
            {
                // The first page whose controls contain the widget loses it, and the search stops
                // there.
                if (page.Controls.Contains(info.Widget))
                {
                    page.RemoveWidget(info);
                    break;
                }
            }

            // PageId is one-based, so PageId 2 adds the widget to list index 1. The widget is
            // added even if no page held it before.
            _widgetPages[info.PageId - 1].AddWidget(info);

            _widgetPages[info.PageId - 1].Refresh();
        }

        /// <summary>
        /// Swipes no longer than SwipeTolerance in either direction change nothing. A positive
        /// delta beyond it moves to the next page, wrapping from the last page to page 1.
        /// </summary>
        private void SwipeSelectPage(int deltaX)
        {
            if (deltaX > MouseActions.SwipeTolerance)
            {
                if (this.SelectedPage >= _widgetPages.Count)
                {
                    this.SelectedPage = 1;
                }
                else
                {
                    this.SelectedPage = this.SelectedPage + 1;
                }

                return;
            }

            // A negative delta beyond the tolerance moves back a page, wrapping from page 1 to the
            // last page.
            if (deltaX < -MouseActions.SwipeTolerance)
            {
                if (this.SelectedPage <= 1)
                {
                    this.SelectedPage = _widgetPages.Count;
                }
                else
                {
                    this.SelectedPage = this.SelectedPage - 1;
                }
            }
        }
    } // End of WidgetPanel.
} // End of DRAVEVIO.Robotics.ProductionScreen.
