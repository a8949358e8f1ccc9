/*
 * Toolbar drawn directly on a native window: WndProc decodes paint, size and mouse messages and
 * hands them to a list of ToolbarControl items that OnLayout packs into left- and right-aligned
 * groups. A left or right press makes the hit control the held control and starts a 10 ms timer
 * that polls the real button state. That way a release that never reaches this window is still
 * delivered as a synthesized button-up message. For flyoff controls the shared Root.FlyoffMenu
 * opens either at once or when clickTimer expires after the native flyoff time. The left-button-up
 * handler then invokes either the chosen menu entry or, if no menu is open, a normal click.
 * Subclasses hook painting, hovering and destruction through the virtual methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace VFBPlus2.Controls
{
    public class ToolbarBase : OverridenWindow, IDisposable
    {
        [DllImport(@"VFBPlus2.dlx", EntryPoint = "GetFlyoffTime")]
        static extern int GetFlyoffTime();

        /// <summary>
        /// Hold delay in milliseconds before a delayed flyoff menu opens, backed directly by
        /// clickTimer's interval, which the constructor takes from the native GetFlyoffTime.
        /// </summary>
        public int FlyoffTime
        {
            get
            {
                return (int)clickTimer.Interval;
            }
            set
            {
                clickTimer.Interval = (double)value;
            }
        }

        /// <summary>
        /// Spacing values scale with the DPI factor and are truncated: at a factor of 1.5 they are
        /// 1, 7 and 3 pixels.
        /// </summary>
        int xPadding = (int)Dpi.DpiScalingFactor;
        int yPadding = (int)(5 * Dpi.DpiScalingFactor);
        int spacing = (int)(2 * Dpi.DpiScalingFactor);

        /// <summary>
        /// The control under a press until its release; null means no press is in progress, which
        /// the button-up handlers rely on to ignore extra releases.
        /// </summary>
        internal ToolbarControl heldControl;
        /// <summary>
        /// The button that started the hold; mouseUpTimer compares it with the live button state
        /// and uses it to choose which up message to synthesize.
        /// </summary>
        private MouseButtons heldMouseButton;
        /// <summary>
        /// The control last found under the pointer, used to place the tooltip on hover.
        /// </summary>
        internal ToolbarControl mouseOverControl;
        internal Pen flyoffArrowPen;

        internal ToolTip toolTip;

        private Timer clickTimer;
        private Timer mouseUpTimer;

        /// <summary>
        /// Order matters: layout places left-aligned controls left to right and right-aligned
        /// controls right to left in this order, and hit tests take the first match.
        /// </summary>
        protected List<ToolbarControl> controls;

        /// <summary>
        /// The area being repainted, captured from the window before each paint.
        /// </summary>
        protected Rectangle updateRect;

        protected bool disposed = false;

        public ToolbarBase()
            : base()
        {
            controls = new List<ToolbarControl>();

            // Fires once per hold, since its handler disables it, to open a delayed flyoff menu.
            clickTimer = new Timer();
            clickTimer.Interval = (double)GetFlyoffTime();
            clickTimer.Elapsed += new ElapsedEventHandler(clickTimer_Elapsed);

            // Has no synchronizing object, so it runs on a timer thread; its handler only polls
            // the button state and sends the up message to this window.
            mouseUpTimer = new Timer();
            mouseUpTimer.Interval = 10.0;
            mouseUpTimer.Elapsed += new ElapsedEventHandler(mouseUpTimer_Elapsed);

            flyoffArrowPen = new Pen(Color.White, 1);
            flyoffArrowPen.Alignment = PenAlignment.Inset;

            toolTip = new ToolTip();
            // The hold ends in the flyoff menu window, which must open on the UI thread.
            clickTimer.SynchronizingObject = toolTip;
        }

        /// <summary>
        /// Example with a 100-pixel client width at scale 1: a 60-wide left control lands at x 1
        /// and moves x to 63, and a 50-wide right control lands at 49 and moves xRight to 47. Since
        /// 47 &lt; 63, the right group shifts 16 pixels right to 65, past the edge, while the left
        /// controls keep their place. Every control sits at yPadding, and alignments other than
        /// Left and Right throw.
        /// </summary>
        protected virtual void OnLayout()
        {
            int x = xPadding;
            int xRight = clientRect.Width - xPadding;

            foreach (var control in controls)
            {
                if (control.Visible)
                {
                    int ctrlX;

                    switch (control.Alignment)
                    {
                        case ToolbarAlignment.Left:
                            ctrlX = x;

                            x += control.Width + spacing;
                            break;
                        case ToolbarAlignment.Right:
                            ctrlX = xRight - control.Width;

                            xRight -= control.Width + spacing;
                            break;
                        default:
                            throw new ApplicationException("Invalid alignment");
                    }

                    control.Bounds = new Rectangle(ctrlX, yPadding, control.Width, control.Height);
                }
            }

            if (xRight < x)
            {
                int move = x - xRight;
                foreach (var control in controls)
                {
                    if (control.Alignment == ToolbarAlignment.Right)
                        control.Bounds = new Rectangle(control.Bounds.X + move, control.Bounds.Y, control.Width, control.Height);
                }
            }
        }

        /// <summary>
        /// Subclasses can leave a control out of painting without removing it from layout or hit
        /// testing, which check Visible directly.
        /// </summary>
        protected virtual bool ShouldPaintControl(ToolbarControl b)
        {
            return b.Visible;
        }

        /// <summary>
        /// Controls outside the update rectangle are skipped.
        /// </summary>
        protected virtual void OnPaint(Graphics g, Rectangle updateRect)
        {
            foreach (var control in controls)
                if (ShouldPaintControl(control) && updateRect.IntersectsWith(control.Bounds))
                    control.OnPaint(g);
        }

        public void PerformLayout()
        {
            OnLayout();
            Invalidate();
        }

        /// <summary>
        /// The client rectangle is refreshed first because OnLayout reads its width.
        /// </summary>
        protected internal virtual void OnSizeChanged()
        {
            UpdateClientRect();
            PerformLayout();
        }

        #region Mouse handlers

        /// <summary>
        /// Only the first visible, enabled control under the point takes the hold, and its bounds
        /// are invalidated so it repaints. The poll timer starts for every press. A flyoff control
        /// either opens the menu at once or restarts clickTimer; stopping the timer first makes a
        /// repeated press count down from zero.
        /// </summary>
        private void OnLMouseDown(short x, short y)
        {
            foreach (var control in controls)
            {
                if (control.Visible && control.Enabled)
                {
                    if (control.Bounds.Contains(x, y))
                    {
                        heldControl = control;
                        Invalidate(control.Bounds);
                        heldMouseButton = MouseButtons.Left;
                        mouseUpTimer.Start();

                        if (control.ImmediateFlyoff)
                        {
                            ShowFlyoff();
                        }
                        else if (control.IsFlyoff)
                        {
                            clickTimer.Stop();
                            clickTimer.Start();
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// heldControl is cleared before any work, so when both the real release and the one
        /// synthesized by mouseUpTimer arrive, the second returns at once.
        /// </summary>
        private void OnLMouseUp(short x, short y)
        {
            if (heldControl == null)
            {
                return;
            }

            var ctrl = heldControl;
            heldControl = null;

            mouseUpTimer.Stop();
            clickTimer.Stop();

            if (Root.FlyoffMenu.Visible)
            {
                Root.FlyoffMenu.Hide();
                toolTip.Hide();

                // The pointer's y is shifted by Root.ToolbarHeight before testing the menu's
                // bounds; releasing outside the menu only closes it.
                if (Root.FlyoffMenu.Bounds.Contains(x, y - Root.ToolbarHeight))
                {
                    ctrl.InvokeFlyoff(Root.FlyoffMenu.SelectedIndex);
                }
            }
            else
            {
                // With no menu open, a click counts only if the release is still over the pressed
                // control; InvokeClick gets true only when Ctrl is the sole modifier held.
                if (ctrl.Bounds.Contains(x, y))
                {
                    ctrl.InvokeClick(Control.ModifierKeys == Keys.Control);
                }
            }

            ctrl.Invalidate();
        }

        /// <summary>
        /// Same hit test as the left press, but a right press never opens a flyoff.
        /// </summary>
        private void OnRMouseDown(short x, short y)
        {
            foreach (var control in controls)
            {
                if (control.Visible && control.Enabled)
                {
                    if (control.Bounds.Contains(x, y))
                    {
                        heldControl = control;
                        Invalidate(control.Bounds);
                        heldMouseButton = MouseButtons.Right;
                        mouseUpTimer.Start();

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The right click fires only when the release is over the pressed control.
        /// </summary>
        private void OnRMouseUp(short x, short y)
        {
            if (heldControl != null)
            {
                var ctrl = heldControl;
                heldControl = null;

                mouseUpTimer.Stop();

                if (ctrl.Bounds.Contains(x, y))
                {
                    ctrl.InvokeRightClick();
                }

                ctrl.Invalidate();
            }
        }


        /// <summary>
        /// The control under the pointer gets the hover flag unless the flyoff menu is open, and
        /// the loop continues so every other control has its flag cleared. Moving onto a different
        /// control hides the tooltip, and a visible tooltip follows just below the hovered control.
        /// When no control is under the pointer, the tip is cleared.
        /// </summary>
        void OnMouseMove(short x, short y)
        {
            foreach (var control in controls)
            {
                if (control.Visible)
                {
                    if (control.Bounds.Contains(x, y))
                    {
                        control.MouseOver = !Root.FlyoffMenu.Visible;
                        if (mouseOverControl != control)
                        {
                            mouseOverControl = control;
                            toolTip.Hide();
                        }
                        if (toolTip.Visible)
                            toolTip.Location = ClientToScreen(control.Bounds.Location + new Size(0, control.Height + this.xPadding));
                        continue;
                    }
                }

                if (mouseOverControl == control) mouseOverControl = null;
                control.MouseOver = false;
            }
            if (mouseOverControl == null)
                toolTip.ClearTip();
        }

        #endregion

        /// <summary>
        /// Clips the toolbar's client area to the main window's client area, so layout never uses
        /// width beyond it.
        /// </summary>
        internal override void UpdateClientRect()
        {
            base.UpdateClientRect();
            clientRect.Intersect(Root.MainWindow.clientRect);
        }

        #region Misc methods

        /// <summary>
        /// Requires a held control. Buttons supply images and dropdowns supply titles; the
        /// control's hover state is cleared, and the menu opens at the control's x with the
        /// control's current selection preselected.
        /// </summary>
        void ShowFlyoff()
        {
            if (heldControl is ToolbarButton)
                Root.FlyoffMenu.Images = (heldControl as ToolbarButton).EnabledImages;
            else if (heldControl is ToolbarDropdown)
                Root.FlyoffMenu.Strings = (heldControl as ToolbarDropdown).Titles;

            heldControl.MouseOver = false;

            Root.FlyoffMenu.SelectedIndex = heldControl.SelectedIndex;
            Root.FlyoffMenu.Show(heldControl.Bounds.X, 0);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Disabling the timer means each hold opens at most one delayed menu.
        /// </summary>
        private void clickTimer_Elapsed(object sender, EventArgs e)
        {
            clickTimer.Enabled = false;

            // The hold may already have ended, or the menu may already be open, by the time this
            // fires.
            if (heldControl != null && heldControl.IsFlyoff && !Root.FlyoffMenu.Visible)
            {
                ShowFlyoff();
            }
        }

        void mouseUpTimer_Elapsed(object sender, EventArgs e)
        {
            // Any difference from the held button, whether a release or an extra button pressed,
            // ends the hold.
            if (Control.MouseButtons != heldMouseButton)
            {
                mouseUpTimer.Stop();

                Point pos = this.ScreenToClient(Cursor.Position);
                // Packs the client position the way WndProc unpacks it, with y in the high 16 bits
                // and x in the low 16: e.g. (10, 20) becomes 0x0014000A.
                IntPtr lParam = (IntPtr)((pos.Y << 16) + (pos.X & 0xFFFF));

                switch (heldMouseButton)
                {
                    // These are the button-up codes WndProc handles, so the synthesized release
                    // follows the same path as a real one.
                    case MouseButtons.Left: SendMessage(this.Handle, 0x202, IntPtr.Zero, lParam); break;
                    case MouseButtons.Right: SendMessage(this.Handle, 0x205, IntPtr.Zero, lParam); break;
                }
            }
        }

        #endregion

        #region Windows message handling

        protected override void WndProc(ref Message m)
        {
            // Once the window is destroyed, messages go straight to the base handler.
            if (active)
            {
                switch (m.Msg)
                {
                    // These two messages are consumed without reaching the base handler.
                    case 0x207:
                    case 0x208:
                        {
                            break;
                        }
                    case 0x008: // WM_KILLFOCUS
                        {
                            if (toolTip.Visible) toolTip.Hide();
                            break;
                        }
                    // The flag is cleared before base processing, so messages arriving during
                    // destruction bypass the toolbar's handling.
                    case WM_DESTROY:
                        {
                            active = false;

                            base.WndProc(ref m);

                            OnDestroy();

                            break;
                        }
                    // Layout runs after the base handler has processed the resize.
                    case WM_SIZE:
                        {
                            base.WndProc(ref m);

                            OnSizeChanged();

                            break;
                        }
                    // The update rectangle is read before the base handler runs; the controls are
                    // then drawn with a new Graphics over whatever the base painted.
                    case 0x000F:// WM_PAINT
                        {
                            RECT r = new RECT();
                            GetUpdateRect(Handle, ref r, false);
                            updateRect = r.ToRectangle();

                            OnPrePaint(updateRect);

                            base.WndProc(ref m);

                            using (Graphics g = Graphics.FromHwnd(Handle))
                            {
                                OnPaint(g, updateRect);
                            }
                            break;
                        }
                    case 0x200: // WM_MOUSEMOVE
                        {
                            if (!mouseInClient)
                            {
                                mouseInClient = true;

                                // Request WM_MOUSELEAVE notification
                                TrackMouseEvent(ref tme);
                            }

                            // The low and high words are cast to short so positions left of or
                            // above the window stay negative.
                            OnMouseMove((short)m.LParam, (short)((int)m.LParam >> 16));

                            break;
                        }
                    case 0x201: // WM_LBUTTONDOWN
                        {
                            OnLMouseDown((short)m.LParam, (short)((int)m.LParam >> 16));
                            break;
                        }
                    case 0x0202: // WM_LBUTTONUP
                        {
                            OnLMouseUp((short)m.LParam, (short)((int)m.LParam >> 16));
                            break;
                        }
                    case 0x204: // WM_RBUTTONDOWN
                        {
                            OnRMouseDown((short)m.LParam, (short)((int)m.LParam >> 16));
                            break;
                        }
                    case 0x205: // WM_RBUTTONUP
                        {
                            OnRMouseUp((short)m.LParam, (short)((int)m.LParam >> 16));
                            break;
                        }
                    case 0x2A3: // WM_MOUSELEAVE
                        {
                            // Clearing mouseInClient makes the next mouse move request leave
                            // tracking again.
                            base.WndProc(ref m);

                            mouseInClient = false;
                            if (toolTip.Visible) toolTip.Hide();

                            break;
                        }
                    case 0x2A1: // WM_MOUSEHOVER
                        {
                            base.WndProc(ref m);

                            // The tip opens below the hovered control, as a mouse move keeps it.
                            if (mouseOverControl != null)
                                toolTip.Location = ClientToScreen(mouseOverControl.Bounds.Location + new Size(0, mouseOverControl.Height + this.xPadding));
                            OnMouseHover();

                            // Hover tracking ends after one hover message, so it is requested
                            // again to get the next hover.
                            TrackMouseEvent(ref tme);

                            break;
                        }
                    default:
                        {
                            base.WndProc(ref m);
                            break;
                        }
                }
            }
            else
                base.WndProc(ref m);
        }

        /// <summary>
        /// Empty hook for subclasses, called on each hover after the tooltip is placed.
        /// </summary>
        protected virtual void OnMouseHover()
        {

        }

        /// <summary>
        /// Clears the handle so the wrapper no longer refers to the destroyed window.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Hwnd = IntPtr.Zero;
        }

        /// <summary>
        /// Empty hook called with the update rectangle before the base handler paints.
        /// </summary>
        protected virtual void OnPrePaint(Rectangle updateRect)
        {

        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs the managed path of Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Runs only once; the timers, pen and tooltip are released only when disposing is true, and
        /// the handle is cleared either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;

                if (disposing)
                {
                    mouseUpTimer.Dispose();
                    mouseUpTimer = null;

                    clickTimer.Dispose();
                    clickTimer = null;

                    flyoffArrowPen.Dispose();

                    toolTip.Dispose();
                    toolTip = null;
                }

                Hwnd = IntPtr.Zero;
            }
        }

        #endregion
    }
}
