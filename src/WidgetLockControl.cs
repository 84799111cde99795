/*
 * Shows a small lock image that blinks for a fixed number of phases near a corner of a widget form
 * and then hides itself. Start positions the control at the form's bottom-right corner, makes it
 * visible and starts a timer. Each tick advances a phase counter, picks the length of the next
 * phase and repaints, and when the counter reaches LockBlinks, Stop hides the control and resets
 * the state. Painting alternates between the normal and inverted lock image by the counter's
 * parity, and the counter and active flag are the state shared by the timer, Start, Stop and
 * OnPaint.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.ProductionScreen
{
    /// <summary>
    /// Implements a user control for drawing a blinking lock image.
    /// </summary>
    public class WidgetLockControl : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl
    {
        #region Constants
        /// <summary>
        /// The width for the lock image.
        /// </summary>
        private const int IMAGE_WIDTH = 18;

        /// <summary>
        /// The height for the lock image.
        /// </summary>
        private const int IMAGE_HEIGHT = 21;

        private const int BORDER_THICKNESS = 4;
        #endregion
        #region Fields
        /// <summary>
        /// Red border around the control.
        /// </summary>
        private readonly Color BORDER_COLOR = Color.Red;

        /// <summary>
        /// A Windows Forms timer, so ticks and the repaints they request run on the UI thread.
        /// </summary>
        private Timer _tmrLocked;

        /// <summary>
        /// Phase number since Start; even phases show the normal image, odd phases the inverted
        /// one.
        /// </summary>
        private int _lockedCtr;

        /// <summary>
        /// Set by Start and cleared by Stop; OnPaint draws nothing while it is false.
        /// </summary>
        private bool _lockActive;

        private Image _lockImage;

        private Image _lockImageInverted;

        private int _lockBlinks;

        private int _timeLockOn;

        private int _timeLockOff;
        #endregion

        #region Properties
        /// <summary>
        /// Number of timer ticks after which the blinking stops; with the default 9 the images show
        /// for phases 0 to 8.
        /// </summary>
        internal int LockBlinks
        {
            get { return _lockBlinks; }
            set { _lockBlinks = value; }
        }

        /// <summary>
        /// Length in milliseconds of each normal-image phase, while TimeLockOff gives the length of
        /// each inverted-image phase.
        /// </summary>
        internal int TimeLockOn
        {
            get { return _timeLockOn; }
            set { _timeLockOn = value; }
        }

        internal int TimeLockOff
        {
            get { return _timeLockOff; }
            set { _timeLockOff = value; }
        }
        #endregion
        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the WidgetLockControl class.
        /// </summary>
        public WidgetLockControl()
        {
            TpsResourceManager resourceManager = new TpsResourceManager();
            _lockImage = resourceManager.GetImage("GapLock.png");
            _lockImageInverted = resourceManager.GetImage("GapLockInverted.png");

            LockBlinks = 9;
            TimeLockOn = 300;
            TimeLockOff = 300;
            _tmrLocked = new Timer();
            _tmrLocked.Interval = TimeLockOn;
            _tmrLocked.Tick += new EventHandler(TmrLocked_Tick);

            // The control starts hidden, and only Start shows it.
            InitializeComponentEx();
        }

        protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				try
				{
					if (disposing && (_tmrLocked != null))
					{
						_tmrLocked.Dispose();
						_tmrLocked = null;
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
        #endregion

        #region Methods
        /// <summary>
        /// Initialize the component.
        /// </summary>
        private void InitializeComponentEx()
        {
            SuspendLayout();

            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = Color.White;
            Size = new Size(IMAGE_WIDTH, IMAGE_HEIGHT);
            Enabled = true;
            SendToBack();
            Visible = false;

            ResumeLayout(false);
        }

        private void TmrLocked_Tick(object sender, EventArgs e)
        {
            // The interval chosen here is the length of the phase now beginning: after the first
            // tick the counter is 1 and the inverted image shows for TimeLockOff, then at 2 the
            // normal image shows for TimeLockOn. With the defaults the ninth tick calls Stop, so
            // the lock shows for nine 300 ms phases, about 2.7 seconds.
            _lockedCtr++;
            if ((_lockedCtr % 2) == 0)
            {
                _tmrLocked.Interval = TimeLockOn;
            }
            else
            {
                _tmrLocked.Interval = TimeLockOff;
            }
            if (_lockedCtr >= LockBlinks)
            {
                this.Stop();
            }
            // This still runs after Stop, and with the lock inactive the repaint draws nothing.
            Invalidate();
        }
        #endregion

        #region overridden methods
        /// <summary>
        /// With no background paint, nothing is cleared before OnPaint draws the lock image.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Overridden to do nothing.
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_lockActive)
            {
                // Create image and draw the transparent area.
                ImageAttributes imageAttributes = new ImageAttributes();
                // Magenta pixels are skipped when the composed bitmap is copied to the control.
                imageAttributes.SetColorKey(Color.Magenta, Color.Magenta);

                // Create pens.
                using (Pen borderPen = new Pen(BORDER_COLOR, BORDER_THICKNESS))
                {
                    // Create for alpha (transparent) images.
                    using (Bitmap bitmap = new Bitmap(_lockImage.Width, _lockImage.Height))
                    {
                        using (Graphics graphic = Graphics.FromImage(bitmap))
                        {
                            // The scratch bitmap starts fully magenta, so every pixel the lock
                            // image does not cover is keyed out in the final draw.
                            graphic.Clear(Color.Magenta);
                            if ((_lockedCtr % 2) == 0)
                            {
                                DrawImage(graphic, _lockImage);
                            }
                            else
                            {
                                DrawImage(graphic, _lockImageInverted);
                            }

                            // Draw the image.
                            Rectangle dest = new Rectangle(0, 0, IMAGE_WIDTH, IMAGE_HEIGHT);
                            // Only the top-left 18 by 21 pixels of the scratch bitmap, which has
                            // the lock image's own size, are copied onto the control.
                            e.Graphics.DrawImage(bitmap, dest, 0, 0, IMAGE_WIDTH, IMAGE_HEIGHT, GraphicsUnit.Pixel, imageAttributes);
                        }
                    }
                }

                imageAttributes.Dispose();
            }
        }
        #endregion

        #region helper methods
        private void DrawImage(Graphics g, Image image)
        {
            // Create image and draw the transparent area.
            ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorKey(Color.Magenta, Color.Magenta);

            // A missing image draws nothing, leaving that phase all magenta and therefore blank on
            // screen.
            if (image != null)
            {
                Rectangle rectangle = new Rectangle(0, 0, IMAGE_WIDTH, IMAGE_HEIGHT);
                g.DrawImage(image, rectangle, 0, 0, IMAGE_WIDTH, IMAGE_HEIGHT, GraphicsUnit.Pixel, attributes);
            }

            attributes.Dispose();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", 
            MessageId = "_tmrLocked", Justification="Made the BaseForm.IsDisposed check!")]
        private void Stop()
        {
            // Disabling the timer ends the ticks, and the control stays hidden behind its siblings
            // until the next Start.
            _tmrLocked.Enabled = false;
            SendToBack();
            Visible = false;
            _lockActive = false;
            _lockedCtr = 0;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Start to draw the image (the lock image) with an Form Object as Parameter.
        /// </summary>
        /// <param name="form">The form.</param>
        internal void Start(IWidgetForm form)
        {
            if (form == null)
            {
                return;
            }

            _lockActive = true;
            _lockedCtr = 0;

            // Places the lock eight pixels in from the form's bottom-right corner: with offset
            // (0,0), location (100,50) and size 200 by 150, X is 100+200-18-8 = 274 and Y is
            // 50+150-21-8 = 171.
            Location = new Point(form.ScreenOffset.X + form.ScreenLocation.X + form.ScreenSize.Width - IMAGE_WIDTH - 8,
                form.ScreenOffset.Y + form.ScreenLocation.Y + form.ScreenSize.Height - IMAGE_HEIGHT - 8);

            Visible = true;
            BringToFront();

            // The first phase, counter 0, shows the normal image, so it lasts TimeLockOn; calling
            // Start again restarts the sequence from phase 0.
            _tmrLocked.Interval = TimeLockOn;
            _tmrLocked.Enabled = true;
        }
        #endregion
    }
}
