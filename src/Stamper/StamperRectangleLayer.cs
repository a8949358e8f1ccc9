/*
 * Paints a rectangle filled with a linear gradient between two colors, each with its own opacity,
 * at an angle set in degrees. Each property setter calls Update, which places the rectangle using
 * the owner's image size, Alignment and Offset, then rebuilds the gradient brush to match. Paint
 * only fills using the brush stored by the last Update. The *XML string properties give XML
 * serialization a text form of the colors, while the Color properties themselves are excluded from
 * it.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

using Rm = VFBPlus2.Stamper.Resources;
using System.Drawing.Drawing2D;

namespace VFBPlus2.Stamper
{
    public class StamperRectangleLayer : StamperLayer, IDisposable
    {
        private static string defaultName = Rm.StamperRectLayerName;

        //properties backers
        private Color startColor, endColor;
        private int startOpacity, endOpacity;
        private int width, height, angle;

        /// <summary>
        /// Owned by this layer. Update disposes and replaces it, and Dispose releases the last one.
        /// </summary>
        private LinearGradientBrush brush;
        
        [XmlIgnore]
        public Color StartColor
        {
            get { return startColor; }
            set
            {
                if (startColor == value) return;
                startColor = value;
                Update();
            }
        }

        public string StartColorXML
        {
            get { return StamperSerialization.SerializeColor(startColor); }
            // Assigns the field without calling Update, so the brush keeps its previous colors
            // until another property change or an Update call rebuilds it.
            set { startColor = StamperSerialization.DeSerialiazeColor(value); }
        }

        [XmlIgnore]
        public Color EndColor
        {
            get { return endColor; }
            set
            {
                if (endColor == value) return;
                endColor = value;
                Update();
            }
        }

        public string EndColorXML
        {
            get { return StamperSerialization.SerializeColor(endColor); }
            set { endColor = StamperSerialization.DeSerialiazeColor(value); }
        }

        public int StartOpacity
        {
            get { return startOpacity; }
            set
            {
                if (startOpacity == value) return;
                startOpacity = value;
                Update();
            }
        }

        public int EndOpacity
        {
            get { return endOpacity; }
            set
            {
                if (endOpacity == value) return;
                endOpacity = value;
                Update();
            }
        }

        public int Width
        {
            get { return width; }
            set
            {
                if (width == value) return;
                width = value;
                Update();
            }
        }

        public int Height
        {
            get { return height; }
            set
            {
                if (height == value) return;
                height = value;
                Update();
            }
        }

        public int Angle
        {
            get { return angle; }
            set
            {
                if (angle == value) return;
                angle = value;
                Update();
            }
        }

        public StamperRectangleLayer()
        {
            selected = false;
            enabled = true;

            name = defaultName;
            alignment = ContentAlignment.BottomLeft;
            offset = new Point(0, 0);

            width = 500;
            height = 25;
            startColor = Color.FromArgb(192, 255, 192);
            endColor = Color.White;
            startOpacity = 100;
            endOpacity = 0;
            angle = 0;

            bounds = new Rectangle(offset.X, offset.Y, width, height);

            // Built once here so that Paint has a brush before any owner is assigned. This first
            // brush takes the opacity numbers directly as alpha values.
            brush = new LinearGradientBrush(bounds, Color.FromArgb(startOpacity, startColor), Color.FromArgb(endOpacity, endColor), angle);
        }

        public override void Paint(Graphics g, bool showSelectionFrame, Pen linePen, Pen controlPen)
        {
            Rectangle r = Rectangle.Truncate(Bounds);

            // Fills the truncated bounds using whatever brush the last Update, or the constructor,
            // left in place.
            g.FillRectangle(brush, r);

            if (selected & showSelectionFrame)
            {
                r.Inflate(2, 2);
                g.DrawRectangle(controlPen, r);
                g.DrawRectangle(linePen, r);
            }
        }

        public override void Update()
        {
            // Without an owner both the bounds and the brush stay as they are.
            if (owner == null) return;

            PointF p = PointF.Empty;
            Size s = owner.ImageSize;

            // For BottomCenter on a 1920×1080 image with the default 500×25 size, p is (960 - 250,
            // 1080 - 25) = (710, 1055).
            switch (alignment)
            {
                case ContentAlignment.BottomCenter:
                    p = new PointF(s.Width / 2 - width / 2, s.Height - height);
                    break;
                case ContentAlignment.BottomLeft:
                    p = new PointF(0, s.Height - height);
                    break;
                case ContentAlignment.BottomRight:
                    p = new PointF(s.Width - width, s.Height - height);
                    break;
                case ContentAlignment.MiddleCenter:
                    p = new PointF(s.Width / 2 - width / 2, s.Height / 2 - height / 2);
                    break;
                case ContentAlignment.MiddleLeft:
                    p = new PointF(0, s.Height / 2 - height / 2);
                    break;
                case ContentAlignment.MiddleRight:
                    p = new PointF(s.Width - width, s.Height / 2 - height / 2);
                    break;
                case ContentAlignment.TopCenter:
                    p = new PointF(s.Width / 2 - width / 2, 0);
                    break;
                case ContentAlignment.TopLeft:
                    p = new PointF(0, 0);
                    break;
                case ContentAlignment.TopRight:
                    p = new PointF(s.Width - width, 0);
                    break;
            }

            bounds = new RectangleF(p.X + offset.X, p.Y + offset.Y, width, height);
        
            // The old brush is disposed before being replaced, so each Update leaves exactly one
            // live brush.
            brush.Dispose();
            RectangleF r = bounds;
            // The gradient rectangle extends one pixel beyond the filled area on each side, so the
            // gradient's end colors fall just outside the fill.
            r.Inflate(1f, 1f);
            // Opacity percentages become alpha values here, so 100 gives 255 and 50 gives 127
            // after truncation.
            brush = new LinearGradientBrush(r, Color.FromArgb((int)(startOpacity * 2.55f), startColor),
                Color.FromArgb((int)(endOpacity * 2.55f), endColor), angle);
        }

        public override Color GetIconColor()
        {
            // Returns the color of the more opaque end, and the start color when both ends are
            // equally opaque.
            if (startOpacity < endOpacity)
                return endColor;
            else
                return startColor;
        }

        public override StamperLayer Clone()
        {
            // The setters call Update, which returns while the clone has no owner, so the clone
            // keeps its constructor brush until it gets an owner and is updated.
            StamperRectangleLayer l = new StamperRectangleLayer();
            l.Alignment = this.alignment;
            l.Offset = this.offset;
            l.Width = this.width;
            l.Height = this.height;
            l.StartColor = this.startColor;
            l.EndColor = this.endColor;
            l.StartOpacity = this.startOpacity;
            l.EndOpacity = this.endOpacity;
            l.Angle = this.angle;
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
            // The `disposed` flag is inherited from StamperLayer. The finalizer only sets it and
            // does not release the brush.
            if (!disposed)
            {
                if (disposing)
                {
                    //cleanup
                    brush.Dispose();
                }
                disposed = true;
            }
        }

        ~StamperRectangleLayer()
        {
            Dispose(false);
        }

        #endregion
    }
}
