using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.ProductionScreen.Base;

namespace DRAVEVIO.Robotics.ProductionScreen
{
	/// <summary>
	/// Summary description for WidgetReorganizePanel.
	/// </summary>
	internal class WidgetReorganizePanel: ControlBase
	{
		#region Private variables

		private System.Windows.Forms.Timer tmrClosing;
		private WidgetInfo _widgetInfo = null;
		private Rectangle _widgetRectangle = new Rectangle();
		private Image _crossArrowsImage = null;
		private int _closingCtr = 0;
		private string _instruction = string.Empty;
		private float _instructionX = -1;
		private float _instructionY = -1;
		private bool _active = false;
		
		#endregion

		#region Creator / Destructor / Initialization

		// creator
		internal WidgetReorganizePanel()
		{
      // InitializeComponent creates the timer, so it must run before the interval is set below.
      this.InitializeComponent();
			// image
			_crossArrowsImage = ProductionScreen.ResourceManager.GetImage("GapCrossArrow.png");
			// timer
			tmrClosing.Interval = 250;
			// This panel is exposed through the static Instance. Dispose clears that reference.
			_this = this;
		}

		// clean-up on dispose
		protected override void Dispose(bool disposing)
		{
			// Skipping an already disposed control keeps a repeated Dispose from releasing the
			// timer a second time.
			if (!this.IsDisposed)
			{
				try
				{
					// If disposing equals true, dispose all managed and unmanaged resources
					if (disposing) 
					{
						// release reference to this
						_this = null;
						// release timer
						if (tmrClosing != null)
						{
							tmrClosing.Dispose();
							tmrClosing = null;
						}
            // release currently moved widget info
						if (_widgetInfo != null)
						{
							_widgetInfo = null;
						}
					}
				}
				finally
				{
					// Call base class implementation
					base.Dispose(disposing);
				}
			}
		}

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WidgetReorganizePanel));
      this.tmrClosing = new System.Windows.Forms.Timer();
      this.SuspendLayout();
      // 
      // tmrClosing
      // 
      this.tmrClosing.Interval = 400;
      this.tmrClosing.Tick += new System.EventHandler(this.tmrClosing_Tick);
      // 
      // WidgetReorganizePanel
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.BackColor = System.Drawing.Color.White;
      this.Size = new System.Drawing.Size(600, 240);
      this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.WidgetPanelReorganize_MouseUp);
      this.ResumeLayout(false);

    }

    #endregion
		#region Internal methods

		/// <summary>
		/// Static reference.
		/// </summary>
		internal static WidgetReorganizePanel Instance { get { return _this; } } static WidgetReorganizePanel _this = null;

		/// <summary>
		/// Active state.
		/// </summary>
		internal bool Active { get { return _active; } }

		/// <summary>
		/// Show panel over the current widget position.
		/// </summary>
		/// <param name="currWidget">Currently moved widget.</param>
		internal void ShowMe(WidgetInfo currWidget)
		{
			// The outline rectangle is computed before Show so that the first paint already draws
			// it at the tile's current cell.
			_widgetInfo = currWidget;
			CalculateWidgetRectangle(currWidget.Position, currWidget.Size);
			this.Show();
			this.BringToFront();
			// The panel is marked active only after it is on top. WidgetPageSelected relies on
			// this flag.
			_active = true;
		}

		
		#endregion

		#region ControlBase members

		/// <summary>
		/// Uninstall this control.
		/// </summary>
		public override void Uninstall()
		{
		}

		/// <summary>
		/// Install this control.
		/// </summary>
		/// <param name="sender">The control performing the installation.</param>
		/// <param name="data">Control specific install data.</param>
		/// <returns>True if the control was successfully installed.</returns>
		public override bool Install(object sender, object data)
		{
			// retrieve instruction string
			try
			{
				_instruction = ProductionScreen.ResourceManager.GetString("PRODSCR_CLICK_TO_PLACE_WIDGET");
			}
			catch (Exception exc)
			{
				// If the hint text cannot be loaded, it is left empty, so the overlay still works
				// but draws no instruction.
				ExceptionHandler.HandleException(this, "WidgetReorganizePanel.Install", exc);
				_instruction = string.Empty;
                    return false;
			}

			return true;
		}

		/// <summary>
		/// Deactivate this control.
		/// </summary>
		public override void Deactivate()
		{
			// remove the event
			SelectedPanelIndicator.Instance.WidgetPageSelected -= new WidgetPageSelectedHandler(this.WidgetPageSelected);
		}
		/// <summary>
		/// Activate this control.
		/// </summary>
		public override void Activate()
		{
			// add new event
			SelectedPanelIndicator.Instance.WidgetPageSelected += new WidgetPageSelectedHandler(this.WidgetPageSelected);
		}
		#endregion

		#region Private eventhandlers

		/// <summary>
		/// Notify that widget page has been selected. This is done via MenuBar and Shortcuts.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void WidgetPageSelected(object sender, WidgetPageSelectedEventArgs e)
		{
			// Page notifications without event data are ignored.
			if (e == null)
			{
				return;
			}
			// update the currently moved widget's page ID
			if ((_active) && (_widgetInfo != null))
			{
				// Selecting another page while a tile is being moved reassigns that tile to the
				// chosen page.
				_widgetInfo.PageId = e.PageNumber;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Paint the background
		/// </summary>
		/// <param name="e"></param>
    
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Paint the control surface.
		/// </summary>
		/// <param name="e"></param>
    protected override void OnPaint(PaintEventArgs e)
		{
			// create default font
			Font instructionFont = TpsFont.Font20b;
			// create pen
			using (Pen grayPen = new Pen(Color.LightGray))
			{
				using (Pen bluePen = new Pen(Color.Blue, 4))
				{
					using (SolidBrush solidBrush = new SolidBrush(Color.Gray))
					{
						// Everything is drawn into an off-screen bitmap and copied to the screen
						// in one step. Together with the empty OnPaintBackground, this avoids
						// flicker on the pendant.
						using (Bitmap bmp = new Bitmap(this.Width, this.Height))
						{
							using (Graphics gx = Graphics.FromImage(bmp))
							{
								// paint the background first
								solidBrush.Color = BackColor;
								// The background is filled here because OnPaintBackground paints
								// nothing.
								gx.FillRectangle(solidBrush, this.ClientRectangle);
								// draw panel rectangle
								for (int i = 0; i < this.Width / ProductionScreenSettings.WidgetCellWidth + 1; i++)
								{
									gx.DrawLine(grayPen, i * ProductionScreenSettings.WidgetCellWidth, 0, i * ProductionScreenSettings.WidgetCellWidth, this.Height);
								}
								for (int i = 0; i < this.Height / ProductionScreenSettings.WidgetCellHeight + 1; i++)
								{
									gx.DrawLine(grayPen, 0, i * ProductionScreenSettings.WidgetCellHeight, this.Width, i * ProductionScreenSettings.WidgetCellHeight);
								}
								// bottom line
								gx.DrawLine(grayPen, 0, this.Height - 1, this.Width - 1, this.Height - 1);
								// right line
								gx.DrawLine(grayPen, this.Width - 1, 0, this.Width - 1, this.Height - 1);
								// draw instruction
								solidBrush.Color = Color.Gray;
								gx.DrawString(_instruction, instructionFont, solidBrush, GetInstructionXPos(gx, _instruction, instructionFont), GetInstructionYPos(gx, _instruction, instructionFont));
								// draw  currently moved widget
								if (_closingCtr % 2 == 0)
								{
									gx.DrawRectangle(bluePen, _widgetRectangle);
									DrawImage(
										gx,
										_crossArrowsImage,
										_widgetRectangle.X + (ProductionScreenSettings.WidgetCellWidth - _crossArrowsImage.Width) / 2,
										_widgetRectangle.Y + (ProductionScreenSettings.WidgetCellHeight - _crossArrowsImage.Height) / 2);
								}
                    

								// draw back buffer onto the screen
								e.Graphics.DrawImage(bmp, 0, 0);
							}
						}
					}
				}
			}
			// call the event
			base.OnPaint (e);
		}

		/// <summary>
		/// Blinking rectangle on moved widget.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tmrClosing_Tick(object sender, EventArgs e)
		{
			// Odd counts hide the outline because OnPaint only draws it on even counts. Hidden
			// phases last 250 ms and shown phases 400 ms. On the fifth tick the overlay closes,
			// and the counter is reset to 0 so the outline shows again on the next ShowMe.
			_closingCtr++;
			if (_closingCtr % 2 == 0)
			{
				tmrClosing.Interval = 400;
			}
			else
			{
				tmrClosing.Interval = 250;
			}
			// closing
			if (_closingCtr >= 5)
			{
				// stop timer
				tmrClosing.Enabled = false;
				// close the panel
				_closingCtr = 0;
				// The overlay is sent behind the page rather than hidden, and it is only marked
				// inactive after the blinking ends. Page selections made during the blink
				// therefore no longer retarget a tile, because _widgetInfo is already null.
				this.SendToBack();
				_active = false;
				(this.Parent as WidgetPanel).RefreshPage();
			}
			// repaint
			this.Invalidate();
		}


		/// <summary>
		/// Mouse up event to finalize widget moving procedure.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WidgetPanelReorganize_MouseUp(object sender, MouseEventArgs e)
		{
			// widget is being moved
			if (_widgetInfo != null)
			{
				// Converts the tap to a 1-based grid cell by integer division. For example, with a
				// cell width of 100, a tap at x = 250 gives 250 / 100 + 1 = column 3, so any tap
				// inside a cell snaps to that cell's top-left corner.
				Point newPosition = new Point(e.X / ProductionScreenSettings.WidgetCellWidth + 1, e.Y / ProductionScreenSettings.WidgetCellHeight + 1);
				// calculate widget rectangle position in pixels
				CalculateWidgetRectangle(newPosition, _widgetInfo.Size);
				// update widget info
				_widgetInfo.Position = newPosition;
				// move the widget to this position and bring it to the front
				_widgetInfo.Widget.Location = new Point((_widgetInfo.Position.X - 1) * ProductionScreenSettings.WidgetCellWidth, (_widgetInfo.Position.Y - 1) * ProductionScreenSettings.WidgetCellHeight);
				// The moved tile is raised above its neighbours in case it now overlaps them.
				_widgetInfo.Widget.BringToFront();
				// call the event
				OnWidgetMoved(new WidgetMovedEventArgs(_widgetInfo, newPosition));
				// loose current reference to widget info
				_widgetInfo = null;
				// start blinking effect
				tmrClosing.Enabled = true;
				// repaint
				this.Invalidate();
			}
		}

		#endregion

		/// <summary>
		/// Finds centered X position for string.
		/// </summary>
		/// <param name="gx">Graphics context.</param>
		/// <param name="instruction">String to be analyzed.</param>
		/// <param name="font">Font to be used.</param>
		/// <returns>Horizontally centered string position.</returns>
		private float GetInstructionXPos(Graphics gx, string instruction, Font font)
		{
			// A negative value marks the hint position as not yet measured. It is measured on the
			// first paint and reused after that, so later changes to the size or text do not move
			// it.
			if (_instructionX < 0)
			{
				_instructionX = this.Width / 2 - gx.MeasureString(instruction, font).Width / 2;
			}
			return _instructionX;
		}

		/// <summary>
		/// Finds centered Y position for string.
		/// </summary>
		/// <param name="gx">Graphics context.</param>
		/// <param name="instruction">String to be analyzed.</param>
		/// <param name="font">Font to be used.</param>
		/// <returns>Vertically centered string position.</returns>
		private float GetInstructionYPos(Graphics gx, string instruction, Font font)
		{
			if (_instructionY < 0)
			{
				_instructionY = this.Height / 2 - gx.MeasureString(instruction, font).Height / 2;
			}
			return _instructionY;
		}

    /// <summary>
    /// Draw image with transparency.
    /// </summary>
    /// <param name="g">Graphics context.</param>
    /// <param name="image">Image to paint.</param>
    /// <param name="x">Horizontal position.</param>
    /// <param name="y">Vertical position.</param>
    private void DrawImage(Graphics g, Image image, int x, int y)
    {
      System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
      // set the transparency color
      imageAttributes.SetColorKey(Color.Magenta, Color.Magenta);
      // A missing image is skipped, and only the outline is drawn.
      if (image != null && imageAttributes != null)
      {
        Rectangle destRect = new Rectangle(x, y, image.Width, image.Height);
        // paint the image
        g.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
      }
      imageAttributes.Dispose();
    }

		/// <summary>
		/// Calculate widget rectangle for specified widget position and size.
		/// </summary>
		/// <param name="position">Current widget position.</param>
		/// <param name="size">Current widget size.</param>
		private void CalculateWidgetRectangle(Point position, Size size)
		{
			_widgetRectangle = new Rectangle();
			// The outline is inset 2 px on each side (4 px in total) so the 4 px blue pen stays
			// inside the tile's cells. For example, at column 3 with a cell width of 100 and a
			// tile 2 cells wide, X = 2 * 100 + 2 = 202 and Width = 200 - 4 = 196.
			_widgetRectangle.X = (position.X - 1) * ProductionScreenSettings.WidgetCellWidth + 2;
			_widgetRectangle.Y = (position.Y - 1) * ProductionScreenSettings.WidgetCellHeight + 2;
			_widgetRectangle.Width = (size.Width * ProductionScreenSettings.WidgetCellWidth) - 4;
			_widgetRectangle.Height = (size.Height * ProductionScreenSettings.WidgetCellHeight) - 4;
		}

		#region Events

		/// <summary>
		/// Event called when widget has completed moving procedure.
		/// </summary>
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		internal event WidgetMovedHandler WidgetMoved;

		/// <summary>
		/// Raises a WidgetMoved event
		/// </summary>
		/// <param name="e">Event data to publish</param>
		protected virtual void OnWidgetMoved(WidgetMovedEventArgs e)
		{
			// The event is raised only when at least one handler is attached.
			if (WidgetMoved != null)
			{
				WidgetMoved(this, e);
			}
		}
		#endregion
	}
}
