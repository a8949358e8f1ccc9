/*
 * Each toolbar item keeps its size, alignment and state flags, and every state setter repaints
 * only the item's Bounds in the parent when the value actually changes. The parent-facing Invoke
 * methods raise events carrying the current SelectedIndex. OnPaint draws the item into its own
 * back buffer in a fixed order (background, the subclass's PaintContent, then the frame) and
 * copies the buffer to the window at Bounds.Location. The label, dropdown and separator subclasses
 * override only PaintContent. The label and separator start disabled, so PaintFrame draws no frame
 * or flyoff mark for them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
    /// <summary>
    /// One item of a ToolbarBase, which lays it out, hit-tests it and asks it to paint.
    /// </summary>
    public class ToolbarControl
    {
        protected ToolbarBase parent;
        protected bool enabled = true;
        protected bool isChecked;
        protected bool mouseOver;
        // Painted first, then copied to the window in one call.
        protected Bitmap backBuffer;
        // Where the content goes in backBuffer; checkedBounds is shifted for the pressed look.
        protected Rectangle contentBounds;
        protected Rectangle checkedBounds;

        int width;
        int height;
        ToolbarAlignment alignment;
        bool checkButton;
        /// <summary>
        /// One tip per entry, indexed by SelectedIndex; may be null, in which case ActiveTooltip
        /// returns null.
        /// </summary>
        string[] tooltips;
        int selectedIndex;

        internal event EventHandler<IndexEventArgs> Click;
        internal event EventHandler<IndexEventArgs> CtrlClick;
        internal event EventHandler<IndexEventArgs> RightClick;
        internal event EventHandler<IndexEventArgs> Flyoff;

        internal ToolbarControl(ToolbarBase parent, int w, int h, ToolbarAlignment alignment, bool flyoff, bool checkButton, string[] tooltips)
        {
            this.parent = parent;
            width = w;
            height = h;
            this.alignment = alignment;
            IsFlyoff = flyoff;
            this.checkButton = checkButton;
            this.tooltips = tooltips;
            // The field, not the property: an override may read fields its constructor has not set yet.
            selectedIndex = 0;

            backBuffer = new Bitmap(w, h);
            // The content square is centred in the buffer and two pixels smaller than the shorter
            // side; for w 26 and h 22, size is 20, contentBounds is (3,1,20,20) and checkedBounds
            // is (4,2,20,20).
            int size = Math.Min(w, h) - 2;
            contentBounds = new Rectangle((w - size) / 2, (h - size) / 2, size, size);
            checkedBounds = contentBounds;
            checkedBounds.Offset(1, 1);
        }

        /// <summary>
        /// Virtual so a subclass can react to selection; InvokeFlyoff assigns through this property
        /// and reads it back for its event.
        /// </summary>
        internal virtual int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; }
        }

        internal int Width { get { return width; } }
        internal int Height { get { return height; } }
        /// <summary>
        /// Where the item sits in the parent's coordinates; both Invalidate and OnPaint depend on
        /// it, and it is empty until assigned.
        /// </summary>
        internal Rectangle Bounds { get; set; }
        internal ToolbarAlignment Alignment { get { return alignment; } }
        internal bool Visible { get; set; } = true;
        internal bool IsFlyoff { get; set; }
        internal bool ImmediateFlyoff { get; set; }
        internal bool Collapsible { get; set; } = true;

        internal bool Enabled
        {
            get { return enabled; }
            set { if (enabled != value) { enabled = value; Invalidate(); } }
        }

        internal bool MouseOver
        {
            get { return mouseOver; }
            set { if (mouseOver != value) { mouseOver = value; Invalidate(); } }
        }

        internal bool IsChecked
        {
            get { return isChecked; }
            set { if (isChecked != value) { isChecked = value; Invalidate(); } }
        }

        /// <summary>
        /// The tip for the selected entry, or the first tip when there is none for it.
        /// </summary>
        internal string ActiveTooltip
        {
            get
            {
                if (tooltips == null || tooltips.Length == 0)
                    return null;
                // An out-of-range index falls back to the first tip: with three tips,
                // SelectedIndex 5 or -1 both give tooltips[0]; a dropdown has one tip, so it
                // always gets that one.
                int i = SelectedIndex;
                return tooltips[i >= 0 && i < tooltips.Length ? i : 0];
            }
        }

        internal void Invalidate()
        {
            parent.Invalidate(Bounds);
        }

        /// <summary>
        /// A Ctrl-click goes to CtrlClick when it has handlers; otherwise a check button flips,
        /// then Click is raised.
        /// </summary>
        internal void InvokeClick(bool ctrl)
        {
            // A Ctrl-click with no CtrlClick handler falls through and acts as a plain click.
            if (ctrl && CtrlClick != null)
            {
                CtrlClick(this, new IndexEventArgs(SelectedIndex));
                return;
            }
            // The toggle happens before Click is raised, so handlers see the new IsChecked.
            if (checkButton)
                IsChecked = !isChecked;
            if (Click != null)
                Click(this, new IndexEventArgs(SelectedIndex));
        }

        internal void InvokeRightClick()
        {
            if (RightClick != null)
                RightClick(this, new IndexEventArgs(SelectedIndex));
        }

        /// <summary>
        /// Picking an entry selects it, and turns a check button on.
        /// </summary>
        internal void InvokeFlyoff(int index)
        {
            // The selection is stored before the check state changes and the event fires, so
            // Flyoff handlers see the picked entry.
            SelectedIndex = index;
            if (checkButton)
                IsChecked = true;
            if (Flyoff != null)
                Flyoff(this, new IndexEventArgs(SelectedIndex));
        }

        internal virtual void OnPaint(Graphics g)
        {
            using (Graphics graphics = Graphics.FromImage(backBuffer))
            {
                // && binds tighter than ||: the item is active when it is checked, or when the
                // pointer is over it while the parent's heldControl is this item.
                bool active = isChecked || mouseOver && parent.heldControl == this;
                PaintBG(graphics, active);
                PaintContent(graphics);
                PaintFrame(graphics, active);
            }
            // The buffer is w by h, the same size as the item, so it is copied unscaled.
            g.DrawImageUnscaled(backBuffer, Bounds.Location);
        }

        protected virtual void PaintContent(Graphics g)
        {
        }

        protected void PaintBG(Graphics g, bool active)
        {
            g.Clear(active ? Root.CheckedColor : Root.BackColor);
        }

        /// <summary>
        /// The flyoff mark, then a raised frame on hover or a sunken one when active, as CheckButton
        /// draws it.
        /// </summary>
        protected void PaintFrame(Graphics g, bool active)
        {
            if (!enabled)
                return;
            if (IsFlyoff)
            {
                // The arrow leg is 4 pixels at 96 DPI and 6 at a factor of 1.5; with width 26,
                // height 22 and s 4, the triangle is (24,16), (24,20), (20,20) in the bottom-right
                // corner.
                int s = (int)(4 * Dpi.DpiScalingFactor);
                g.DrawPolygon(parent.flyoffArrowPen, new Point[] {
                    new Point(width - 2, height - 2 - s), new Point(width - 2, height - 2), new Point(width - 2 - s, height - 2) });
            }
            // Idle items get no frame, only the flyoff mark drawn above.
            if (!active && !mouseOver)
                return;
            // The pens swap between the active and hovered states; the top and left edges run from
            // (0,height) through (0,0) to (width,0).
            g.DrawLines(active ? Root.FrameHighPen : Root.FrameLowPen,
                new Point[] { new Point(0, height), new Point(0, 0), new Point(width, 0) });
            // The bottom and right edges are inset by one pixel so they fall inside the w by h
            // buffer.
            g.DrawLines(active ? Root.FrameLowPen : Root.FrameHighPen,
                new Point[] { new Point(0, height - 1), new Point(width - 1, height - 1), new Point(width - 1, 0) });
        }
    }

    /// <summary>
    /// Text centred in its box; not clickable.
    /// </summary>
    internal class ToolbarLabel : ToolbarControl
    {
        /// <summary>
        /// One centred line, with no wrapping.
        /// </summary>
        static readonly StringFormat format = new StringFormat(StringFormatFlags.NoWrap)
        { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        string text;

        internal ToolbarLabel(ToolbarBase parent, int w, int h, ToolbarAlignment alignment)
            : base(parent, w, h, alignment, false, false, null)
        {
            // Disabled at construction, so PaintFrame returns before drawing a frame.
            enabled = false;
        }

        internal string Text
        {
            get { return text; }
            // Repaints only when the text differs by value.
            set { if (text != value) { text = value; Invalidate(); } }
        }

        protected override void PaintContent(Graphics g)
        {
            if (text != null)
                g.DrawString(text, Control.DefaultFont, Root.ForeBrush, new RectangleF(0, 0, Width, Height), format);
        }
    }

    /// <summary>
    /// Shows the selected title; its flyoff lists all titles.
    /// </summary>
    internal class ToolbarDropdown : ToolbarControl
    {
        /// <summary>
        /// Vertically centred, left aligned, with an ellipsis when a title does not fit.
        /// </summary>
        static readonly StringFormat format = new StringFormat(StringFormatFlags.NoWrap)
        { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };

        string[] titles;

        internal ToolbarDropdown(ToolbarBase parent, int w, int h, ToolbarAlignment alignment, bool flyoff, bool checkButton, string tooltip)
            : base(parent, w, h, alignment, flyoff, checkButton, new string[] { tooltip })
        {
        }

        internal string[] Titles
        {
            get { return titles; }
            // Always repaints, even when the same array is assigned again.
            set { titles = value; Invalidate(); }
        }

        protected override void PaintContent(Graphics g)
        {
            int i = SelectedIndex;
            // Nothing is drawn when there are no titles or the index is out of range.
            if (titles != null && i >= 0 && i < titles.Length)
                g.DrawString(titles[i], Control.DefaultFont, enabled ? Root.ForeBrush : Root.DisabledTextBrush,
                    new RectangleF(2, 0, Width - 4 - (int)(4 * Dpi.DpiScalingFactor), Height), format);
        }
    }

    /// <summary>
    /// An etched vertical line between groups; not clickable.
    /// </summary>
    internal class ToolbarSeparator : ToolbarControl
    {
        /// <summary>
        /// The separator is 6 pixels wide, scaled for DPI, and two pixels taller than an icon.
        /// </summary>
        internal ToolbarSeparator(ToolbarBase parent, ToolbarAlignment alignment)
            : base(parent, (int)(6 * Dpi.DpiScalingFactor), Root.IconProvider.IconSize + 2, alignment, false, false, null)
        {
            // Disabled at construction, so no frame is drawn around the line.
            enabled = false;
        }

        protected override void PaintContent(Graphics g)
        {
            // For width 6, x is 2: a high line at x 2 and a low line at x 3, from y 2 to Height-3,
            // give the etched look.
            int x = Width / 2 - 1;
            g.DrawLine(Root.FrameHighPen, x, 2, x, Height - 3);
            g.DrawLine(Root.FrameLowPen, x + 1, 2, x + 1, Height - 3);
        }
    }

    /// <summary>
    /// Carries the item's SelectedIndex at the time the event is raised.
    /// </summary>
    public class IndexEventArgs : EventArgs
    {
        public readonly int Index;

        public IndexEventArgs(int index)
        {
            Index = index;
        }
    }
}
