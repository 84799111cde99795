/*
 * Draws a row of three page indicators and reports which one the user tapped. A release on
 * indicator one, two or three raises WidgetPageSelected with page number 1, 2 or 3. The
 * SelectedPanel setter marks the current page by a zero-based index instead, so a caller going
 * from the event to the setter must subtract one.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.ProductionScreen
{
    internal sealed class SelectedPanelIndicator : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl // Inherit the TpsControl class. 
	{
        private void OnWidgetPageSelected(DRAVEVIO.Robotics.ProductionScreen.Base.WidgetPageSelectedEventArgs e)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            DRAVEVIO.Robotics.ProductionScreen.Base.WidgetPageSelectedHandler handler = WidgetPageSelected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void picPanel1_MouseUp(object sender, MouseEventArgs e)
        {
            OnWidgetPageSelected(new DRAVEVIO.Robotics.ProductionScreen.Base.WidgetPageSelectedEventArgs(1));
        }

        private void picPanel2_MouseUp(object sender, MouseEventArgs e)
        {
            OnWidgetPageSelected(new DRAVEVIO.Robotics.ProductionScreen.Base.WidgetPageSelectedEventArgs(2));
        }

        private void picPanel3_MouseUp(object sender, MouseEventArgs e)
        {
            OnWidgetPageSelected(new DRAVEVIO.Robotics.ProductionScreen.Base.WidgetPageSelectedEventArgs(3));
        }

        internal event DRAVEVIO.Robotics.ProductionScreen.Base.WidgetPageSelectedHandler WidgetPageSelected;

        private PictureBox picPanel1;

        private PictureBox picPanel2;

        private PictureBox picPanel3;

        private Image _selected;

        private Image _unselected;

        internal static SelectedPanelIndicator _this;

        /// <summary>
        /// A fresh array in display order is built on each read, so index 0 is the leftmost
        /// indicator.
        /// </summary>
        private PictureBox[] PictureBoxes
        {
            get
            {
                PictureBox[] pictureBoxes = { picPanel1, picPanel2, picPanel3 };

                return pictureBoxes;
            }
        }

        internal int SelectedPanel
        {
            set
            {
                // All indicators are cleared before the range check, so an out-of-range value such
                // as -1 or 3 leaves none highlighted, while a value of 1 highlights only the
                // middle one.
                foreach (PictureBox p in PictureBoxes)
                {
                    p.Image = _unselected;
                }

                if ((value < 0) || (value >= PictureBoxes.Length))
                {
                    return;
                }

                PictureBoxes[value].Image = _selected;
            }
        }

        internal static SelectedPanelIndicator Instance { get { return _this; } }

        internal SelectedPanelIndicator()
        {
            InitializeComponent();

            _unselected = ProductionScreen.ResourceManager.GetImage("GapPageIndicator.png");
            _selected = ProductionScreen.ResourceManager.GetImage("GapPageIndicatorSelected.png");

            picPanel1.Image = _unselected;
            picPanel2.Image = _unselected;
            picPanel3.Image = _unselected;

            // Each new instance replaces the static reference, so Instance returns the most
            // recently constructed indicator.
            _this = this;
        }

        protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				try
				{
					if (disposing)
					{
						if (this.picPanel1 != null)
						{
							this.picPanel1.Dispose();
							this.picPanel1 = null;
						}

						if (this.picPanel2 != null)
						{
							this.picPanel2.Dispose();
							this.picPanel2 = null;
						}

						if (this.picPanel3 != null)
						{
							this.picPanel3.Dispose();
							this.picPanel3 = null;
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
        /// Places three 30 by 18 indicators at x 0, 35 and 70, leaving five-pixel gaps and filling
        /// the 100-pixel-wide control exactly.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectedPanelIndicator));
            this.picPanel1 = new System.Windows.Forms.PictureBox();
            this.picPanel2 = new System.Windows.Forms.PictureBox();
            this.picPanel3 = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            
            // 
            // picPanel1
            // 
            this.picPanel1.Location = new System.Drawing.Point(0, 0);
            this.picPanel1.Name = "picPanel1";
            this.picPanel1.Size = new System.Drawing.Size(30, 18);
            this.picPanel1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picPanel1_MouseUp);
            
            // 
            // picPanel2
            // 
            this.picPanel2.Location = new System.Drawing.Point(35, 0);
            this.picPanel2.Name = "picPanel2";
            this.picPanel2.Size = new System.Drawing.Size(30, 18);
            this.picPanel2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picPanel2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picPanel2_MouseUp);
            
            // 
            // picPanel3
            // 
            this.picPanel3.Location = new System.Drawing.Point(70, 0);
            this.picPanel3.Name = "picPanel3";
            this.picPanel3.Size = new System.Drawing.Size(30, 18);
            this.picPanel3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picPanel3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picPanel3_MouseUp);

            // 
            // SelectedPanelIndicator
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.picPanel3);
            this.Controls.Add(this.picPanel2);
            this.Controls.Add(this.picPanel1);
            this.Size = new System.Drawing.Size(100, 18);
            this.ResumeLayout(false);
        }
    }
}
