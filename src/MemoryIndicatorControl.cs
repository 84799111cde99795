/*
 * Displays memory status in one of two modes that a click toggles. In bar mode a border is filled
 * in proportion to free/total and colored red, orange or green by that ratio. In text mode it
 * shows "free / total" converted from kB. UpdateMemoryStatus reads the three values into fields
 * and drops the cached bitmap. OnPaint redraws into the cache only when it is null and then blits
 * it, and both a click and a status update follow this same invalidate-and-rebuild path.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.ProductionScreen
{
    internal sealed class MemoryIndicatorControl : TpsControl
    {
        /// <summary>
        /// These are thresholds on the free/total ratio. Below 0.25 the bar is red, below 0.50 it
        /// is orange, and otherwise it is green.
        /// </summary>
        const float CRITICAL_LEVEL = 0.25f;
        const float WARNING_LEVEL = 0.50f;

        /// <summary>
        /// These fields are written only by UpdateMemoryStatus and are read by both display modes
        /// at paint time.
        /// </summary>
        private int _free;
        private int _used;
        private int _total;

        /// <summary>
        /// When false the control draws the bar; when true it draws the text.
        /// </summary>
        private bool _textMode;

        private Bitmap _bitmap;

        internal MemoryIndicatorControl()
            : base()
        {
            this.Size = new Size(100, 13);
            this.BackColor = Color.White;
            this.Click += new EventHandler(MemoryIndicatorControl_Click);

            // The values are read once here. After that they change only when UpdateMemoryStatus
            // is called again, because the control has no timer of its own.
            UpdateMemoryStatus();
        }

        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed == false)
            {
                try
                {
                    if (disposing)
                    {
                        // Removing a new delegate instance works because delegates compare equal
                        // by target and method.
                        this.Click -= new EventHandler(MemoryIndicatorControl_Click);

                        if (_bitmap != null)
                        {
                            _bitmap.Dispose();
                            _bitmap = null;
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        internal void UpdateMemoryStatus()
        {
            // The out arguments write straight into the fields that paint reads.
            DRAVEVIO.Robotics.Dcl.TPU.GetMemoryInfo(out _free, out _used, out _total);

            if (_bitmap != null)
            {
                _bitmap.Dispose();
            }

            _bitmap = null;
            this.Invalidate();
        }

        private void MemoryIndicatorControl_Click(object sender, EventArgs e)
        {
            // Toggling changes what is drawn, so the cached image is discarded.
            _textMode = !_textMode;
            
            if (_bitmap != null)
            {
                _bitmap.Dispose();
            }

            _bitmap = null;
            this.Invalidate();
        }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            if (_bitmap == null)
            {
                using (Bitmap bitmap = new Bitmap(this.Width, this.Height))
                {
                    using (Pen pen = new Pen(Color.Black, 1.0f))
                    {
                        using (SolidBrush brush = new SolidBrush(Color.Black))
                        {
                            using (Graphics g = Graphics.FromImage(bitmap))
                            {
                                try
                                {
                                    g.Clear(Color.White);
                                    g.DrawRectangle(pen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));

                                    if (_textMode)
                                    {
                                        // kB to MB with one decimal: a free value of 1536 shows
                                        // as 1.5.
                                        string str = string.Format("{0:N1} / {1:N1}", _free / 1024f, _total / 1024f);
                                        SizeF size = g.MeasureString(str, TpsFont.Font8);
                                        g.DrawString(str, TpsFont.Font8, brush, this.Width / 2 - size.Width / 2f, this.Height / 2 - size.Height / 2f);
                                    }
                                    else
                                    {
                                        Rectangle rect = this.GetFillSize();
                                        // The brush is reused for the bar. In text mode it stays
                                        // black.
                                        brush.Color = this.GetFillColor();
                                        g.FillRectangle(brush, rect);
                                    }
                                }
                                finally
                                {
                                    // The copy keeps the cache valid after the temporary bitmap is
                                    // disposed, and the finally block sets it even if drawing
                                    // throws.
                                    _bitmap = new Bitmap(bitmap);
                                }
                            }
                        }
                    }
                }
            }

            e.Graphics.DrawImage(_bitmap, 0, 0);
            base.OnPaint(e);
        }

        private Color GetFillColor()
        {
            // A zero total would make the ratio NaN or infinite, so black is returned. GetFillSize
            // gives an empty rectangle in the same case, so nothing is filled.
            if (_total == 0f)
                return Color.Black;
                
            Color color; 
            // _free is cast to float before dividing; integer division would give 0 for any free
            // value below total. For example, 300 / 1000 = 0.3, which is below 0.50 but not below
            // 0.25, so the bar is orange.
            float ratio = (float) _free / _total;
            if (ratio < CRITICAL_LEVEL)
            {
                color = Color.Red;
            }
            else if (ratio < WARNING_LEVEL)
            {
                color = Color.Orange;
            }
            else
            {
                color = Color.Green;
            }

            return color;
        }

        private Rectangle GetFillSize()
        {
            // With no total, an empty rectangle leaves the bar area white inside its border.
            if (_total == 0)
                return new Rectangle();
                
            // Fills inside the 1-pixel border. The multiplication comes before the division to
            // keep precision: 98 * 300 / 1000 = 29 pixels. It is done in long, as free memory in
            // kB times the width passes int on a machine of some GB.
            return new Rectangle()
            {
                X = 1,
                Y = 1,
                Height = this.Height - 2,
                Width = (int)((long)(this.Width - 2) * _free / _total)
            };
        }
    }
}
