/*
 * Hand-drawn horizontal slider whose value maps linearly onto the client width. The span between
 * the default value and the current value is filled with a vertical gradient, small triangles mark
 * the value at the top and bottom edges, and an optional caption is drawn over it. A left press or
 * drag sets the value from the pointer's x position and raises ValueChanged through UpdateValue,
 * while a right press restores the default. Colors come from Root's colors through
 * UpdateInterfaceColors, which the constructor calls and which can be called again to re-theme the
 * control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
    public class Slider : UserControl, IVfbPlusControl
    {
        #region Properties

        /// <summary>
        /// The range the value is clamped into, and the range that ValueToLocation and
        /// LocationToValue map onto the client width.
        /// </summary>
        private float minimum;
        private float maximum;
        /// <summary>
        /// Anchor of the highlighted span; a right press returns the value here.
        /// </summary>
        private float defaultValue;
        private float value;

        /// <summary>
        /// Tints cached by UpdateInterfaceColors; OnPaint only reads them.
        /// </summary>
        Color defaultMarkerColor;

        Color highlightEnabledColor;
        Color highlightDisabledColor;

        /// <summary>
        /// Set by a left press and cleared by any button release; a mouse move changes the value
        /// only while it is set.
        /// </summary>
        bool dragging;

        #endregion

        public event EventHandler ValueChanged;

        #region GUI Properties

        public float Minimum
        {
            get { return this.minimum; }
            set { this.minimum = value; this.Invalidate(true); }
        }

        public float Maximum
        {
            get { return this.maximum; }
            set { this.maximum = value; this.Invalidate(true); }
        }

        public float DefaultValue
        {
            get { return this.defaultValue; }
            set { this.defaultValue = value; this.Invalidate(true); }
        }

        public float Value
        {
            get { return this.value; }
            // Out-of-range input is clamped before comparing, e.g. with range 0..1 a value of 1.4
            // stores 1. An unchanged result skips the repaint. The setter itself never raises
            // ValueChanged; only the mouse handlers do.
            set
            {
                float v = Math.Min(Math.Max(value, this.minimum), this.maximum);
                if (v != this.value)
                {
                    this.value = v;
                    this.Invalidate(true);
                }
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; this.Invalidate(true); }
        }

        #endregion

        #region Constructors

        public Slider()
            : base()
        {
            // Marker and highlight positions depend on the width, so a resize must repaint the
            // whole control.
            ResizeRedraw = true;

            this.minimum = 0.0f;
            this.maximum = 1.0f;
            this.defaultValue = 0.0f;

            UpdateInterfaceColors();

            this.DoubleBuffered = true;
        }

        #endregion

        #region Colors

        /// <summary>
        /// Can be called again after Root's colors change; it does not invalidate, so the new tints
        /// appear on the next paint.
        /// </summary>
        public void UpdateInterfaceColors()
        {
            this.BackColor = Root.BackColor;
            this.ForeColor = Root.ForeColor;

            defaultMarkerColor = MultiplyColor(ForeColor, 0.6f);

            highlightDisabledColor = MultiplyColor(BackColor, 0.7f);
            highlightEnabledColor = MultiplyColor(ForeColor, 0.7f);
        }

        /// <summary>
        /// Scales each RGB channel by m, truncating and clamping to 0..255, and returns an opaque
        /// color, dropping the input's alpha; e.g. a channel of 200 at 0.6 gives 120.
        /// </summary>
        private static Color MultiplyColor(Color c, float m)
        {
            return Color.FromArgb(
                (byte)Math.Max(0, Math.Min(255, (int)(c.R * m))),
                (byte)Math.Max(0, Math.Min(255, (int)(c.G * m))),
                (byte)Math.Max(0, Math.Min(255, (int)(c.B * m))));
        }

        #endregion

        #region Event Handlers

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // ValueToLocation clamps both positions into the client width, so the highlight never
            // starts left of 0.
            int nDefaultValueLocation = ValueToLocation(defaultValue);
            int nValueLocation = ValueToLocation(value);

            int nBarHeight = ClientSize.Height - 1;

            Rectangle highlightRectangle = Rectangle.Empty;

            // The highlight spans between the two positions whichever side the value is on; when
            // the value equals the default, no rectangle is drawn.
            if (value < defaultValue)
            {
                highlightRectangle = new Rectangle(nValueLocation, 0, nDefaultValueLocation - nValueLocation, nBarHeight);
            }
            else if (value > defaultValue)
            {
                highlightRectangle = new Rectangle(nDefaultValueLocation, 0, nValueLocation - nDefaultValueLocation, nBarHeight);
            }

            if (highlightRectangle.Width > 0 && highlightRectangle.Height > 0)
            {
                var color = Enabled ? highlightEnabledColor : highlightDisabledColor;

                // The gradient is laid out over the whole client rectangle at -90 degrees, so the
                // fill fades vertically between the highlight color and BackColor whatever the
                // highlight's width.
                using (var brush = new LinearGradientBrush(ClientRectangle, color, BackColor, -90))
                {
                    e.Graphics.FillRectangle(brush, highlightRectangle);
                }
            }

            using (var brush = new SolidBrush(defaultMarkerColor))
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // Two 4-pixel-wide, 3-pixel-tall triangles, one hanging from the top edge and one
                // rising from the bottom, point at the value position.
                e.Graphics.FillPolygon(brush, new[] { new Point(nValueLocation - 2, 0), new Point(nValueLocation + 2, 0), new Point(nValueLocation, 3) });
                e.Graphics.FillPolygon(brush, new[] { new Point(nValueLocation - 2, nBarHeight), new Point(nValueLocation + 2, nBarHeight), new Point(nValueLocation, nBarHeight - 3) });
            }

            // Captions are not painted in the designer.
            if (!string.IsNullOrEmpty(Text) && !DesignMode)
            {
                // At the default value, or when disabled, the caption is drawn plainly; otherwise
                // it takes the guides color over a shadow offset by 1 pixel.
                if (this.value == this.defaultValue || !this.Enabled)
                {
                    var brush = Enabled ? Root.ForeBrush : Root.DisabledTextBrush;
                    e.Graphics.DrawString(Text, Font, brush, ClientRectangle);
                }
                else
                {
                    var guidesColor = Root.Settings.guidesColor;
                    // The shadow contrasts with the guides color's brightest channel: e.g. (200,
                    // 40, 40) has a maximum of 200, which is at least 128, so the shadow is black.
                    var textOutlineBrush = (Math.Max(guidesColor.R, Math.Max(guidesColor.G, guidesColor.B)) >= 128) ? Brushes.Black : Brushes.White;
                    {
                        var shadowBox = (RectangleF)ClientRectangle;

                        shadowBox.Offset(1.0f, 1.0f);

                        e.Graphics.DrawString(Text, Font, textOutlineBrush, shadowBox);

                        using (var brush = new SolidBrush(Root.Settings.guidesColor))
                            e.Graphics.DrawString(Text, Font, brush, ClientRectangle);
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The value jumps to the pressed position before dragging begins, so a click
                // without movement also sets it.
                UpdateValue(LocationToValue(e.X));
                dragging = true;
                Cursor = Cursors.SizeWE;
            }
            else if (e.Button == MouseButtons.Right)
            {
                // ResetValue sets Value without notifying, so ValueChanged is raised here
                // directly.
                ResetValue();

                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                UpdateValue(LocationToValue(e.X));
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any released button ends a drag.
            dragging = false;
            Cursor = Cursors.Default;

            base.OnMouseUp(e);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Maps a value to an x pixel: e.g. with range 0..1 and width 200, a value of 0.25 gives
        /// 50. The value is clamped first, so the result stays within 0..width.
        /// </summary>
        private int ValueToLocation(float value)
        {
            value = Math.Max(minimum, Math.Min(maximum, value));

            return (int)(((value - minimum) / (maximum - minimum)) * ClientSize.Width);
        }
        /// <summary>
        /// Inverse mapping, left unclamped: x = -20 on a 200-pixel width gives -0.1, which the
        /// Value setter then clamps to minimum.
        /// </summary>
        private float LocationToValue(int location)
        {
            float dragRatio = (float)location / (float)this.ClientSize.Width;
            float range = maximum - minimum;

            float newValue = minimum + (dragRatio * range);

            return newValue;
        }

        #endregion

        /// <summary>
        /// Compares against the current value before the setter clamps, and raises ValueChanged
        /// after storing.
        /// </summary>
        private void UpdateValue(float value)
        {
            if (this.Value != value)
            {
                this.Value = value;

                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Does not raise ValueChanged; callers that need notification raise it themselves, as the
        /// right-press handler does.
        /// </summary>
        public void ResetValue()
        {
            Value = defaultValue;
        }
    }
}
