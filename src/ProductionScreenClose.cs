/*
 * Shows a small borderless window holding a single picture that acts as a close button, swapping
 * between a normal and a pressed image while the mouse is held on it. The constructor builds the
 * picture box before loading images, because a missing image is replaced with a blank bitmap sized
 * from that picture box. A mouse release on the picture is passed on through the window's own
 * mouse-up handling, so code listening on this window sees the release.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.ProductionScreen
{
    internal class ProductionScreenClose : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsForm
    {
        private PictureBox picClose;

        private Image _closeImage;

        private Image _closeDownImage;

        internal ProductionScreenClose()
        {
            InitializeComponent_NoDesigner();
            
            _closeImage = ProductionScreen.ResourceManager.GetImage("GapCloseButton.png");
            // A missing resource becomes an empty 49 by 43 bitmap, so the picture box and the
            // pressed-state swap never work with a null image.
            _closeImage = _closeImage == null ? new Bitmap(picClose.Width, picClose.Height) : _closeImage;

            _closeDownImage = ProductionScreen.ResourceManager.GetImage("GapCloseButtonDown.png");
            _closeDownImage = _closeDownImage == null ? new Bitmap(picClose.Width, picClose.Height) : _closeDownImage;

            picClose.Image = _closeImage;

            TitleBarVisible = false;

            picClose.MouseDown += new MouseEventHandler(picClose_MouseDown);
            picClose.MouseUp += new MouseEventHandler(picClose_MouseUp);
        }

        protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				try
				{
					// Only a managed dispose touches the picture box, and the base call in finally
					// runs even if releasing it throws.
					if (disposing && (this.picClose != null))
					{
						// Detach all events.
						this.picClose.MouseDown -= new MouseEventHandler(this.picClose_MouseDown);
						this.picClose.MouseUp -= new MouseEventHandler(this.picClose_MouseUp);
						
						this.picClose.Dispose();
						this.picClose = null;
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

        private void InitializeComponent_NoDesigner()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductionScreenClose));
            this.picClose = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // picClose
            // 
            this.picClose.Name = "picClose";
            // The 49 by 43 picture sits one pixel down inside the 50 by 45 window, leaving a thin
            // edge in the window's white back colour.
            this.picClose.Size = new System.Drawing.Size(49, 43);
            this.picClose.Location = new System.Drawing.Point(0, 1);
            // 
            // ProductionScreenClose
            // 
            this.Size = new System.Drawing.Size(50, 45);
            this.Location = new System.Drawing.Point(590, 0);
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.picClose);
            this.Controls.SetChildIndex(this.picClose, 0);
            this.ResumeLayout(false);
        }

        private void picClose_MouseDown(object sender, MouseEventArgs e)
        {
            picClose.Image = _closeDownImage;
        }

        private void picClose_MouseUp(object sender, MouseEventArgs e)
        {
            picClose.Image = _closeImage;
            // Raising the window's mouse-up with the picture's event arguments lets listeners on
            // this window react to a click on the picture; the coordinates stay relative to the
            // picture.
            base.OnMouseUp(e);
        }
    }
}
