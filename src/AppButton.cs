using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.ProductionScreen.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.ProductionScreen
{
	internal class AppButton : ControlBase
	{
		#region members
		/// <summary>
		/// The _btn application
		/// </summary>
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btnApplication;
		/// <summary>
		/// The _image
		/// </summary>
		private Image _image;
		/// <summary>
		/// The _load image
		/// </summary>
		private Image _loadImage;
		/// <summary>
		/// The _normal border
		/// </summary>
		private Image _normalBorder;
		/// <summary>
		/// The _error border
		/// </summary>
		private Image _errorBorder;
		/// <summary>
		/// The _alert border
		/// </summary>
		private Image _alertBorder;
		/// <summary>
		/// The _load border
		/// </summary>
		private Image _loadBorder;
        /// <summary>
        /// The _running state
        /// </summary>
		private bool _runningState = false;
        /// <summary>
        /// The _alerted state
        /// </summary>
		private bool _alertedState = false;
        /// <summary>
        /// The _error state
        /// </summary>
		private bool _errorState = false;
        /// <summary>
        /// The _is launching
        /// </summary>
		private bool _isLaunching = false;

        /// <summary>
        /// The _alert signal
        /// </summary>
		private Signal _alertSignal;
        /// <summary>
        /// The _error signal
        /// </summary>
		private Signal _errorSignal;
        /// <summary>
        /// The _menu
        /// </summary>
		private AppButtonMenu _menu;
		
		/// <summary>
		/// The _app info
		/// </summary>
        private AppInfo _appInfo;
        /// <summary>
        /// The _app
        /// </summary>
		private TpsControl _app;
        /// <summary>
        /// The _lbl application
        /// </summary>
		private TpsLabel _lblApplication;
	    
        /// <summary>
        /// The _loading control
        /// </summary>
		private AppLoadingControl _loadingControl;
        /// <summary>
        /// The _referenced executables
        /// </summary>
		private List<ReferencedExecutable> _referencedExecutables = null;
		
		/// <summary>
		/// Definition of the different types possible for the dependent executables.
		/// </summary>
		internal enum ExecutableType
		{
			/// <summary>
			/// Undefined executable.
			/// </summary>
			Undefined = 0,
			/// <summary>
			/// Executable is a TPS view.
			/// </summary>
			TpsView = 1,
			/// <summary>
			/// Executable is a TAC.
			/// </summary>
			Tac = 2,
			/// <summary>
			/// The executable is blocked.
			/// </summary>
			Blocked = 3
		}
		
		/// <summary>
		/// Definition of the class holding information about dependent executables.
		/// </summary>
		private class ReferencedExecutable
		{
			/// <summary>
			/// The executable holding cookie from the prodscrlaunch class.
			/// </summary>
			public object Cookie
			{
				get
				{
					return this._cookie;
				}
				set
				{
					this._cookie = value;
				}
			}
			/// <summary>
			/// The referenced unlocked assembly holding TPSView, TAC or blocked classes.
			/// </summary>
			public object refObject;
			
			/// <summary>
			/// The executable type.
			/// </summary>
			public ExecutableType exeType;
			
			/// <summary>
			/// The assembly name.
			/// </summary>
			public string assembly;
			
			/// <summary>
			/// The class name (type).
			/// </summary>
			public string type;
			
			/// <summary>
			/// The attribute related to the type.
			/// </summary>
			public object attribute;
			
			/// <summary>
			/// The internal holder of the cookie from prodscrlaunch.
			/// </summary>
			private object _cookie;

			/// <summary>
			/// Constructor for the class ReferencedExecutable
			/// </summary>
			/// <param name="obj">An object (can be null).</param>
			/// <param name="executableType">Type of the executable.</param>
			/// <param name="assembly">The assembly holding type. The assembly must be fully qualified.</param>
			/// <param name="type">The typename.</param>
			/// <param name="attribute">The attribute.</param>
			internal ReferencedExecutable(object obj, ExecutableType executableType, string assembly, string type, object attribute)
			{
				this.refObject = obj;
				this.exeType = executableType;
				this.assembly = assembly;
				this.type = type;
				this.attribute = attribute;	
			}
		}

        private event MouseEventHandler MouseDownAppButton;
        private event MouseEventHandler MouseUpAppButton;

        internal event MouseEventHandler MouseDown
        {
            add { MouseDownAppButton += value; }
            remove { MouseDownAppButton -= value; }
        }

        internal event MouseEventHandler MouseUp
        {
            add { MouseUpAppButton += value; }
            remove { MouseUpAppButton -= value; }
        }

        protected virtual void OnMouseDownAppButton(MouseEventArgs e)
        {
            if (this.MouseDownAppButton != null)
            {
                this.MouseDownAppButton(this, e);
            }
        }

        protected virtual void OnMouseUpAppButton(MouseEventArgs e)
        {
            if (this.MouseUpAppButton != null)
            {
                this.MouseUpAppButton(this, e);
            }
        }
        #endregion
        internal bool IsPlaceHolder { get { return _appInfo.IsEmpty; } }
        internal bool RunningState { get { return _runningState; } set { _runningState = value; } }
        internal bool AppActive { get; set; }
        internal TpsControl Application { get { return _app; } }
        internal bool IsInErrorState { get { return _errorState; } }
        internal bool IsInAlertState { get { return _alertedState; } }
        private bool _isFocused;
        internal bool IsFocused
        {
            get { return _isFocused; }
            set
            {
                _isFocused = value;
                // Inform AppButtonPanel of selected AppButton
                (base.Parent as AppButtonPanel).DispatchStateChange();
            }
        }
        public AppInfo AppInfo { get { return _appInfo; } }

        #region method
        /// <summary>
        /// Constructor for AppButton.
        /// </summary>
        private AppButton()
        {
        }

        /// <summary>
        /// Constructor for AppButton.
        /// </summary>
        internal AppButton(AppInfo info)
        {
            // Component designer generated code
            InitializeComponentEx();

            try
            {
                // Save application information
                _appInfo = info;

                // Handle button select by the user
                base.MouseDown += AppButton_MouseDown;
                base.MouseUp += AppButton_MouseUp;

                _btnApplication.MouseDown += AppButton_MouseDown;
                _btnApplication.MouseUp += AppButton_MouseUp;

                _lblApplication.MouseDown += AppButton_MouseDown;
                _lblApplication.MouseUp += AppButton_MouseUp;
                
                // If this is a place holder. No further work is needed.
                if (info.IsEmpty) return;

                // load application icon as image
                Bitmap bitmap = new Bitmap(ProductionScreen.ResourceManager.GetImage(_appInfo.ImageName));
				// The new Bitmap constructor never returns null, so this fallback never applies. A
				// missing image throws instead and goes to the catch below.
				_image = (bitmap == null) ? new Bitmap(64, 64) : bitmap;
	            
                _normalBorder = ProductionScreen.ResourceManager.GetImage("GapNormalBorder.png");
                _alertBorder = ProductionScreen.ResourceManager.GetImage("GapAlertBorder.png");
                _errorBorder = ProductionScreen.ResourceManager.GetImage("GapErrorBorder.png");
                _loadBorder = ProductionScreen.ResourceManager.GetImage("GapLoadingBorder.png");

                // Missing border resources are replaced with blank 80x80 bitmaps, so OnPaint never
                // draws from a null image.
                _normalBorder = (_normalBorder == null) ? new Bitmap(80, 80) : _normalBorder;
                _alertBorder = (_alertBorder == null) ? new Bitmap(80, 80) : _alertBorder;
                _errorBorder = (_errorBorder == null) ? new Bitmap(80, 80) : _errorBorder;
                _loadBorder = (_loadBorder == null) ? new Bitmap(80, 80) : _loadBorder;
            }
            catch
            {
                GTPUMessageBox.Show(null, null,
                    ProductionScreen.ResourceManager.GetString("PRODSCR_CREATE_APP_FAIL") +
                    " '" + _appInfo.ApplicationName + "'");
                Enabled = false;
            }
            finally
            {
                // Runs on success, on failure and on the placeholder early return. A placeholder
                // therefore shows a null image and its name.
                _btnApplication.Image = _image;
                _lblApplication.Text = _appInfo.ApplicationName;
            }
        }

        private void InitializeComponentEx()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppButton));
            this._btnApplication = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._lblApplication = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            this.SuspendLayout();
            // 
            // btnAppButton
            // 
            this._btnApplication.BackColor = SystemColors.Window;
            this._btnApplication.BackgroundImage = null;
            this._btnApplication.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._btnApplication.Font = TpsFont.Font12b;
            this._btnApplication.Image = null;
            this._btnApplication.Location = new System.Drawing.Point(8, 8);
            this._btnApplication.Size = new System.Drawing.Size(64, 64);
            this._btnApplication.TabIndex = 0;
            this._btnApplication.Text = "";
            this._btnApplication.TextAlign = DRAVEVIO.Robotics.Tps.Windows.Forms.ContentAlignmentDRAVEVIO.MiddleCenter;
            // 
            // lblAppButton
            // 
            this._lblApplication.Font = TpsFont.Font10b;
            this._lblApplication.Location = new System.Drawing.Point(0, 80);
            this._lblApplication.Size = new System.Drawing.Size(80, 18);
            this._lblApplication.TabIndex = 1;
            this._lblApplication.TextAlignment = ContentAlignment.TopCenter;
            this._lblApplication.Title = "";
            // 
            // loadingControl
            // 
            _loadingControl = new AppLoadingControl();
            // Centres the loading control's top-left corner on the icon. The 8,8 location plus
            // 64/2 gives 40,40.
            _loadingControl.Location = new Point(_btnApplication.Location.X + (_btnApplication.Width / 2), _btnApplication.Location.Y + (_btnApplication.Height / 2));
            _loadingControl.SendToBack();
            _loadingControl.Visible = false;
            // 
            // AppButton
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this._lblApplication);
            this.Controls.Add(this._btnApplication);
            this.Controls.Add(_loadingControl);
            this.Font = TpsFont.Font10;
            this.Size = new System.Drawing.Size(80, 98);
            this.ResumeLayout(false);
        }
       
        /// <summary>
        /// Shuts the app down before unhooking the signals. A placeholder has nothing to undo.
        /// </summary>
        public override void Uninstall()
        {
            // If this is a place holder. No further work is needed.
            if (IsPlaceHolder) return;
            
            ShutdownApp();
            ProductionScreen.Instance.CloseAppMenu -= CloseAppMenu;
			
            // Install and Uninstall are expected to be paired, so the handlers are added once and
            // removed once.
            if (_alertSignal != null)
                _alertSignal.Changed -= AlertSignal_Changed;
            if (_errorSignal != null)
                _errorSignal.Changed -= ErrorSignal_Changed;
        }

        /// <summary>
        /// Installs or re-installs the view.
        /// </summary>
        /// <returns>true if successful, false otherwise.</returns>
		public override bool Install(object sender, object data)
        {
            // If this is a place holder. No further work is needed.
            if (IsPlaceHolder) return false;

            // The handle is made here, whatever page is shown, so that Invoke works for the
            // preload and the signal handlers of a button that is not on the panel.
            if (!IsHandleCreated) CreateHandle();

            // Signals are looked up only when a name is configured. Without one, that state stays
            // false and its border is never drawn.
            if (!string.IsNullOrEmpty(_appInfo.AlertSignalName))
                _alertSignal = ProductionScreen.Controller.IOSystem.GetSignal(_appInfo.AlertSignalName);
            if (!string.IsNullOrEmpty(_appInfo.ErrorSignalName))
                _errorSignal = ProductionScreen.Controller.IOSystem.GetSignal(_appInfo.ErrorSignalName);

            ProductionScreen.Instance.CloseAppMenu += CloseAppMenu;

            if (_alertSignal != null)
            {
                _alertSignal.Changed += AlertSignal_Changed;
                // Reads the current value once, so the border is right before the first change
                // event arrives.
                _alertedState = ReadDigitalSignal(_alertSignal);
            }

            if (_errorSignal != null)
            {
                _errorSignal.Changed += ErrorSignal_Changed;
                _errorState = ReadDigitalSignal(_errorSignal);
            }

            return true;
        }

        public override void Deactivate()
        {
        // Application is callled to be deactivated when:
        // 1) Another application becomes visible
        // 2) ProductionScreen loses focus
  
			if (IsPlaceHolder)
				return;

			// Deactivate application if the application is a TPS view
			if (AppActive)
			{
				// An app may implement both activation interfaces, and then both are called.
				ITpsViewActivation activation = _app as ITpsViewActivation;
				if (activation != null)
					activation.Deactivate();
				Taf.Base.ITacActivation tacActivation = _app as Taf.Base.ITacActivation;
				if (tacActivation != null)
					tacActivation.Deactivate();
			}
		}
		
        public override void Activate()
        {
            // Application is called to be activated when:
            // 1) Another application becomes visible
            // 2) ProductionScreen gets focus

            if (IsPlaceHolder)
				return;
			
			// Activate application if it is a TPS view
			if (RunningState && AppActive)
			{
				ITpsViewActivation activation = _app as ITpsViewActivation;
				if (activation != null)
					activation.Activate();
				Taf.Base.ITacActivation tacActivation = _app as Taf.Base.ITacActivation;
				if (tacActivation != null)
					tacActivation.Activate();
			}
		}
		
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                try
                {
                    if (disposing)
                    {
                        // Unsubscribe events
                        base.MouseDown -= AppButton_MouseDown;
                        base.MouseUp -= AppButton_MouseUp;
                        _btnApplication.MouseDown -= AppButton_MouseDown;
                        _btnApplication.MouseUp -= AppButton_MouseUp;
                        _lblApplication.MouseDown -= AppButton_MouseDown;
                        _lblApplication.MouseUp -= AppButton_MouseUp;

                        // dispose allocated objects
                        if (_btnApplication != null)
                        {
                            _btnApplication.Dispose();
                            _btnApplication = null;
                        }
                        // dispose allocated objects
                        if (_lblApplication != null)
                        {
                            _lblApplication.Dispose();
                            _lblApplication = null;
                        }
						if (_image != null)
						{
                            _image.Dispose();
							_image = null;
						}
						if (_alertSignal != null)
						{
                            _alertSignal.Dispose();
							_alertSignal = null;
						}
						if (_errorSignal != null)
						{
                            _errorSignal.Dispose();
							_errorSignal = null;
						}
                        if (_menu != null)
                        {
                            _menu.Click -= Menu_Click;
                            _menu.Dispose();
                            _menu = null;
                        }
						if (_app != null)
						{
							_app.Dispose();
							_app = null;
						}
						if(_appInfo != null)
						{
							_appInfo = null;
						}
						if(_referencedExecutables != null)
						{
							foreach (ReferencedExecutable elem in _referencedExecutables)
							{
								// Every entry shares the same refObject, so the same object may
								// get Dispose more than once here.
								if (elem.refObject != null && elem.refObject is IDisposable)
                    			    (elem.refObject as IDisposable).Dispose();
                				elem.refObject = null;
							}
							_referencedExecutables = null;
						}	
						if (_loadImage != null)
						{
						    _loadImage.Dispose();
						    _loadImage = null;
						}
					    if (_loadingControl != null)
					    {
					        _loadingControl.Dispose();
					        _loadingControl = null;
					    }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
		
        /// <summary>
        /// Handles the Click event of the close menu item.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CloseMenuItem_Clicked(object sender, EventArgs e)
        {
            // Clears only the running flag. The app itself and its registrations are left as they
            // are.
            RunningState = false;
        }

        /// <summary>
        /// Handles the Changed event of the AlertSignal control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalChangedEventArgs"/> instance containing the event data.</param>
        private void AlertSignal_Changed(object sender, SignalChangedEventArgs e)
        {
            SignalState newSignalState = e.NewSignalState;
            // Any nonzero signal value counts as set. ReadDigitalSignal, used at install, treats
            // only exactly 1 as set.
            _alertedState = newSignalState.Value != 0.0f;

            Invalidate();

            // Inform the IndicatorLamp
            AppButtonPanel._this.DispatchStateChange();
        }

        /// <summary>
        /// Handles the Changed event of the ErrorSignal control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalChangedEventArgs"/> instance containing the event data.</param>
        private void ErrorSignal_Changed(object sender, SignalChangedEventArgs e)
        {
            SignalState newSignalState = e.NewSignalState;
            _errorState = newSignalState.Value != 0.0f;
            // Show red button if error
            Invoke(new EventHandler((a,b)=>{
                                           AppButtonPanel parent = AppButtonPanel._this;
                                           if (parent != null) parent.ShowScrollButtons();
                                       }));
            
            Invalidate();

            // Inform the IndicatorLamp
            AppButtonPanel._this.DispatchStateChange();
        }

        /// <summary>
        /// Handles the MouseDown event of the AppButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void AppButton_MouseDown(object sender, MouseEventArgs e)
        {
            OnSelected(EventArgs.Empty);
            OnMouseDownAppButton(e);
        }

        /// <summary>
        /// Handles the MouseUp event of the AppButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void AppButton_MouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUpAppButton(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Borders are picked in priority order: loading first, then error (or the focused
            // running app), then alert, then running. A button that is idle with no signals gets
            // no border.
            if (_isLaunching)
            {
                e.Graphics.DrawImage(_loadBorder,
                                     new Rectangle(0, 0, _loadBorder.Width, _loadBorder.Height),
                                     new Rectangle(0, 0, _loadBorder.Width, _loadBorder.Height), GraphicsUnit.Pixel);
            }
            else if (_errorState || (IsFocused && RunningState))
            {
                // Each border is drawn at its own pixel size from the top-left corner. The
                // fallback blank borders are 80x80, which matches the button size.
                e.Graphics.DrawImage(_errorBorder,
                                     new Rectangle(0, 0, _errorBorder.Width, _errorBorder.Height),
                                     new Rectangle(0, 0, _errorBorder.Width, _errorBorder.Height), GraphicsUnit.Pixel);
            }
            else if (_alertedState)
            {
                e.Graphics.DrawImage(_alertBorder,
                                     new Rectangle(0, 0, _alertBorder.Width, _alertBorder.Height),
                                     new Rectangle(0, 0, _alertBorder.Width, _alertBorder.Height), GraphicsUnit.Pixel);
            }
            else if (RunningState)
            {
                e.Graphics.DrawImage(_normalBorder,
                                     new Rectangle(0, 0, _normalBorder.Width, _normalBorder.Height),
                                     new Rectangle(0, 0, _normalBorder.Width, _normalBorder.Height), GraphicsUnit.Pixel);
            }
            base.OnPaint(e);
        }
        
		internal bool ShowApplication()
		{
            if (IsPlaceHolder) return false; 

			// While the close menu is open, the app is not brought forward and false is returned.
			if (_menu != null)
				return false;
				
            // If program is already running. Make it visible.
			if (_app != null)
			{
				_app.BringToFront();
				return true;
			}
			
			return false;
		}
		
        /// <summary>
        /// Handles application starting.
        /// </summary>
		internal void StartApplication(bool autoStartMode)
		{
			// Check if this is a place holder
			if (IsPlaceHolder)
				return;
					
			// Check if this is a program with items in application cache.
			if (_menu != null)
				return;
            
			// If program is already running. Make it visible.
			if (_app != null)
			{
                _app.BringToFront();
                // Bringing a running app forward also records this button as the visible app. A
                // new start does the same at the end.
                AppButtonPanel.VisibleApp = this;
                return;
			}

            // Set cursor as hourglass
            Cursor.Current = Cursors.WaitCursor;

			try
			{
				// Create the application as a ITpsForm (TpsForm/TpsControl view or TPUForm/TPUControl view) or as a TAC (TPUForm/TPUControl view)
                if (!CreateApp(autoStartMode))
					return;
				// Register application with TPS
                if (!RegisterApp(autoStartMode))
					return;
				// Register Closed event
				((ITpsForm)_app).Closed += App_Closed;
				
				// Add app to client area of ProductionScreen
				ProductionScreen.Instance.Controls.Add(_app);

				// In auto-start mode the app is added to the screen but not brought forward, and
				// not made the visible app, so it loads behind what the user sees.
				if(!autoStartMode)
                    _app.BringToFront();
				
				// Flag program as running
				RunningState = true;
				// Mark button as running
				Invalidate();
                if (!autoStartMode)
				    AppButtonPanel.VisibleApp = this;
			}
			catch
			{
				throw;
			}
			finally
			{
				// Restore cursor
				Cursor.Current = Cursors.Default;
                // A start that made no app (it failed, or the app runs elsewhere) ends the loading
                // look that CreateApp set up.
                if (_app == null && _isLaunching)
                {
                    _isLaunching = false;
                    _btnApplication.Enabled = true;
                    Invalidate();
                }
                // Runs even when create or register fails, so the memory display always reflects
                // the attempt.
                ProductionScreen.Instance.UpdateMemoryStatus();
			}
		}
		
		private bool CreateApp(bool autoStartMode)
		{
			try
			{
				// Load application
				Assembly appAssembly = ProductionScreen.LoadAssembly(_appInfo.AssemblyName);
				// Find reference to type with application
				Type type = appAssembly.GetType(_appInfo.TypeName, false);
				// Dynamically create object from type
				object instance = Activator.CreateInstance(type);
				
				// Check if we have a ITpsForm supporting class (TpsForm/TpsControl or TPUForm/TPUControl)
				if (instance != null && instance is ITpsForm)
				{
                    _app = instance as TpsControl;
				}
				else
				{
					throw new GeneralException("Application is not a ITpsForm.", "AppButton.StartApplication", string.Empty, string.Empty);
				}

                // Preloading in the background needs IProdScrAsync. Auto-start of any other app
                // type is rejected and goes through the failure path below.
                if (autoStartMode &&
                    !(_app is IProdScrAsync))
                {
                    throw new GeneralException("Application is not a IProdAsync.", "AppButton.StartApplication", string.Empty,
                        string.Empty);
                }

                // Disable loading button until app has been preloaded async if async loading
			    if (autoStartMode)
			    {
			        // While launching, the button is disabled and painted with the load border.
			        // PreLoadAsync undoes both once the preload is done, StartApplication when the
			        // start fails.
			        _isLaunching = true;
			        _btnApplication.Enabled = false;
			    }
                    
                // Find various information about the application to be started
				FindReferencedExecutables(instance, _appInfo.AssemblyName, _appInfo.TypeName);
                // Check if application or any of it visisible forms has already been started
                    
				foreach (ReferencedExecutable elem in _referencedExecutables)
				{
					// Check if any application has been startet loaded
					if (ProductionScreen.Instance._tpsProdScrLaunch.IsAppRunning(elem.assembly, elem.type))
					{ 
						// Start found application inorder to force it to become visible and the focus
						try
						{
							ProductionScreen.Instance._tpsProdScrLaunch.ActivateApplication(elem.assembly, elem.type);
						}
						catch(Exception ex)
						{
							ExceptionHandler.HandleException(this, "AppButton.StartApplication", ex);
						}
						finally
						{
						    _app = null;
						}
						return false;
					}
				}
			}
			catch(Exception ex)
			{
                // Any failure while creating the app disposes it and leaves _app null, so the
                // next StartApplication tries again rather than bringing a half-made app forward.
                if (_app != null)
                    _app.Dispose();
                _app = null;

				// The message shows only the last segment of the type name. For example,
				// "Co.App.MainView" shows as "MainView".
				string[] typeParts = _appInfo.TypeName.Split('.');
			  	GTPUMessageBox.Show(null, null,
			  		ProductionScreen.ResourceManager.GetString("PRODSCR_CREATE_APP_FAIL") +
					" '" + typeParts[typeParts.Length - 1] + "'.\r\n\r\nReason: " + ex.Message);
				ExceptionHandler.HandleException(this, "AppButton.StartApplication", ex);
				return false;
			}
			
			return true;
		}
		
		private bool RegisterApp(bool autoStartMode)
		{
			foreach (ReferencedExecutable elem in _referencedExecutables)
			{
				object cookie = null;
				try
				{
					// Start the TPSView in TPSProdScr
					ProductionScreen.Instance._tpsProdScrLaunch.RegisterApp(elem.refObject, elem.assembly, elem.type, out cookie);
				}
				catch(Exception ex)
				{
					// If any registration fails, the entries registered before it are unregistered
					// and the app is disposed.
					foreach (ReferencedExecutable registered in _referencedExecutables)
					{
						if (registered == elem)
							break;
						ProductionScreen.Instance._tpsProdScrLaunch.UnregisterApp(registered.Cookie);
					}
					if (_app != null)
					{
						_app.Dispose();
						_app = null;
					}

					string[] typeParts = _appInfo.TypeName.Split('.');
				    GTPUMessageBox.Show(null, null,
				        ProductionScreen.ResourceManager.GetString("PRODSCR_REGISTER_APP_FAIL") +
                        " '" + typeParts[typeParts.Length - 1] +"'.");
					ExceptionHandler.HandleException(this, "AppButton.StartApplication", ex);
					return false;
				}
				// Each entry keeps its own cookie. ShutdownApp unregisters every entry with the
				// cookie stored here.
				elem.Cookie = cookie;
			}

		    try
		    {
		        if (autoStartMode &&
		            _app != null &&
		            _app is IProdScrAsync)
		        {
		            // The greyscale copy is taken from _image, so the coloured icon is kept for
		            // when preloading ends.
		            _loadImage = new Bitmap(_image);
                    ConvertToGrayscale(_loadImage as Bitmap);
                    _loadingControl.SetBackground(_loadImage);
                    _btnApplication.Image = _loadImage;
		            if (_loadingControl != null)
		            {
		                _loadingControl.Start();
		            }
                    // The preload runs on a thread-pool thread. Install is not called here and
                    // runs later on the UI thread after the preload finishes.
                    ThreadPool.QueueUserWorkItem(PreLoadAsync);
                }
		        else
		        {
		            // The synchronous path installs the app right away. An app may implement both
		            // setup interfaces, and then both Install calls run.
		            if (_app != null && _app is ITpsViewSetup)
		                ((ITpsViewSetup) _app).Install(ProductionScreen.Instance._tpsSite, _appInfo.InData);
		            if (_app != null && _app is Taf.Base.ITacSetup)
		                ((Taf.Base.ITacSetup) _app).Install(ProductionScreen.Instance._tpsSite, _appInfo.InData);
		        }
		    }
		    catch (Exception ex)
		    {
                // Cleanup: the app is unregistered and disposed, so the next start tries again.
                foreach (ReferencedExecutable elem in _referencedExecutables)
                    ProductionScreen.Instance._tpsProdScrLaunch.UnregisterApp(elem.Cookie);
                if (_app != null)
                {
                    _app.Dispose();
                    _app = null;
                }

		        string[] typeParts = _appInfo.TypeName.Split('.');
		        GTPUMessageBox.Show(null, null,
		            ProductionScreen.ResourceManager.GetString("PRODSCR_INSTALL_APP_FAIL") +
		            " '" + typeParts[typeParts.Length - 1] + "'.");
		        ExceptionHandler.HandleException(this, "AppButton.StartApplication", ex);
		        return false;
		    }
		    return true;
		}

        private void PreLoadAsync(object state)
        {
            // Runs on a thread-pool thread. PreloadAsync is called off the UI thread, and
            // everything that touches controls or finishes setup is marshalled back through
            // Invoke. A failure here, or a button disposed meanwhile, is reported rather than
            // ending the program.
            try
            {
                if (_app != null && _app is IProdScrAsync)
                {
                    ((IProdScrAsync)_app).PreloadAsync(ProductionScreen.Instance._tpsSite, _appInfo.InData);
                    // Invoke blocks this worker until the UI thread has run the block. It needs the
                    // control's handle to still exist at that point. The app may have been shut down
                    // meanwhile, and then only the loading look ends.
                    Invoke(new EventHandler((a,b) =>
                                                {
                                                    if (_app is IProdScrAsync)
                                                        ((IProdScrAsync)_app).PreloadAsyncDone(ProductionScreen.Instance._tpsSite, _appInfo.InData);
                                                    if (_app is ITpsViewSetup)
                                                        ((ITpsViewSetup)_app).Install(ProductionScreen.Instance._tpsSite, _appInfo.InData);
                                                    if (_app is Taf.Base.ITacSetup)
                                                        ((Taf.Base.ITacSetup)_app).Install(ProductionScreen.Instance._tpsSite, _appInfo.InData);
                                                    if (_loadingControl != null)
                                                    {
                                                        _loadingControl.Stop();
                                                    }
                                                    // Clearing _isLaunching and restoring the coloured
                                                    // image and the enabled state ends the loading look
                                                    // that CreateApp and RegisterApp set up.
                                                    _isLaunching = false;
                                                    _btnApplication.Image = _image;
                                                    _btnApplication.Enabled = true;
                                                    Invalidate();
                                                }));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(this, "AppButton.PreLoadAsync", ex);
            }
        }
		
		#region Shutdown
		internal void ShutdownApp()
		{
            // If this is a place holder then return
            if (IsPlaceHolder)
                return;
			
			// Close any running application
			if (_app != null)
			{
				try
				{
                    // Focus is released before Uninstall so that the attention service does not
                    // keep holding a control that is about to be disposed.
                    if (ProductionScreen.Instance._attention != null)
                        ProductionScreen.Instance._attention.ReleaseFocus(_app);
					// Uninstall TpsView or TAC
					if (_app is ITpsViewSetup)
					    ((ITpsViewSetup)_app).Uninstall();
					if (_app is Taf.Base.ITacSetup)
					    ((Taf.Base.ITacSetup)_app).Uninstall();
				}
				catch(Exception ex)
				{
					ExceptionHandler.HandleException(this, "AppButton.ShutdownApplication", ex);
				}

                // Dispose resources
                _app.Dispose();
                _app = null;
					
				// Unregister application
                foreach (ReferencedExecutable elem in _referencedExecutables)
                {
	                try
					{
                        // Unregister with the TPS ProductionScreen Launch service
						ProductionScreen.Instance._tpsProdScrLaunch.UnregisterApp(elem.Cookie);
					}
					catch(Exception ex)
					{
						ExceptionHandler.HandleException(this, "AppButton.ShutdownApplication", ex);
					}
				}
			}

			// Clear running marks
			RunningState = false;
			Invalidate();

            // Update memory status display
			ProductionScreen.Instance.UpdateMemoryStatus();
		}
		#endregion

		#region Application overflow menu
		internal void ShowMenu()
		{
			// Check if this is a place holder
			if (IsPlaceHolder)
				return;
				
			// No need for a menu if application is not running
			if (_app == null)
				return;
				
			if (_menu != null)
				return;
				
			_menu = new AppButtonMenu();
			_menu.Click += Menu_Click;

			// Create menu above the application
			Point pos = new Point();
			Point btnPos = base.Location;
			// Centres the menu horizontally over the button, then lifts it above the panel by its
			// height less 40 pixels.
			pos.X = btnPos.X - ((_menu.Width - Width) / 2);
            pos.Y = Parent.Location.Y - _menu.Height + 40;
		    _menu.Location = pos;

            // The menu is added to the top-level control so that it can draw outside the button
            // panel.
            base.TopLevelControl.Controls.Add(_menu);

		    _menu.BringToFront();
			_menu.Enabled = true;
		}
		
		private List<ReferencedExecutable> FindReferencedExecutables(object obj, string assembly, string type)
		{
			// The list is built only once per button. On later starts it is reused, so the
			// attribute scan and its assembly loads are not repeated.
			if (_referencedExecutables != null)
			{
			    int count = 0;
			    foreach (ReferencedExecutable elem in _referencedExecutables)
			    {
                    // We will dispose only the first referenced executable because all other executables
			        // has the same refObject.
                    if (count++ == 0 && elem.refObject is IDisposable)
			            ((IDisposable)elem.refObject).Dispose();
			        elem.refObject = obj;
			    }
				return _referencedExecutables;
			}

		    _referencedExecutables = new List<ReferencedExecutable>();
			try
			{
                List<object> attributes = new List<object>();

                // Load the main assembly
                Assembly asm = ProductionScreen.LoadAssembly(assembly);
                // Get all attributes of the assembly
			    if (asm != null)
			    {
                    foreach (object element in asm.GetCustomAttributes(true))
			            attributes.Add(element);
			    
                    // Load the specified type
                    Type t = asm.GetType(type, false);
			        
                    if (t != null)
                    {
                        // Get all attributes of the type
                        foreach (object element in t.GetCustomAttributes(true))
                            attributes.Add(element);
                    }
			    }
			
                // Scan all attributes to find other main TPS related assemblies
                foreach (object attr in attributes)
				{
					if (attr is TpsViewAttribute)
					{
						TpsViewAttribute tpsView = attr as TpsViewAttribute;
                        // Only TPS views marked Main are registered. Other TPS views of the same
                        // assembly are not tracked.
                        if (tpsView != null && tpsView.TpsViewType == TpsViewType.Main)
                        {
							_referencedExecutables.Add(new ReferencedExecutable(obj, ExecutableType.TpsView, assembly, type, tpsView));
                        
							// Load the gtpu windows assembly generated by the teach pendant resource generator tool
						    // Derives the companion assembly name from the main one by swapping
						    // the extension. For example, "App.dll" becomes "App.gtpu.dll".
						    string gtpuAssembly = System.IO.Path.ChangeExtension(assembly, "gtpu.dll");
                            asm = ProductionScreen.LoadAssembly(gtpuAssembly);
							if (asm != null)
							{
							    int pos = type.LastIndexOf('.');
							    // Only the last segment of the type name is kept, placed under a
							    // fixed namespace. For example, "Co.App.MainView" becomes
							    // "DRAVEVIO.Robotics.SDK.Views.MainView".
							    string gtpuType = "DRAVEVIO.Robotics.SDK.Views." + type.Substring(pos + 1);
								_referencedExecutables.Add(new ReferencedExecutable(
                                    obj,
								    ExecutableType.TpsView,
								    gtpuAssembly,
								    gtpuType,
								    tpsView));
							}
						}
                    }
                    if (attr is Taf.Base.TacAttribute)
                    {
                        Taf.Base.TacAttribute tac = attr as Taf.Base.TacAttribute;
                        if (tac != null && tac.ContainerType == Taf.Base.TacContainerType.FormHidden)
                        {
                            _referencedExecutables.Add(new ReferencedExecutable(obj, ExecutableType.Tac, assembly, type, tac));
                        }
                    }
                    if (attr is ProdScreenAttribute)
                    {
                        ProdScreenAttribute mgr = attr as ProdScreenAttribute;
                        Assembly blocked = ProductionScreen.LoadAssembly(mgr.BlockedAssembly);
                        foreach (Type blockedType in blocked.GetTypes())
                        {
                            object[] tacs = blockedType.GetCustomAttributes(typeof(Taf.Base.TacAttribute), false);
                            foreach (object o in tacs)
                            {
                                _referencedExecutables.Add(new ReferencedExecutable(obj, ExecutableType.Blocked, mgr.BlockedAssembly, blockedType.FullName, o));
                                // Only the first TacAttribute of each blocked type is recorded, so
                                // each type gets at most one Blocked entry.
                                break;
                            }
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(this, "AppButton.FindReferencedExecutables", ex);
				// A failed scan is not kept: this start fails and the next one scans again.
				_referencedExecutables = null;
				throw;
			}
			return _referencedExecutables;
		}

		private bool ReadDigitalSignal(Signal signal)
		{
			if (signal == null)
				return false;
			
			// A cast that throws if the configured signal is not digital.
			DigitalSignal di = (DigitalSignal)signal;
			int value = di.Get();
			
			return (value == 1);
		}

        private void ConvertToGrayscale(Bitmap bitmap)
        {
            // The bitmap is locked as 24bpp RGB whatever its stored format, so the byte layout
            // below is fixed. It must be unlocked after the copy back, or the bitmap stays locked.
            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            IntPtr pixelStartAddress = data.Scan0;
            // Each row is Stride bytes: three bytes per pixel, padded to a multiple of four. For
            // example, a 64x64 icon gives 192*64 = 12288 bytes.
            int byteCount = data.Stride * bitmap.Height;
            byte[] bytes = new Byte[byteCount];

            // This copies the data for actual manipulation since you can't perform the below in an unmanaged region
            Marshal.Copy(pixelStartAddress, bytes, 0, byteCount);

            // Walks the Width*3 pixel bytes of each row and steps over the row's padding. Each
            // pixel is stored B,G,R.
            for (var row = 0; row < bitmap.Height; row++)
            for (var i = row * data.Stride; i < row * data.Stride + bitmap.Width * 3; i = i + 3)
            {
                var b = bytes[i];
                var g = bytes[i+1];
                var r = bytes[i+2];
                // Pixels that are exactly blue 255, green 0, red 255 are left unchanged, so that
                // colour stays in colour on the greyed icon. Every other pixel becomes its
                // luminance.
                if (b != 255 || g != 0 || r != 255)
                {
                    // Uses weights that sum to 1.0, so the result always fits in a byte. For
                    // example r=200, g=100, b=50 gives 59.8 + 58.7 + 5.7 = 124.2, stored as 124.
                    byte luminance = (byte)((0.299 * r) + (0.587 * g) + (0.114 * b));
                    bytes[i] = luminance;
                    bytes[i+1] = luminance;
                    bytes[i+2] = luminance;
                }
            }
            // Copies the data back where it needs to be
            Marshal.Copy(bytes, 0, pixelStartAddress, byteCount);
            bitmap.UnlockBits(data);
        }

        /// <summary>
        /// Handles the Click event of the Menu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Menu_Click(object sender, EventArgs e)
		{
			// Shuts the app down before removing the menu, so ShowApplication and StartApplication
			// stay blocked until shutdown is done.
			ShutdownApp();
			CloseAppMenu(sender, e);
		}

        /// <summary>
        /// Closes the app menu.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		private void CloseAppMenu(object sender, EventArgs e)
		{
			// Close the application overflow menu
			if (_menu != null)
			{
				// Detaching the menu from its parent first removes it from the top-level control
				// before it is disposed.
				_menu.Parent = null;
			    _menu.Click -= Menu_Click;
				_menu.Dispose();
				_menu = null;
			}
		}
		#endregion
		
        /// <summary>
        /// Handles the Closed event of the App control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void App_Closed(object sender, EventArgs e)
		{
            // Cleanup after the application 
			if (_app != null)
			{
				// Disposes the app and unregisters its cookies, so it can be started again.
				_app.Dispose();
				_app = null;
				foreach (ReferencedExecutable elem in _referencedExecutables)
					ProductionScreen.Instance._tpsProdScrLaunch.UnregisterApp(elem.Cookie);
			}
			
			RunningState = false;
			Invalidate();
		}
        #endregion
    }
}
