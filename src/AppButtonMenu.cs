/*
 * A small fixed-size control that shows a close entry, made of an icon and a localized label
 * inside a white panel framed by a border image. The constructor builds the child controls and
 * loads their images, and Install replaces the designer caption with the localized one. Pressing
 * on the panel, icon or label swaps in the pressed icon. Releasing restores the normal icon,
 * disables and hides the control, then raises Click for the owner. The control starts disabled and
 * hidden state is left to its owner to change.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.ProductionScreen.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.ProductionScreen
{
    /// <summary>
    /// Control containing a menu inside the start button
    /// </summary>
    internal class AppButtonMenu : ControlBase
    {
        //
        // UI
        //
        private Panel pnlMenu;
        private PictureBox picClose;
        private PictureBox picBorder;
        private TpsLabel lblClose;

        internal AppButtonMenu()
        {
            // Must run first, because the picture boxes that receive images below are created here
            // and are null until then.
            InitializeComponent();
            // Copies the image into a new Bitmap. The down and up handlers instead assign the
            // resource image directly. The copies are disposed when the menu drops them.
            this.picBorder.Image = new Bitmap(ProductionScreen.ResourceManager.GetImage("GapMenuBorder.png"));
            this.picClose.Image = new Bitmap(ProductionScreen.ResourceManager.GetImage("GapCloseButtonSmall.png"));
        }

        #region ControlBase overrides

        /// <summary>
        /// Override this method to uninstall the control.
        /// </summary>
        public override void Uninstall()
        {
            // Do nothing
        }

        /// <summary>
        /// Reads the localized caption over the designer default and returns true unconditionally.
        /// </summary>
        public override bool Install(object sender, object data)
        {
            //
            // Language !!
            //
            ResourceManager rm = ProductionScreen.ResourceManager;
            this.lblClose.Title = rm.GetString("PRODSCR_CLOSE");
            return true;
        }

        /// <summary>
        /// Deactivate event in ControlBase has been raised
        /// </summary>
        public override void Deactivate()
        {
        }

        /// <summary>
        /// Activate event in ControlBase has been raised
        /// </summary>
        public override void Activate()
        {
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard makes a repeated Dispose call do nothing; each icon image is
            // disposed before its picture box, since a PictureBox does not dispose its Image.
            if (!this.IsDisposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (this.picClose != null)
                        {
                            if (this.picClose.Image != null)
                                this.picClose.Image.Dispose();
                            this.picClose.Dispose();
                            this.picClose = null;
                        }

                        if (this.pnlMenu != null)
                        {
                            this.pnlMenu.Dispose();
                            this.pnlMenu = null;
                        }

                        if (this.lblClose != null)
                        {
                            this.lblClose.Dispose();
                            this.lblClose = null;
                        }

                        if (this.picBorder != null)
                        {
                            this.picBorder.Image.Dispose();
                            this.picBorder.Dispose();
                            this.picBorder = null;
                        }
                    }
                }
                finally
                {
                    // both members and local resources are disposed
                    base.Dispose(disposing);
                }
            }
        }

        #endregion

        #region Designer methods

        /// <summary>
        /// pnlMenu sits 5 pixels inside picBorder: 5 + 108 + 5 = 118 wide and 5 + 34 + 5 = 44 high,
        /// matching the control size, so the border image shows as a 5 pixel frame.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // Language !!
            //
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppButtonMenu));
            //
            // UI
            //
            this.pnlMenu = new System.Windows.Forms.Panel();
            this.lblClose = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            this.picClose = new System.Windows.Forms.PictureBox();
            this.picBorder = new System.Windows.Forms.PictureBox();
            this.pnlMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMenu
            // 
            this.pnlMenu.BackColor = System.Drawing.Color.White;
            this.pnlMenu.Controls.Add(this.lblClose);
            this.pnlMenu.Controls.Add(this.picClose);
            this.pnlMenu.Location = new System.Drawing.Point(5, 5);
            this.pnlMenu.Name = "pnlMenu";
            this.pnlMenu.Size = new System.Drawing.Size(108, 34);
            this.pnlMenu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Close_MouseDown);
            this.pnlMenu.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Close_MouseUp);
            // 
            // lblClose
            // 
            this.lblClose.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            this.lblClose.Location = new System.Drawing.Point(37, 6);
            this.lblClose.Size = new System.Drawing.Size(60, 23);
            this.lblClose.TabIndex = 2;
            this.lblClose.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            this.lblClose.Title = "Close";
            this.lblClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Close_MouseDown);
            this.lblClose.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Close_MouseUp);
            // 
            // picClose
            // 
            this.picClose.Location = new System.Drawing.Point(6, 6);
            this.picClose.Name = "picClose";
            this.picClose.Size = new System.Drawing.Size(25, 22);
            this.picClose.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Close_MouseDown);
            this.picClose.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Close_MouseUp);
            // 
            // picBorder
            // 
            this.picBorder.Location = new System.Drawing.Point(0, 0);
            this.picBorder.Name = "picBorder";
            this.picBorder.Size = new System.Drawing.Size(118, 44);
            // 
            // AppButtonMenu
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.DarkGray;
            this.Controls.Add(this.pnlMenu);
            this.Controls.Add(this.picBorder);
            this.Enabled = false;
            this.Size = new System.Drawing.Size(118, 44);
            this.pnlMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Wired to the panel, label and icon, so pressing anywhere on the menu shows the pressed
        /// icon.
        /// </summary>
        private void Close_MouseDown(object sender, MouseEventArgs e)
        {
            if (picClose.Image != null)
                picClose.Image.Dispose();
            picClose.Image = ProductionScreen.ResourceManager.GetImage("GapCloseButtonDownSmall.png");
            this.Invalidate();
        }

        private void Close_MouseUp(object sender, MouseEventArgs e)
        {
            // The normal icon is restored before hiding so the menu reappears unpressed; OnClick
            // comes last, so Click handlers find the menu already disabled and hidden.
            picClose.Image = ProductionScreen.ResourceManager.GetImage("GapCloseButtonSmall.png");
            this.Invalidate();
            this.Enabled = false;
            this.Hide();
            OnClick(EventArgs.Empty);
        }

        #endregion
    }
}
