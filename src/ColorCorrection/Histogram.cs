/*
 * Shows a histogram image that a native routine fills from a locked source bitmap, stretched to
 * the control's size. The Bitmap overload first checks the render setting, then locks the source
 * as 32bpp ARGB and hands its scan pointer to the pointer overload. That overload locks a 24bpp
 * target for writing, calls the native export, unlocks it and invalidates. OnPaint draws the
 * result, or black when disabled or before any update.
 */
#region Using directives

using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace VFBPlus2.ColorCorrection
{
    public class Histogram : UserControl
    {
        #region Private fields

        private Bitmap hstBitmap;
        private bool  disabled;

        #endregion

        #region Internal properties

        internal bool Disabled
        {
            get
            {
                return disabled;
            }
            set
            {
                if (disabled != value)
                {
                    disabled = value;
                    // Repaints only on a real change, so OnPaint can switch between the image and
                    // black.
                    this.Invalidate();
                }
            }
        }

        #endregion

        #region Class bodies

        public Histogram()
        {
            // The image is stretched to the whole client area, so every resize needs a full
            // repaint.
            this.ResizeRedraw = true;
            this.DoubleBuffered = true;
        }

        #region DLL Entries
        /// <summary>
        /// Gets both buffers as scan pointer, stride and height; the returned int is ignored.
        /// </summary>
        [DllImport("VFBPlus2.dlx", EntryPoint = "UpdateHistogram")]
        unsafe static extern int UpdateHistogram(byte* srcScan0, int srcStride, int srcHeight, byte* hstcScan0, int hstStride, int hstHeight);
        #endregion

        public unsafe void UpdateHistogram(byte* srcScan0, int srcStride, int srcHeight)
        {
            // Created once at 256x128 and reused on every later update.
            if (hstBitmap == null)
                hstBitmap = new Bitmap(256,128,PixelFormat.Format24bppRgb);

            BitmapData bData = hstBitmap.LockBits(
                new Rectangle(0, 0, hstBitmap.Width, hstBitmap.Height),
                ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            UpdateHistogram(srcScan0, srcStride, srcHeight, (byte*)bData.Scan0.ToPointer(),bData.Stride, bData.Height);
            hstBitmap.UnlockBits(bData);
            this.Invalidate();
        }

        /// <summary>
        /// Fed with the shown bitmap; while rendering with disableHistogramOnRender it is disabled
        /// instead.
        /// </summary>
        internal unsafe void UpdateHistogram(Bitmap bitmap)
        {
            // Recomputed on every call, so the histogram comes back by itself once rendering ends
            // or the setting is cleared.
            Disabled = Root.Settings.disableHistogramOnRender && Root.IsRendering;
            if (disabled)
                return;
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            UpdateHistogram((byte*)bitmapData.Scan0.ToPointer(), bitmapData.Stride, bitmapData.Height);
            bitmap.UnlockBits(bitmapData);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!disabled && hstBitmap != null)
            {
                // Nearest-neighbour scaling keeps the 256 columns sharp when stretched.
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                e.Graphics.DrawImage(hstBitmap, new Rectangle(0, 0, this.Width, this.Height));
            }
            else
                e.Graphics.Clear(Color.Black);
        }
        #endregion
    }
}
