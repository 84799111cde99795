/*
 * Simulates pointer input by calling a control's own protected mouse handlers with a left button
 * at a given point, so the tests reach the same code a real touch would without a real pointer.
 * Tap, Swipe and Hold are built from a Down and an Up.
 */
namespace DRAVEVIO.Robotics.ProductionScreen.Tests {
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Touches a control as the pointer does: its own mouse events.
    /// </summary>
    internal static class Touch {
        internal static void Down(Control control, int x = 10, int y = 10) {
            Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        internal static void Up(Control control, int x = 10, int y = 10) {
            Raise(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        internal static void Tap(Control control, int x = 10, int y = 10) {
            Down(control, x, y);
            Up(control, x, y);
        }

        internal static void Swipe(Control control, int fromX, int toX, int y = 10) {
            Down(control, fromX, y);
            Up(control, toX, y);
        }

        /// <summary>
        /// Pumps between down and up so timers that detect a long press can fire.
        /// </summary>
        internal static void Hold(Host host, Control control, int ms, int x = 10, int y = 10) {
            Down(control, x, y);
            host.Pump(ms);
            Up(control, x, y);
        }

        /// <summary>
        /// Reflection is needed because OnMouseDown and OnMouseUp are protected.
        /// </summary>
        private static void Raise(Control control, string method, object args) {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }
    }
}
