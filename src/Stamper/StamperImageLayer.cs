/*
 * Positions a bitmap (or, with no bitmap, an empty box of the same size) on the owner's image and
 * paints it, alone or tiled, with adjustable opacity. Setting Filename loads the bitmap. Setting
 * the size percentages, spacing or the inherited Alignment and Offset calls Update, which turns
 * percentages and alignment into the `bounds` rectangle. Paint then reads `bounds` through the
 * Bounds property and draws with the shared ImageAttributes, whose color matrix carries the
 * opacity. Until an owner is assigned, Update does nothing and `bounds` keeps the constructor's
 * provisional value. Dispose releases the bitmap and the attributes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Serialization;

using Rm = VFBPlus2.Stamper.Resources;

namespace VFBPlus2.Stamper
{
    public class StamperImageLayer : StamperLayer , IDisposable
    {
        private static string defaultName = Rm.StamperImageLayerName;
        private static string noImageText = Rm.StamperImageLayerNoImage;
        /// <summary>
        /// Shared by every instance and used only to caption the placeholder box drawn when no
        /// bitmap is loaded.
        /// </summary>
        private static Font noImageFont = new Font(FontFamily.GenericSansSerif, 10);

        //properties backers
        private string filename;
        /// <summary>
        /// Percentage, where 100 means fully opaque. Paint reads it only through the color matrix,
        /// not from this field.
        /// </summary>
        private int opacity;
        private bool tile, lockAspect;
        private float aspect;
        /// <summary>
        /// Percent of the bitmap's pixel size when a bitmap is loaded, but taken directly as pixels
        /// for the placeholder box when none is.
        /// </summary>
        private int widthP, heightP;
        private bool spacingLockAspect;
        private float spacingAspect;
        /// <summary>
        /// Extra gap between tiles as a percent of the tile size, so 0 makes tiles touch and 100
        /// leaves a gap as wide as one tile.
        /// </summary>
        private int spacingWidth, spacingHeight;
        private Bitmap image;

        /// <summary>
        /// Built once in the constructor and reused for every DrawImage call, so a change to
        /// Opacity takes effect on the next Paint.
        /// </summary>
        private ImageAttributes attributes;
        private ColorMatrix colorMatrix;

        public string Filename
        { 
            get { return filename; }
            set
            {
                // A path that does not exist is ignored without notice, and the previous filename
                // and bitmap stay in place.
                if (!File.Exists(value)) return;
                filename = value;
                // The old bitmap is released before the next one loads, and any failure while
                // disposing is swallowed so the load still runs. A failed load leaves no bitmap.
                if (image != null) { try { image.Dispose(); } catch {} image = null; };
                // Update follows the load so that `bounds` is recomputed from the new bitmap's
                // pixel size.
                image = Helpers.LoadBitmap(filename);
                Update();
            }
        }

        public int Opacity
        {
            get { return opacity; }
            set
            {
                if (opacity == value) return;
                opacity = value;
                // Matrix33 scales each pixel's alpha, so 100 gives 1.0 and 40 gives 0.4. The
                // equality check above relies on the constructor pairing opacity 100 with an
                // identity matrix, whose Matrix33 is already 1.
                colorMatrix.Matrix33 = (float)value / 100.0f;
                attributes.SetColorMatrix(colorMatrix);
            }
        }

        public bool LockAspect
        {
            get { return lockAspect; }
            set
            {
                lockAspect = value;
                if (value)
                {
                    // Records the current ratio of the width and height percentages, for example
                    // 150/100 gives 1.5. Only this value is stored, and this class does not change
                    // either percentage.
                    aspect = (float)widthP / (float)heightP;
                }
            }
        }

        public float Aspect
        {
            get { return aspect; }
            set { aspect = value; }
        }

        public int WidthP
        {
            get { return widthP; }
            set
            {
                if (widthP == value) return;
                widthP = value;
                Update();
            }
        }

        public int HeightP
        {
            get { return heightP; }
            set
            {
                if (heightP == value) return;
                heightP = value;
                Update();
            }
        }

        public bool Tile
        {
            get { return tile; }
            set
            {
                tile = value;
            }
        }

        public bool SpacingLockAspect
        {
            get { return spacingLockAspect; }
            set
            {
                spacingLockAspect = value;
                if (value)
                {
                    spacingAspect = (float)spacingWidth / (float)spacingHeight;
                    // Spacing of 0 by 0 gives NaN and a width over a zero height gives infinity.
                    // Those cases and any non-positive result fall back to a ratio of 1.
                    if (float.IsNaN(spacingAspect) || float.IsInfinity(spacingAspect) || spacingAspect <= 0.0f) spacingAspect = 1.0f;
                }
            }
        }

        public float SpacingAspect
        {
            get { return spacingAspect; }
            set { spacingAspect = value; }
        }

        public int SpacingWidth
        {
            get { return spacingWidth; }
            set
            {
                if (spacingWidth == value) return;
                spacingWidth = value;
                Update();
            }
        }

        public int SpacingHeight
        {
            get { return spacingHeight; }
            set
            {
                if (spacingHeight == value) return;
                spacingHeight = value;
                Update();
            }
        }

        public StamperImageLayer()
        {
            selected = false;
            enabled = true;

            name = defaultName;
            alignment = ContentAlignment.BottomLeft;
            offset = new Point(0, 0);

            widthP = 100;
            heightP = 100;
            lockAspect = true;
            aspect = 1;
            spacingWidth = 0;
            spacingHeight = 0;
            spacingLockAspect = true;
            spacingAspect = 1;

            opacity = 100;

            // Provisional bounds at the origin. Update replaces them once an owner supplies the
            // image size.
            bounds = new Rectangle(offset.X, offset.Y
                , this.widthP, this.heightP);

            attributes = new ImageAttributes();
            colorMatrix = new ColorMatrix();
            attributes.SetColorMatrix(colorMatrix); 
        }

        public override void Paint(Graphics g, bool showSelectionFrame, Pen linePen, Pen controlPen)
        {
            // Bounds is a RectangleF, and truncating it gives the integer rectangle used by every
            // drawing call below.
            Rectangle r = Rectangle.Truncate(Bounds);
            if (image != null)
            {
                if (tile)
                {
                    // The tile pitch is the tile size plus the spacing percent: a width of 200
                    // with spacingWidth 50 gives a stepX of 300.
                    int stepX = (int)(Bounds.Width * (1f + spacingWidth / 100f));
                    int stepY = (int)(Bounds.Height * (1f + spacingHeight / 100f));

                    // Steps back from the layer's position to the first tile at or left of zero.
                    // With r.X 450 and a step of 300, ceil(1.5) is 2, so startX is 450 - 600 =
                    // -150. With r.X -450, ceil(-1.5) is -1, which also gives -150.
                    int startX = r.X - (int)Math.Ceiling((float)r.X / (float)stepX) * stepX;
                    int startY = r.Y - (int)Math.Ceiling((float)r.Y / (float)stepY) * stepY;

                    // Tile count needed to reach past the owner's image edge from startX. With
                    // startX -150, a width of 1920 and a step of 300, ceil(2070/300) is 7.
                    int countX = (int)Math.Ceiling((float)(Math.Abs(startX) + owner.ImageSize.Width) / (float)stepX);
                    int countY = (int)Math.Ceiling((float)(Math.Abs(startY) + owner.ImageSize.Height) / (float)stepY);

                    for (int w = 0; w < countX; w++)
                    {
                        for (int h = 0; h < countY; h++)
                        {
                            // Each tile is drawn at the layer's own truncated size, and the whole
                            // bitmap is scaled into it through the opacity attributes.
                            g.DrawImage(image
                                , new Rectangle(startX + w * stepX, startY + h * stepY, r.Width, r.Height)
                                , 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                        }
                    }
                }
                else
                {
                    g.DrawImage(image, r, 0, 0, image.Width, image.Height,
                            GraphicsUnit.Pixel, attributes);
                }
            }
            else if (showSelectionFrame)
            {
                // Placeholder shown only while editing, because with no bitmap and no selection
                // frame nothing is drawn at all.
                g.DrawRectangle(controlPen, r);

                float tx = r.Width / 10f;
                float ty = r.Height / 10f;
                using (Pen p = new Pen(Color.FromArgb(100, controlPen.Color)))
                {
                    // Ten pairs of hatch lines in a 100-alpha copy of the control color. Each line
                    // joins a point on the top edge to one on the left edge, or a point on the
                    // bottom edge to one on the right edge, stepping a tenth of the size each
                    // time.
                    for (int i = 1; i < 11; i++)
                    {
                        g.DrawLine(p, new Point(r.Left + (int)(tx * i), r.Top), new Point(r.Left, r.Top + (int)(ty * i)));
                        g.DrawLine(p, new Point(r.Left + (int)(tx * i), r.Bottom), new Point(r.Right, r.Top + (int)(ty * i)));
                    }
                }

                // The caption is measured so it can be centered by subtracting half its size from
                // the box's center point.
                Size textSize = Size.Truncate(g.MeasureString(noImageText, noImageFont));

                using (SolidBrush b = new SolidBrush(controlPen.Color))
                {
                    g.DrawString(noImageText, noImageFont, b, new Point(r.Left  + r.Width  / 2 - textSize.Width  / 2,
                                                                        r.Top   + r.Height / 2 - textSize.Height / 2));
                }
            }

            // The frame is grown by 2 pixels on every side, then drawn with the control pen and
            // again with the line pen on top.
            if (selected & showSelectionFrame)
            {
                r.Inflate(2, 2);
                g.DrawRectangle(controlPen, r);
                g.DrawRectangle(linePen, r);
            }
        }

        public override void Update()
        {
            if (owner == null) return;

            int w;
            int h;

            // With no bitmap the percentages act as pixel sizes. With one loaded, widthP 50 on an
            // 800×600 bitmap gives w = 400, and heightP 50 gives h = 300.
            if (image == null)
            {
                w = widthP;
                h = heightP;
            }
            else
            {
                w = (int)(widthP / 100.0f * image.Width);
                h = (int)(heightP / 100.0f * image.Height);
            }

            PointF p = PointF.Empty;
            Size s = owner.ImageSize;

            // Places the box against the owner's image. For BottomRight on a 1920×1080 image with
            // a 400×300 box, p is (1520, 780). Center cases use integer halves, so odd sizes lose
            // half a pixel.
            switch (alignment)
            {
                case ContentAlignment.BottomCenter:
                    p = new PointF(s.Width / 2 - w / 2, s.Height - h);
                    break;
                case ContentAlignment.BottomLeft:
                    p = new PointF(0, s.Height - h);
                    break;
                case ContentAlignment.BottomRight:
                    p = new PointF(s.Width - w, s.Height - h);
                    break;
                case ContentAlignment.MiddleCenter:
                    p = new PointF(s.Width / 2 - w / 2, s.Height / 2 - h / 2);
                    break;
                case ContentAlignment.MiddleLeft:
                    p = new PointF(0, s.Height / 2 - h / 2);
                    break;
                case ContentAlignment.MiddleRight:
                    p = new PointF(s.Width - w, s.Height / 2 - h / 2);
                    break;
                case ContentAlignment.TopCenter:
                    p = new PointF(s.Width / 2 - w / 2, 0);
                    break;
                case ContentAlignment.TopLeft:
                    p = new PointF(0, 0);
                    break;
                case ContentAlignment.TopRight:
                    p = new PointF(s.Width - w, 0);
                    break;
            }

            // Offset is added after alignment, so it always shifts the box relative to the aligned
            // position.
            bounds = new RectangleF(p.X + offset.X, p.Y + offset.Y, w, h);
        }

        public override StamperLayer Clone()
        {
            StamperImageLayer l = new StamperImageLayer();
            l.Alignment = this.alignment;
            l.Offset = this.offset;
            try
            {
                // Assigning through the property loads the clone's own bitmap rather than sharing
                // this instance's one. If loading throws, an error box is shown and the clone goes
                // on without an image.
                l.Filename = this.filename;
            }
            catch
            {
                MessageBoxExt.ShowError(Rm.StamperImageLayerError);
            }
            // The setters call Update, which returns at once while the new layer has no owner, so
            // the clone's bounds stay at the constructor default.
            l.Opacity = this.opacity;
            l.WidthP = this.widthP;
            l.HeightP = this.heightP;
            l.Tile = this.tile;
            // LockAspect is set after WidthP and HeightP so its recomputed ratio uses the copied
            // sizes, and Aspect then overwrites it with the source's exact value. The same
            // ordering applies to the spacing properties below.
            l.LockAspect = this.lockAspect;
            l.Aspect = this.aspect;
            l.SpacingWidth = this.spacingWidth;
            l.SpacingHeight = this.spacingHeight;
            l.SpacingLockAspect = this.spacingLockAspect;
            l.SpacingAspect = this.spacingAspect;
            return l;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The `disposed` flag is inherited from StamperLayer, so a second Dispose call does
            // nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    //cleanup
                    if (image != null)
                    {
                        image.Dispose();
                    }
                    attributes.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer only marks the layer as disposed. The bitmap and attributes are released
        /// only by an explicit Dispose.
        /// </summary>
        ~StamperImageLayer()
        {
            Dispose(false);
        }

        #endregion
    }
}
