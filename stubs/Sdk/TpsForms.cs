// Stand-in for the pendant SDK's Windows Forms library: the pendant's controls, fonts and its
// non-modal message box, built on System.Windows.Forms.
namespace DRAVEVIO.Robotics.Tps.Windows.Forms {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The base of the pendant's controls.
    /// </summary>
    public class TpsControl : UserControl {
        private bool _isEventEnabled = true;

        public bool IsEventEnabled {
            get { return _isEventEnabled; }
            set { _isEventEnabled = value; }
        }
    }

    public interface ITpsForm {
        event EventHandler Closed;
    }

    /// <summary>
    /// A view that is shown on top of a parent control and closed again.
    /// </summary>
    public class TpsForm : TpsControl, ITpsForm {
        private bool _titleBarVisible = true;

        public event EventHandler Closed;

        public bool TitleBarVisible {
            get { return _titleBarVisible; }
            set { _titleBarVisible = value; }
        }

        public void ShowMe(Control parent) {
            if (parent != null) {
                parent.Controls.Add(this);
            }
            Show();
            BringToFront();
        }

        public void CloseMe() {
            if (Parent != null) {
                Parent.Controls.Remove(this);
            }
            if (Closed != null) {
                Closed(this, EventArgs.Empty);
            }
        }
    }

    public class TpsLabel : Label {
        public string Title {
            get { return Text; }
            set { Text = value; }
        }

        public ContentAlignment TextAlignment {
            get { return TextAlign; }
            set { TextAlign = value; }
        }
    }

    public enum ContentAlignmentDRAVEVIO {
        TopLeft,
        MiddleCenter
    }

    public class Button : System.Windows.Forms.Button {
        private bool _allowMultipleStates = true;

        public Button() {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
        }

        public BorderStyle BorderStyle {
            get { return FlatAppearance.BorderSize == 0 ? BorderStyle.None : BorderStyle.FixedSingle; }
            set { FlatAppearance.BorderSize = value == BorderStyle.None ? 0 : 1; }
        }

        public new ContentAlignmentDRAVEVIO TextAlign {
            get { return base.TextAlign == ContentAlignment.TopLeft ? ContentAlignmentDRAVEVIO.TopLeft : ContentAlignmentDRAVEVIO.MiddleCenter; }
            set { base.TextAlign = value == ContentAlignmentDRAVEVIO.TopLeft ? ContentAlignment.TopLeft : ContentAlignment.MiddleCenter; }
        }

        public bool AllowMultipleStates {
            get { return _allowMultipleStates; }
            set { _allowMultipleStates = value; }
        }
    }

    public class PictureBox : System.Windows.Forms.PictureBox {
    }

    public static class TpsFont {
        public static readonly Font Font8 = new Font(FontFamily.GenericSansSerif, 8f);
        public static readonly Font Font10 = new Font(FontFamily.GenericSansSerif, 10f);
        public static readonly Font Font10b = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
        public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
        public static readonly Font Font20b = new Font(FontFamily.GenericSansSerif, 20f, FontStyle.Bold);
    }

    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    public class MessageBoxEventArgs : EventArgs {
        private DialogResult _dialogResult;

        internal MessageBoxEventArgs(DialogResult result) {
            _dialogResult = result;
        }

        public DialogResult DialogResult {
            get { return _dialogResult; }
        }
    }

    /// <summary>
    /// The pendant's message box. It is not modal: Show puts the text and its buttons on top of the
    /// window and returns; a pressed button closes the box and calls the handler.
    /// </summary>
    public class GTPUMessageBox : Panel {
        /// <summary>
        /// The boxes that are shown now, oldest first.
        /// </summary>
        public static readonly List<GTPUMessageBox> Open = new List<GTPUMessageBox>();

        private MessageBoxEventHandler _handler;

        private GTPUMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxEventHandler handler) {
            _handler = handler;
            Text = text;
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = Color.WhiteSmoke;
            Size = new Size(420, 200);
            Label label = new Label();
            label.Text = string.IsNullOrEmpty(caption) ? text : caption + "\n\n" + text;
            label.Location = new Point(10, 10);
            label.Size = new Size(400, 140);
            Controls.Add(label);
            DialogResult[] results = buttons == MessageBoxButtons.YesNo
                ? new DialogResult[] { DialogResult.Yes, DialogResult.No }
                : new DialogResult[] { DialogResult.OK };
            for (int i = 0; i < results.Length; i++) {
                System.Windows.Forms.Button button = new System.Windows.Forms.Button();
                button.Text = results[i].ToString();
                button.DialogResult = results[i];
                button.Location = new Point(Width - 100 * (results.Length - i), 160);
                button.Size = new Size(90, 30);
                button.Click += Button_Click;
                Controls.Add(button);
            }
        }

        public static void Show(Control parent, MessageBoxEventHandler handler, string text) {
            Show(parent, handler, text, string.Empty, MessageBoxIcon.None, MessageBoxButtons.OK);
        }

        public static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons) {
            Console.Error.WriteLine("Message: " + text);
            GTPUMessageBox box = new GTPUMessageBox(text, caption, buttons, handler);
            Control host = parent != null ? (Control)parent.FindForm() ?? parent : null;
            if (host == null && Application.OpenForms.Count > 0) {
                host = Application.OpenForms[Application.OpenForms.Count - 1];
            }
            if (host != null) {
                box.PlaceOn(host);
            }
            Open.Add(box);
        }

        /// <summary>
        /// Puts the boxes that were shown before any window was open on the window, centred.
        /// </summary>
        public static void PlaceOpenBoxesOn(Control host) {
            foreach (GTPUMessageBox box in Open) {
                if (box.Parent == null) {
                    box.PlaceOn(host);
                }
            }
        }

        private void PlaceOn(Control host) {
            Location = new Point(Math.Max(0, (host.ClientSize.Width - Width) / 2), Math.Max(0, (host.ClientSize.Height - Height) / 2));
            host.Controls.Add(this);
            BringToFront();
        }

        private void Button_Click(object sender, EventArgs e) {
            Open.Remove(this);
            if (Parent != null) {
                Parent.Controls.Remove(this);
            }
            if (_handler != null) {
                _handler(this, new MessageBoxEventArgs(((System.Windows.Forms.Button)sender).DialogResult));
            }
            Dispose();
        }
    }
}

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms {
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    /// <summary>
    /// Stand-in for the screen maker's runtime: the base of its widgets.
    /// </summary>
    public class WidgetForm : TpsControl {
    }
}
