/*
 * Draws a small bordered "current / max" page label and caches the rendered image in a bitmap.
 * UpdateCurrent and UpdateMax discard that cache and invalidate only when the value really
 * changes. The next OnPaint then rebuilds the bitmap and blits it, so repeated paints with
 * unchanged values reuse one image.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.ProductionScreen
{
    internal sealed class AppPageIndicatorControl : TpsControl
    {
        private Bitmap _bitmap;
        /// <summary>
        /// Starts at 1 to match the first page that the constructor requests.
        /// </summary>
        private int _current = 1;
        private int _max = 1;

        internal AppPageIndicatorControl(int maxPages)
            : base()
        {
            _max = maxPages;
            this.Size = new Size(40, 15);
            this.BackColor = Color.White;
            // Both calls return at once because the fields already hold these values. The bitmap
            // is still null, so the first OnPaint builds it anyway.
            this.UpdateCurrent(1);
            this.UpdateMax(_max);
        }

        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed == false)
            {
                try
                {
                    if (disposing)
                    {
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

        internal void UpdateCurrent(int current)
        {
            // Skipping equal values avoids re-rendering when the same page is reported again.
            if (_current == current)
            {
                return;
            }

            _current = current;

            if (_bitmap != null)
            {
                _bitmap.Dispose();
            }

            // A null bitmap marks the cache as stale for OnPaint.
            _bitmap = null;
            this.Invalidate();
        }

        internal void UpdateMax(int max)
        {
            if (_max == max)
            {
                return;
            }

            _max = max;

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
                // The label is rendered into a temporary bitmap. The finally block copies it into
                // the cache, so _bitmap is non-null for the draw below even if rendering throws,
                // and the copy outlives the disposed temporary.
                using (Bitmap bitmap = new Bitmap(this.Width, this.Height))
                {
                    using (Pen pen = new Pen(Color.Gray, 1.0f))
                    {
                        using (SolidBrush brush = new SolidBrush(Color.Black))
                        {
                            using (Graphics g = Graphics.FromImage(bitmap))
                            {
                                try
                                {
                                    g.Clear(Color.White);
                                    // The width and height are reduced by one because a 1-pixel
                                    // pen draws one pixel past the rectangle's right and bottom
                                    // edges. A 40x15 control gets a border from 0 to 39 by 0 to
                                    // 14.
                                    g.DrawRectangle(pen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));

                                    string str = string.Format("{0} / {1}", _current, _max);
                                    SizeF size = g.MeasureString(str, TpsFont.Font8);
                                    // Centers the text. For text 20 pixels wide on the 40-pixel
                                    // control, x = 20 - 10 = 10. Width / 2 and Height / 2 use
                                    // integer division, so 15 / 2 = 7.
                                    g.DrawString(str, TpsFont.Font8, brush, this.Width / 2 - size.Width / 2f, this.Height / 2 - size.Height / 2f);
                                }
                                finally
                                {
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
    }
}
