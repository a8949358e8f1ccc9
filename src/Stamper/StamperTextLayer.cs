/*
 * Renders a line of text as a vector path, with an optional drop shadow, glow and outline stroke.
 * Update builds the GraphicsPath `gp` from displayText and the current font, then moves it into
 * place from the owner's image size, Alignment and Offset, and copies its extent into `bounds`.
 * Paint fills and strokes that stored path in layers. Setters that change the geometry (text, font
 * family, style and size) rebuild the font through UpdateFont and call Update. Color, opacity and
 * effect setters only store values that Paint reads directly. Setting Text also asks the owner to
 * resolve the text again.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;

using Rm = VFBPlus2.Stamper.Resources;

namespace VFBPlus2.Stamper
{
    public class StamperTextLayer : StamperLayer, IDisposable
    {
        private static string defaultText = Rm.StamperTextLayerName;

        //properties backers
        [XmlIgnore]
        internal bool PendingResolve
        {
            get { return pendingResolve; }
            set { pendingResolve = value; }
        }

        //source
        private string text;
        /// <summary>
        /// Plain storage for other code. This class never reads it.
        /// </summary>
        internal string TemporaryText
        {
            get { return temporaryText; }
            set { temporaryText = value; }
        }

        //interpreter
        internal string DisplayText
        {
            get { return displayText; }
            set { displayText = value; Update(); }
        }

        private string temporaryText;
        private string displayText;
        private bool pendingResolve;

        //style
        private Font font;
        private bool bold, italic, underline;
        private Color foreColor;
        /// <summary>
        /// Owned by the layer and reused: Update resets and refills it rather than creating a new
        /// path.
        /// </summary>
        private GraphicsPath gp;
        private int opacity;

        private bool strokeEnabled;
        private int strokeWidth;
        private Color strokeColor;
        private int strokeOpacity;

        private bool glowEnabled;
        private int glowWidth;
        private Color glowColor;
        private int glowOpacity;

        private bool dropEnabled;
        private int dropDistance;
        private Color dropColor;
        private int dropOpacity;
        private int dropDirection;

        public string Text
        {
            get { return text; }
            set
            {
                if (value == text) return;
                
                // The layer name follows the text, so the layer is labelled by its content.
                text = displayText = name = value;

                if (owner != null)
                {
                    // The owner is asked to resolve the text again before the path is rebuilt from
                    // the raw displayText just assigned.
                    owner.RequestResolve();
                    Update();
                }
            }
        }

        public string Family
        {
            get { return font.FontFamily.Name; }
            set
            {
                if (value == font.FontFamily.Name) return;
                // The current size is kept and only the family changes, and UpdateFont reapplies
                // the stored bold, italic and underline flags.
                UpdateFont(value, font.Size);
                Update();
            }
        }

        public bool Bold
        {
            get { return bold; }
            set
            {
                if (value == bold) return;
                bold = value;
                UpdateFont(font.FontFamily.Name, font.Size);
                Update();
            }
        }

        public bool Italic
        {
            get { return italic; }
            set
            {
                if (value == italic) return;
                italic = value;
                UpdateFont(font.FontFamily.Name, font.Size);
                Update();
            }
        }

        public bool Underline
        {
            get { return underline; }
            set
            {
                if (value == underline) return;
                underline = value;
                UpdateFont(font.FontFamily.Name, font.Size);
                Update();
            }
        }

        public float Size
        {
            get { return font.Size; }
            set
            {
                if (value == font.Size) return;
                UpdateFont(font.FontFamily.Name, value);
                Update();
            }
        }

        [XmlIgnore]
        public Color ForeColor
        {
            get { return foreColor; }
            // No Update here, because color and opacity do not change the path's geometry and
            // Paint reads them on every call.
            set { foreColor = value; }
        }

        public string ForeColorXML
        {
            get { return StamperSerialization.SerializeColor(foreColor); }
            set { foreColor = StamperSerialization.DeSerialiazeColor(value); }
        }

        public int Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        #region Stroke
        public bool StrokeEnabled
        {
            get { return strokeEnabled; }
            set { strokeEnabled = value; }
        }

        public int StrokeWidth
        {
            get { return strokeWidth; }
            set { strokeWidth = value; }
        }

        [XmlIgnore]
        public Color StrokeColor
        {
            get { return strokeColor; }
            set { strokeColor = value; }
        }

        public string StrokeColorXML
        {
            get { return StamperSerialization.SerializeColor(strokeColor); }
            set { strokeColor = StamperSerialization.DeSerialiazeColor(value); }
        }

        public int StrokeOpacity
        {
            get { return strokeOpacity; }
            set { strokeOpacity = value; }
        }
        #endregion

        #region Glow
        public bool GlowEnabled
        {
            get { return glowEnabled; }
            set { glowEnabled = value; }
        }

        public int GlowWidth
        {
            get { return glowWidth; }
            set { glowWidth = value; }
        }

        [XmlIgnore]
        public Color GlowColor
        {
            get { return glowColor; }
            set { glowColor = value; }
        }

        public string GlowColorXML
        {
            get { return StamperSerialization.SerializeColor(glowColor); }
            set { glowColor = StamperSerialization.DeSerialiazeColor(value); }
        }

        public int GlowOpacity
        {
            get { return glowOpacity; }
            set { glowOpacity = value; }
        }
        #endregion

        #region Drop
        public bool DropEnabled
        {
            get { return dropEnabled; }
            set { dropEnabled = value; }
        }

        public int DropDistance
        {
            get { return dropDistance; }
            set { dropDistance = value; }
        }

        public int DropDirection
        {
            get { return dropDirection; }
            set { dropDirection = value; }
        }

        [XmlIgnore]
        public Color DropColor
        {
            get { return dropColor; }
            set { dropColor = value; }
        }

        public string DropColorXML
        {
            get { return StamperSerialization.SerializeColor(dropColor); }
            set { dropColor = StamperSerialization.DeSerialiazeColor(value); }
        }

        public int DropOpacity
        {
            get { return dropOpacity; }
            set { dropOpacity = value; }
        }
        #endregion

        public StamperTextLayer()
        {
            selected = false;
            enabled = true;

            // All three strings start out as the default caption, matching what the Text setter
            // keeps in sync.
            text = displayText = name = defaultText;

            bold = italic = underline = false;
            alignment = ContentAlignment.BottomRight;
            foreColor = Color.FromArgb(250, 250, 250);
            font = new Font(SystemFonts.DefaultFont.FontFamily, 16, FontStyle.Regular);
            opacity = 100;
            offset = new Point(-5, -5);

            strokeEnabled = true;
            strokeColor = Color.FromArgb(64, 64, 64);
            strokeWidth = 3;
            strokeOpacity = 100;

            glowEnabled = false;
            glowWidth = 12;
            glowColor = Color.SkyBlue;
            glowOpacity = 100;

            dropEnabled = false;
            dropDistance = 5;
            // Directions are degrees clockwise from straight up, as the trace in Paint shows.
            dropDirection = 45 + 90; //down right
            dropColor = Color.DarkGray;
            dropOpacity = 50;

            // An empty path. It gets filled on the first Update that runs with an owner.
            gp = new GraphicsPath();
        }

        public override void Paint(Graphics g, bool showSelectionFrame, Pen linePen, Pen controlPen)
        {
            // The effects are drawn from back to front: shadow, glow, stroke, then the fill on
            // top, so each later pass covers the earlier ones.
            if (dropEnabled)
            {
                //drop
                using (SolidBrush dropBrush = new SolidBrush(Color.FromArgb((int)(dropOpacity * 2.55f), dropColor)))
                using (GraphicsPath p = ((GraphicsPath)gp.Clone()))
                using (Matrix m = new Matrix())
                {
                    // For direction 135 and distance 5, sin gives about 3.54 and -cos gives about
                    // +3.54, so the shadow copy moves right and down. Direction 0 moves it
                    // straight up by 5.
                    double r = ((double)dropDirection * Math.PI) / 180.0;
                    float dx = (float)(Math.Sin(r) * dropDistance);
                    float dy = -(float)(Math.Cos(r) * dropDistance);
                    m.Translate(dx, dy);
                    p.Transform(m);
                    g.FillPath(dropBrush, p);
                }
            }

            if (glowEnabled)
            {
                //glow
                int penAlpha = (int)Math.Ceiling((double)((glowOpacity * 2.55f)
                    / Math.Max((glowWidth / 1.5f), 1f)));
                using (Pen p = new Pen(Color.FromArgb(penAlpha, glowColor)))
                {
                    p.LineJoin = LineJoin.Round;
                    p.Alignment = PenAlignment.Outset;
                    // Draws the path with pens of widths 1 up to glowWidth. The overlapping passes
                    // build up alpha nearest the outline, so the glow is strongest there.
                    for (int i = 1; i <= glowWidth; i++)
                    {
                        p.Width = i;
                        g.DrawPath(p, gp);
                    }
                }
            }

            if (strokeEnabled)
            {
                //stroke
                using (Pen strokePen = new Pen(Color.FromArgb((int)(strokeOpacity * 2.55f), strokeColor), strokeWidth))
                {
                    strokePen.Alignment = PenAlignment.Outset;
                    strokePen.LineJoin = LineJoin.Round;
                    g.DrawPath(strokePen, gp);
                }
            }

            //draw the text itself
            using (SolidBrush foreBrush = new SolidBrush(Color.FromArgb(
                (int)(opacity * 2.55f), foreColor)))
            {
                g.FillPath(foreBrush, gp);
            }

            if (selected & showSelectionFrame)
            {
                // The frame follows the path's current extent, grown by 2 pixels, rather than the
                // stored bounds.
                Rectangle r = Rectangle.Truncate(gp.GetBounds());
                r.Inflate(2, 2);
                g.DrawRectangle(controlPen, r);
                g.DrawRectangle(linePen, r);
            }
        }

        public override void Update()
        {
            // Without an owner there is no image size to place against, so the path and bounds are
            // left as they were.
            if (owner == null) return;

            gp.Reset();
            PointF p = PointF.Empty;

            //generate path for text

            gp.AddString(displayText, font.FontFamily, (int)font.Style,
                font.Height, new PointF(0, 0),
                StringFormat.GenericTypographic);

            //move the text into place
            RectangleF textBounds = gp.GetBounds();
            // The 2-pixel margin applies only to placement. For BottomRight on 1920×1080 with a
            // 120×30 inflated size and Offset (-5,-5), the top-left of the margin box ends up at
            // (1795, 1045).
            textBounds.Inflate(2, 2);
            SizeF textSize = textBounds.Size;
            Size s = owner.ImageSize;

            switch (alignment)
            {
                case ContentAlignment.BottomCenter:
                    p = new PointF(s.Width / 2 - textSize.Width / 2, s.Height - textSize.Height);
                    break;
                case ContentAlignment.BottomLeft:
                    p = new PointF(0, s.Height - textSize.Height);
                    break;
                case ContentAlignment.BottomRight:
                    p = new PointF(s.Width - textSize.Width, s.Height - textSize.Height);
                    break;
                case ContentAlignment.MiddleCenter:
                    p = new PointF(s.Width / 2 - textSize.Width / 2, s.Height / 2 - textSize.Height / 2);
                    break;
                case ContentAlignment.MiddleLeft:
                    p = new PointF(0, s.Height / 2 - textSize.Height / 2);
                    break;
                case ContentAlignment.MiddleRight:
                    p = new PointF(s.Width - textSize.Width,
                        s.Height / 2 - textSize.Height / 2);
                    break;
                case ContentAlignment.TopCenter:
                    p = new PointF(s.Width / 2 - textSize.Width / 2, 0);
                    break;
                case ContentAlignment.TopLeft:
                    p = new PointF(0, 0);
                    break;
                case ContentAlignment.TopRight:
                    p = new PointF(s.Width - textSize.Width, 0);
                    break;
            }

            using (Matrix m = new Matrix())
            {
                // The first translation moves the margin box's corner to the origin, and the
                // second moves it to the aligned point plus Offset.
                m.Translate(-textBounds.Location.X, -textBounds.Location.Y);
                m.Translate(p.X + offset.X, p.Y + offset.Y);
                gp.Transform(m);
                // Bounds hold the tight path extent, which sits 2 pixels inside the margin box
                // used for placement.
                bounds = gp.GetBounds();
            }
        }

        private void UpdateFont(string familyName, float size)
        {
            // The old font is released first, so every call must be followed by the assignment at
            // the end of this method.
            font.Dispose();

            FontFamily testFamily = null;
            // A family name that cannot be constructed falls back to the generic sans-serif
            // family.
            try { testFamily = new FontFamily(familyName); }
            catch { testFamily = FontFamily.GenericSansSerif; }

            FontStyle style = FontStyle.Regular;
            // Bold is applied when requested and available. It is also forced when the family has
            // no Regular style but does offer Bold, so that a usable style is chosen. Italic below
            // follows the same rule.
            if ((bold && testFamily.IsStyleAvailable(FontStyle.Bold))
                || (!testFamily.IsStyleAvailable(FontStyle.Regular)
                    && testFamily.IsStyleAvailable(FontStyle.Bold)))
            {
                style = style | FontStyle.Bold;
            }
            if ((italic && testFamily.IsStyleAvailable(FontStyle.Italic))
                || (!testFamily.IsStyleAvailable(FontStyle.Regular)
                   && testFamily.IsStyleAvailable(FontStyle.Italic)))
            {
                style = style | FontStyle.Italic;
            }
            // Underline is added only on request. A family that cannot underline ignores the
            // request.
            if (underline && testFamily.IsStyleAvailable(FontStyle.Underline))
            {
                style = style | FontStyle.Underline;
            }

            // The font keeps using the family object (under Mono a disposed one breaks the path).
            font = new Font(testFamily, size, style);
        }

        public override Color GetIconColor()
        {
            return foreColor;
        }

        public override StamperLayer Clone()
        {
            // The clone keeps no owner, so each setter's Update returns at once. The font setters
            // still rebuild the font on each call, with Size last so it is applied on top of the
            // copied family and styles.
            StamperTextLayer l = new StamperTextLayer();
            l.Alignment = this.alignment;
            l.Offset = this.offset;
            l.Text = this.text;
            l.Family = this.Family;
            l.Bold = this.bold;
            l.Italic = this.italic;
            l.Underline = this.underline;
            l.Size = this.Size;
            l.ForeColor = this.foreColor;
            l.Opacity = this.opacity;
            l.StrokeEnabled = this.strokeEnabled;
            l.StrokeWidth = this.strokeWidth;
            l.StrokeColor = this.strokeColor;
            l.StrokeOpacity = this.strokeOpacity;
            l.GlowEnabled = this.glowEnabled;
            l.GlowWidth = this.glowWidth;
            l.GlowColor = this.glowColor;
            l.GlowOpacity = this.glowOpacity;
            l.DropEnabled = this.dropEnabled;
            l.DropDistance = this.dropDistance;
            l.DropDirection = this.dropDirection;
            l.DropColor = this.dropColor;
            l.DropOpacity = this.dropOpacity;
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
            // Releases the font and path only on an explicit Dispose. The finalizer's call only
            // sets the inherited flag.
            if (!disposed)
            {
                if (disposing)
                {
                    //cleanup
                    font.Dispose();
                    gp.Dispose();
                }
                disposed = true;
            }
        }

        ~StamperTextLayer()
        {
            Dispose(false);
        }

        #endregion
    }
}
