/*
 * Declares the screen's event delegates, the abstract base that its parts derive from, and the
 * event argument types that those delegates carry. ControlBase leaves setup, teardown and
 * activation to each subclass through four abstract methods, and raises its Selected event through
 * OnSelected. Each args class stores its constructor values in private fields that are set once.
 */
namespace DRAVEVIO.Robotics.ProductionScreen.Base {
    using System;
    using System.Drawing;

    using DRAVEVIO.Robotics.Tps.Taf;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    #region Delegates BEGIN
    internal delegate void SelectedHandler(object sender, EventArgs e);
    internal delegate void CloseAppMenuHandler(object sender, EventArgs e);
    internal delegate void ButtonStateChangedHandler(object sender, ButtonStateEventArgs e);
    internal delegate void WidgetPageSelectedHandler(object sender, WidgetPageSelectedEventArgs e);
    internal delegate void WidgetSelectedHandler(object sender, WidgetSelectedEventArgs e);
    internal delegate void WidgetMovedHandler(object sender, WidgetMovedEventArgs e);
    internal delegate void WidgetPanelDoubelClickHandler(object sender, WidgetPanelEventArgs e);
    #endregion Delegates END

    /// <summary>
    /// The base of the screen's parts: each is installed, activated, deactivated and uninstalled
    /// by its owner, and reports a touch as Selected.
    /// </summary>
    internal abstract class ControlBase : TpsControl, ITpsViewSetup, ITpsViewActivation {
        /// <summary>
        /// Subscribers receive the control itself as the sender.
        /// </summary>
        internal event SelectedHandler Selected;

        public abstract bool Install(object sender, object data);

        public abstract void Uninstall();

        public abstract void Activate();

        public abstract void Deactivate();

        /// <summary>
        /// Subclasses call this to raise Selected with themselves as the sender. The null check
        /// skips the call when no handler is attached; without it, raising the event would throw a
        /// NullReferenceException.
        /// </summary>
        protected virtual void OnSelected(EventArgs e) {
            if (Selected != null) {
                Selected(this, e);
            }
        }
    }

    #region Event args BEGIN
    /// <summary>
    /// The worst state of the app buttons.
    /// </summary>
    internal class ButtonStateEventArgs : EventArgs {
        private bool _error;
        private bool _alert;
        private bool _focused;

        /// <summary>
        /// The three flags are set only here and never change afterwards, so AllOK gives the same
        /// answer for the object's whole life.
        /// </summary>
        internal ButtonStateEventArgs(bool error, bool alert, bool focused) {
            _error = error;
            _alert = alert;
            _focused = focused;
        }

        /// <summary>
        /// No button is in error, in alert or focused.
        /// </summary>
        internal bool AllOK {
            // AllOK is true only when all three flags are false. For example, error false, alert
            // true and focused false gives false.
            get { return !_error && !_alert && !_focused; }
        }
    }

    internal class WidgetPageSelectedEventArgs : EventArgs {
        private int _pageNumber;

        internal WidgetPageSelectedEventArgs(int pageNumber) {
            _pageNumber = pageNumber;
        }

        internal int PageNumber {
            get { return _pageNumber; }
        }
    }

    internal class WidgetSelectedEventArgs : EventArgs {
        private WidgetInfo _widget;

        internal WidgetSelectedEventArgs(WidgetInfo widget) {
            _widget = widget;
        }

        internal WidgetInfo Widget {
            get { return _widget; }
        }
    }

    internal class WidgetMovedEventArgs : EventArgs {
        private WidgetInfo _widget;
        private Point _position;

        internal WidgetMovedEventArgs(WidgetInfo widget, Point position) {
            _widget = widget;
            _position = position;
        }

        internal WidgetInfo Widget {
            get { return _widget; }
        }
    }

    internal class WidgetPanelEventArgs : EventArgs {
        private Point _widgetCoordinates;

        internal WidgetPanelEventArgs(Point widgetCoordinates) {
            _widgetCoordinates = widgetCoordinates;
        }

        internal Point WidgetCoordinates {
            get { return _widgetCoordinates; }
        }
    }
    #endregion Event args END
}
