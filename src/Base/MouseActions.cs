namespace DRAVEVIO.Robotics.ProductionScreen.Base {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    internal delegate void MouseActionSwipeHandler(object sender, MouseActionSwipeEventArgs e);
    internal delegate void MouseActionTapAndHoldHandler(object sender, EventArgs e);
    internal delegate void MouseActionClickHandler(object sender, MouseEventArgs e);
    internal delegate void MouseActionDoubleClickHandler(object sender, MouseEventArgs e);

    /// <summary>
    /// How a touch is pressed or released. TapAndHold and WidgetDown presses raise a hold,
    /// ControlDown presses can end as a click; WidgetDown adds to the press ControlDown began.
    /// </summary>
    internal enum MouseActionType {
        TapAndHold,
        Click,
        Swipe,
        FormDown,
        ControlDown,
        WidgetDown,
        ControlUp
    }

    internal class MouseActionSwipeEventArgs : EventArgs {
        private Point _delta;

        internal MouseActionSwipeEventArgs(Point delta) {
            _delta = delta;
        }

        /// <summary>
        /// The end of the swipe less its start.
        /// </summary>
        internal Point Delta {
            get { return _delta; }
        }
    }

    /// <summary>
    /// Recognises the gestures of one touch at a time: a hold, a swipe, a click and a double tap.
    /// </summary>
    internal class MouseActions : IDisposable {
        /// <summary>
        /// A release farther than this, in pixels, from its press is a swipe.
        /// </summary>
        internal const int SwipeTolerance = 50;
        private const int DEFAULT_HOLD_TIME = 1000;
        private const int DEFAULT_DOUBLE_TAP_TIME = 500;
        private const int DEFAULT_TAP_TOLERANCE = 10;

        private Timer _holdTimer;
        private int _doubleTapTime;
        private int _tapTolerance;
        private object _downSender;
        private Point _downPoint;
        private bool _controlDown;
        private bool _held;
        private object _lastTapSender;
        private Point _lastTapPoint;
        private DateTime _lastTapTime;

        internal event MouseActionSwipeHandler MouseActionSwipe;
        internal event MouseActionTapAndHoldHandler MouseActionTapAndHold;
        internal event MouseActionClickHandler MouseActionClick;
        internal event MouseActionDoubleClickHandler MouseActionDoubleClick;

        /// <summary>
        /// Times in ms and the tap tolerance in pixels; -1 takes the default.
        /// </summary>
        internal MouseActions(int holdTime, int doubleTapTime, int tapTolerance) {
            _holdTimer = new Timer();
            _holdTimer.Interval = holdTime < 0 ? DEFAULT_HOLD_TIME : holdTime;
            _holdTimer.Tick += new EventHandler(HoldTimer_Tick);
            _doubleTapTime = doubleTapTime < 0 ? DEFAULT_DOUBLE_TAP_TIME : doubleTapTime;
            _tapTolerance = tapTolerance < 0 ? DEFAULT_TAP_TOLERANCE : tapTolerance;
        }

        public void Dispose() {
            if (_holdTimer != null) {
                _holdTimer.Dispose();
                _holdTimer = null;
            }
        }

        internal void MouseDown(MouseActionType type, object sender, MouseEventArgs e) {
            if (type != MouseActionType.WidgetDown) {
                _downSender = sender;
                _downPoint = e.Location;
                _held = false;
                _controlDown = type == MouseActionType.ControlDown;
            }
            _holdTimer.Stop();
            if (type == MouseActionType.TapAndHold || type == MouseActionType.WidgetDown) {
                _holdTimer.Start();
            }
        }

        /// <summary>
        /// Ends the touch as the given action: true when it was one, and its event was raised.
        /// Click and ControlUp: a tap of a ControlDown press. Swipe: a move wider than
        /// SwipeTolerance. TapAndHold: the hold was raised. Other types: as MouseUp(sender, e).
        /// </summary>
        internal bool MouseUp(MouseActionType type, object sender, MouseEventArgs e) {
            _holdTimer.Stop();
            Point delta = new Point(e.X - _downPoint.X, e.Y - _downPoint.Y);
            switch (type) {
                case MouseActionType.Click:
                case MouseActionType.ControlUp:
                    if (!_controlDown || _held || !IsTap(delta)) {
                        return false;
                    }
                    _controlDown = false;
                    if (MouseActionClick != null) {
                        MouseActionClick(sender, e);
                    }
                    return true;
                case MouseActionType.Swipe:
                    if (Math.Abs(delta.X) <= SwipeTolerance) {
                        return false;
                    }
                    if (MouseActionSwipe != null) {
                        MouseActionSwipe(sender, new MouseActionSwipeEventArgs(delta));
                    }
                    return true;
                case MouseActionType.TapAndHold:
                    return _held;
                default:
                    return MouseUp(sender, e);
            }
        }

        /// <summary>
        /// Ends a touch on a page: a swipe, or a tap that is the second of two quick taps on the
        /// same control raises a double click.
        /// </summary>
        internal bool MouseUp(object sender, MouseEventArgs e) {
            if (MouseUp(MouseActionType.Swipe, sender, e) || _held || !IsTap(new Point(e.X - _downPoint.X, e.Y - _downPoint.Y))) {
                return false;
            }
            DateTime now = DateTime.Now;
            if (sender == _lastTapSender && (now - _lastTapTime).TotalMilliseconds <= _doubleTapTime &&
                IsTap(new Point(e.X - _lastTapPoint.X, e.Y - _lastTapPoint.Y))) {
                _lastTapSender = null;
                if (MouseActionDoubleClick != null) {
                    MouseActionDoubleClick(sender, e);
                }
                return true;
            }
            _lastTapSender = sender;
            _lastTapPoint = e.Location;
            _lastTapTime = now;
            return false;
        }

        private bool IsTap(Point delta) {
            return Math.Abs(delta.X) <= _tapTolerance && Math.Abs(delta.Y) <= _tapTolerance;
        }

        private void HoldTimer_Tick(object sender, EventArgs e) {
            _holdTimer.Stop();
            _held = true;
            if (MouseActionTapAndHold != null) {
                MouseActionTapAndHold(_downSender, EventArgs.Empty);
            }
        }
    }
}
