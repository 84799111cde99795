/*
 * Shows a 24x24 busy indicator that flips between two images on every timer tick while it is
 * active. Start makes the control visible, brings it to the front and enables the timer. Each tick
 * bumps a counter and invalidates. OnPaint builds the frame off screen: a magenta fill, then an
 * optional crop of the background image, then the frame chosen by the counter's parity. It draws
 * the result with magenta as the transparent key. Stop disables the timer, hides the control and
 * resets the counter, so the next Start begins again on the first image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.ProductionScreen
{
    public class AppLoadingControl : TpsControl
    {
        /// <summary>
        /// Timer period in milliseconds. Each tick swaps the frame, so a full two-image cycle takes
        /// 1500 ms.
        /// </summary>
        const int TIMER_INTERVAL = 750;
        const int IMAGE_WIDTH = 24;
        const int IMAGE_HEIGHT = 24;

        private System.Windows.Forms.Timer _tmrLoading;
        /// <summary>
        /// Only the parity of this counter is read. Even values select the first image and odd
        /// values the second.
        /// </summary>
        private int _loadingCtr;
        private bool _loadingActive;

        private Image _loadingImage1;
        private Image _loadingImage2;
        private Image _backgroundImage;

        public AppLoadingControl()
            : base()
        {
            TpsResourceManager rm = new TpsResourceManager();
            _loadingImage1 = rm.GetImage("GapLoading1.png");
            // A missing resource is replaced by an empty 24x24 bitmap, so both frame fields are
            // non-null after construction.
            _loadingImage1 = _loadingImage1 == null ? new Bitmap(IMAGE_WIDTH, IMAGE_HEIGHT) : _loadingImage1;
            _loadingImage2 = rm.GetImage("GapLoading2.png");
            _loadingImage2 = _loadingImage2 == null ? new Bitmap(IMAGE_WIDTH, IMAGE_HEIGHT) : _loadingImage2;

            // A Windows Forms timer raises Tick on the UI thread, so the handler can call
            // Invalidate directly. It stays disabled until Start.
            _tmrLoading = new System.Windows.Forms.Timer();
            _tmrLoading.Interval = TIMER_INTERVAL;
            _tmrLoading.Tick += new EventHandler(TmrLoading_Tick);

            this.InitializeComponentEx();
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check makes a second Dispose call do nothing. The finally block still
            // runs base disposal if the timer cleanup throws.
            if (this.IsDisposed == false)
            {
                try
                {
                    if (disposing)
                    {
                        if (_tmrLoading != null)
                        {
                            _tmrLoading.Enabled = false;
                            _tmrLoading.Dispose();
                            _tmrLoading = null;
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        private void InitializeComponentEx()
        {
            this.SuspendLayout();

            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackColor = Color.White;
            this.Size = new Size(IMAGE_WIDTH, IMAGE_HEIGHT);
            this.Enabled = true;
            // The control is created hidden and behind its siblings; only Start shows it.
            this.SendToBack();
            this.Visible = false;

            this.ResumeLayout(false);
        }

        private void TmrLoading_Tick(object sender, EventArgs e)
        {
            _loadingCtr++;
            this.Invalidate();
        }

        /// <summary>
        /// Left empty so the white BackColor is never painted. Pixels that stay magenta in the
        /// composed image are skipped by the color key, and what was already on screen shows
        /// through.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_loadingActive)
            {
                ImageAttributes atrib = new ImageAttributes();
                atrib.SetColorKey(Color.Magenta, Color.Magenta);

                using (Bitmap bitmap = new Bitmap(IMAGE_WIDTH, IMAGE_HEIGHT))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // Magenta marks every pixel that neither the background crop nor the frame
                        // covers, so the final keyed draw leaves those pixels transparent.
                        g.Clear(Color.Magenta);

                        if (_backgroundImage != null)
                        {
                            Rectangle imgsize = new Rectangle(0, 0, IMAGE_WIDTH, IMAGE_HEIGHT);
                            // Copies the 24x24 block whose top-left corner is pixel (32, 32) of
                            // the background image, keying out the background's own magenta
                            // pixels.
                            g.DrawImage(_backgroundImage, imgsize, 32, 32, IMAGE_WIDTH, IMAGE_HEIGHT, GraphicsUnit.Pixel, atrib);
                        }

                        // After Start the counter is 0, which gives the first image. The first
                        // tick makes it 1, which gives the second image, and the second tick makes
                        // it 2, which gives the first again.
                        if (_loadingCtr % 2 == 0)
                        {
                            DrawImage(g, _loadingImage1);
                        }
                        else
                        {
                            DrawImage(g, _loadingImage2);
                        }

                        Rectangle rect = new Rectangle(0, 0, IMAGE_WIDTH, IMAGE_HEIGHT);
                        e.Graphics.DrawImage(bitmap, rect, 0, 0, IMAGE_WIDTH, IMAGE_HEIGHT, GraphicsUnit.Pixel, atrib);
                    }
                }

                atrib.Dispose();
            }
        }

        /// <summary>
        /// The source rectangle is 24x24 pixels from the origin, so a larger image is cropped to
        /// its top-left corner. A null image draws nothing.
        /// </summary>
        private void DrawImage(Graphics g, Image image)
        {
            ImageAttributes atrib = new ImageAttributes();
            atrib.SetColorKey(Color.Magenta, Color.Magenta);
            if (image != null)
            {
                Rectangle rect = new Rectangle(0, 0, IMAGE_WIDTH, IMAGE_HEIGHT);
                g.DrawImage(image, rect, 0, 0, IMAGE_WIDTH, IMAGE_HEIGHT, GraphicsUnit.Pixel, atrib);
            }
            atrib.Dispose();
        }

        internal void SetBackground(Image image)
        {
            _backgroundImage = image;
        }

        internal void Stop()
        {
            // The timer is disabled first so that no tick invalidates the control after it is
            // hidden.
            _tmrLoading.Enabled = false;

            this.SendToBack();
            this.Visible = false;
            _loadingActive = false;
            _loadingCtr = 0;
        }

        internal void Start()
        {
            _loadingActive = true;
            _loadingCtr = 0;

            this.Visible = true;
            this.BringToFront();

            // The interval is set again before enabling, so every run ticks at TIMER_INTERVAL.
            _tmrLoading.Interval = TIMER_INTERVAL;
            _tmrLoading.Enabled = true;
        }
    }
}
