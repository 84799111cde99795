namespace DRAVEVIO.Robotics.ProductionScreen.Base {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using DRAVEVIO.Robotics.Controllers;
    using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
    using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;

    /// <summary>
    /// The base of the screen maker's widgets: a widget of the grid whose properties show the
    /// controller's signals and RAPID data that its ControllerBindings name.
    /// </summary>
    public class WidgetScreenForm : WidgetForm, IWidgetForm {
        private List<IDisposable> _controllerData = new List<IDisposable>();

        #region IWidgetForm Members BEGIN
        /// <summary>
        /// The cells that the widget covers.
        /// </summary>
        public virtual Size WidgetSize {
            get {
                return new Size(Math.Max(1, (Width + ProductionScreenSettings.WidgetCellWidth - 1) / ProductionScreenSettings.WidgetCellWidth),
                    Math.Max(1, (Height + ProductionScreenSettings.WidgetCellHeight - 1) / ProductionScreenSettings.WidgetCellHeight));
            }
        }

        public Point ScreenOffset {
            get { return Point.Empty; }
        }

        public Point ScreenLocation {
            get { return Location; }
        }

        public Size ScreenSize {
            get { return Size; }
        }
        #endregion IWidgetForm Members END

        /// <summary>
        /// (Re)binds each named property to its signal or RAPID data through DataBindings; throws
        /// WidgetBindingException for an empty or unknown name.
        /// </summary>
        internal void SetupBindings(List<ControllerBinding> bindings) {
            ReleaseBindings();
            foreach (ControllerBinding binding in bindings) {
                ControllerValue value = new ControllerValue(this);
                if (binding.DataType == ControllerDataType.Signal) {
                    Signal signal = string.IsNullOrEmpty(binding.DataName) ? null : ProductionScreen.Controller.IOSystem.GetSignal(binding.DataName);
                    if (signal == null) {
                        throw new WidgetBindingException(string.IsNullOrEmpty(binding.DataName) ?
                            WidgetBindingException.ErrorCodes.MissingSignalName : WidgetBindingException.ErrorCodes.IllegalSignalName, binding.DataName);
                    }
                    value.Read = delegate { return signal.Value; };
                    signal.Changed += delegate { value.OnChanged(); };
                    _controllerData.Add(signal);
                } else {
                    RapidData data = string.IsNullOrEmpty(binding.DataName) ? null : ProductionScreen.Controller.GetRapidData(binding.DataName);
                    if (data == null) {
                        throw new WidgetBindingException(string.IsNullOrEmpty(binding.DataName) ?
                            WidgetBindingException.ErrorCodes.MissingRapidDataName : WidgetBindingException.ErrorCodes.IllegalRapidDataName, binding.DataName);
                    }
                    value.Read = delegate { return data.Value; };
                    data.ValueChanged += delegate { value.OnChanged(); };
                    _controllerData.Add(data);
                }
                DataBindings.Add(new Binding(binding.Property, value, "Value", true, DataSourceUpdateMode.Never));
            }
        }

        private void ReleaseBindings() {
            DataBindings.Clear();
            _controllerData.ForEach(delegate(IDisposable data) { data.Dispose(); });
            _controllerData.Clear();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                ReleaseBindings();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The value of one signal or RAPID data as a binding source (ValueChanged tells the binding
        /// of a change); a change from another thread reaches the widget on its own thread.
        /// </summary>
        private class ControllerValue {
            private Control _owner;

            internal ControllerValue(Control owner) {
                _owner = owner;
            }

            public event EventHandler ValueChanged;

            internal Func<object> Read { get; set; }

            public object Value {
                get { return Read(); }
            }

            internal void OnChanged() {
                if (_owner.InvokeRequired) {
                    if (_owner.IsHandleCreated) {
                        _owner.BeginInvoke(new MethodInvoker(OnChanged));
                    }
                } else if (ValueChanged != null) {
                    ValueChanged(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// A widget binding that names no signal or RAPID data, or one that the controller lacks.
    /// </summary>
    public class WidgetBindingException : Exception {
        public enum ErrorCodes {
            MissingSignalName,
            IllegalSignalName,
            MissingRapidDataName,
            IllegalRapidDataName
        }

        private ErrorCodes _errorCode;
        private string _dataName;

        public WidgetBindingException(ErrorCodes errorCode, string dataName)
            : base(string.Format("{0}: '{1}'", errorCode, dataName)) {
            _errorCode = errorCode;
            _dataName = dataName;
        }

        public ErrorCodes ErrorCode {
            get { return _errorCode; }
        }

        public string DataName {
            get { return _dataName; }
        }
    }
}
