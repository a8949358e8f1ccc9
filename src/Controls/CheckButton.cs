/*
 * Turns a check box into a flat, borderless toggle button. When checked, its background is
 * Root.CheckedColor; otherwise it matches the parent. It paints a one-pixel bevel whose high and
 * low pens swap when the check state changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace VFBPlus2.Controls
{
    public class CheckButton : CheckBox, IVfbPlusControl
    {
        /// <summary>
        /// When true, an unchecked button draws its bevel only while the mouse is over it.
        /// </summary>
        public bool FrameOnMouseOverOnly = false;
        bool mouseOver = false;

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);

            if (this.DesignMode) return;

            // The mouse-over color is kept equal to the back color, so hovering shows no separate
            // highlight; with no parent yet, Root.BackColor is used.
            BackColor = FlatAppearance.MouseOverBackColor =
                Checked ? Root.CheckedColor : 
                (Parent != null ? Parent.BackColor : Root.BackColor);

        }

        public CheckButton()
        {
            TextAlign = ContentAlignment.MiddleCenter;
            Appearance = Appearance.Button;

            FlatStyle = FlatStyle.Flat;
            UseVisualStyleBackColor = false;
            // A zero border leaves the frame to the lines drawn in OnPaint.
            FlatAppearance.BorderSize = 0;

            UpdateInterfaceColors();
        }

        public void UpdateInterfaceColors()
        {
            FlatAppearance.CheckedBackColor = Root.CheckedColor;
            BackColor = FlatAppearance.MouseOverBackColor =
                Checked ? Root.CheckedColor :
                (Parent != null ? Parent.BackColor : Root.BackColor);
        }

        protected override void OnPaint(PaintEventArgs pEvent)
        {
            base.OnPaint(pEvent);

            if (this.DesignMode) return;

            if (FrameOnMouseOverOnly && !Checked && !mouseOver) return;

            // For a 20 by 10 button, the first line runs (0,10), (0,0), (20,0) along left and top,
            // and the second runs (0,9), (19,9), (19,0), since the last row and column sit at
            // Height-1 and Width-1.
            pEvent.Graphics.DrawLines(
            Checked ? Root.FrameHighPen : Root.FrameLowPen,
            new Point[] { new Point(0, Height), new Point(0, 0), new Point(Width, 0)});
            pEvent.Graphics.DrawLines(
            Checked ? Root.FrameLowPen : Root.FrameHighPen,
            new Point[] { new Point(0, Height - 1), new Point(Width - 1, Height - 1), new Point(Width - 1, 0) });
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Read by OnPaint for the FrameOnMouseOverOnly check.
            mouseOver = true;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseOver = false;
        }
    }
}
