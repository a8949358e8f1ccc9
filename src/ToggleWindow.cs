/*
 * Lets a window trade places with the main frame buffer window through a single toggle button.
 * ToggleBar draws that button on a window's toolbar and raises TogglePressed when it is clicked.
 * ToggleWindow wraps the outer window, keeps its background and rollout area painted, and on
 * toggle swaps roles with Root.MainWindow. The swap hands this window's child handles to
 * Root.MainWindow, Root.VFB and Root.Toolbar. The previous main window becomes a new ToggleWindow
 * in Root.ToggleWindows, so windows move between the two roles each time the button is pressed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using VFBPlus2.Controls;
namespace VFBPlus2
{
    public class ToggleBar : ToolbarBase
    {
        /// <summary>
        /// The only control on this bar; its click is passed on as TogglePressed.
        /// </summary>
        ToolbarButton btnToggle;

        public event EventHandler TogglePressed;

        internal ToggleBar()
        {         
            Bitmap icon = Root.IconProvider.GetIcon(IconType.Toggle);

            btnToggle = new ToolbarButton(
                this,
                Root.Toolbar.ButtonSize,
                Root.Toolbar.ButtonSize,
                ToolbarAlignment.Right,
                false,
                false,
                new string[] {Resources.btnToggleTT},
                icon,
                new Bitmap[] {icon});

            btnToggle.Click += new EventHandler<IndexEventArgs>(btnToggle_Click);
            controls.Add(btnToggle);
        }

        /// <summary>
        /// Raises the event with the bar itself as sender.
        /// </summary>
        void btnToggle_Click(object sender, EventArgs e)
        {
            if (TogglePressed != null)
                TogglePressed(this, EventArgs.Empty);
        }

       

        /// <summary>
        /// Acts only when the handle actually changes. A non-zero handle marks the bar active and
        /// lays out its button, while a zero handle leaves active as it was.
        /// </summary>
        public override IntPtr Hwnd
        {
            set
            {
                if (this.Handle != value)
                {                   
                    base.Hwnd = value;
                    if (value != IntPtr.Zero)
                    {
                        active = true;
                        OnSizeChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Tooltips are shown only for the toggle button, the sole control on this bar.
        /// </summary>
        protected override void OnMouseHover()
        {
            if (mouseOverControl == btnToggle)
            {
                toolTip.SetTip(btnToggle.ActiveTooltip);
            }
        }

        internal void SetToggleEnabled(bool state)
        {
            btnToggle.Enabled = state;
        }

        /// <summary>
        /// The base is disposed first. Removing a newly built delegate still detaches the handler,
        /// because delegates compare equal by target and method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                btnToggle.Click -= new EventHandler<IndexEventArgs>(btnToggle_Click);
                btnToggle = null;
            }
        }
    }

    public class ToggleWindow : ToolbarBase
    {
        /// <summary>
        /// Win32 message sent when a window is about to be shown or hidden.
        /// </summary>
        const int WM_SHOWWINDOW = 0x0018;

        // fields
        internal ToggleBar toggleBar;

        // fields for rollouts
        Rectangle rolloutsRect;
        /// <summary>
        /// One-pixel-high strip along the bottom of rolloutsRect, spanning the full client width.
        /// </summary>
        Rectangle lineRect;
        /// <summary>
        /// Handles of the two rollout child windows; either may be zero or hidden, and
        /// OnSizeChanged allows for both cases.
        /// </summary>
        IntPtr rolloutA;
        IntPtr rolloutB;

        // override the main window hwnd
        public override IntPtr Hwnd
        {
            // Unlike ToggleBar, active simply follows whether a handle is attached, and repeated
            // assignments are not filtered.
            set
            {
                base.Hwnd = value;
                active = (value != IntPtr.Zero);
            }
        }

        /// <summary>
        /// Also switches the shared Root.VFB, so the frame buffer follows this window's state.
        /// </summary>
        public override bool Active
        {
            set
            {
                base.Active = value;
                Root.VFB.Active = value;
            }
        }

        [DllImport("VFBPlus2.dlx")]
        static extern void RemoveVFBHWnd(IntPtr hWnd);

        // constructor
        public ToggleWindow(IntPtr outerWindowHwnd, IntPtr toolbarWindowHwnd)
        {
            // The bar is created before either handle is attached, and TogglePressed is subscribed
            // last.
            toggleBar = new ToggleBar();
            Hwnd = outerWindowHwnd;
            toggleBar.Hwnd = toolbarWindowHwnd;
            toggleBar.TogglePressed += new EventHandler(toggleBar_TogglePressed);
        }

        /// <summary>
        /// Moves this window into the main role. The steps run in order: detach this wrapper, wrap
        /// the old main window, hand over the child windows, then hand over the toolbar.
        /// </summary>
        internal void DoToggle()
        {
            Logger.Log("DoToggle");
            // get the handles
            IntPtr thisHwnd = Handle;
            // Both handles are read before this wrapper is detached below, and the later steps use
            // only these copies.
            IntPtr thisToolbarHwnd = toggleBar.Handle;

            // set this window inactive
            active = false;
            Hwnd = IntPtr.Zero;

            // remove it from the toggleWindows list
            Root.ToggleWindows.Remove(this);

            Toolbar tb = Root.Toolbar;

            // create a new toggle window if the saved original window isn't null
            if (Root.MainWindow.Handle != IntPtr.Zero)
            {
                // The old main window's handles are read before they are reassigned further down,
                // so the new ToggleWindow wraps the previous pair.
                IntPtr hwnd = Root.MainWindow.Handle;
                IntPtr toolWindowHwnd = tb.Handle;
                tb.SetOriginalButtonsVisible(true);
                Root.MainWindow.HideChildren();
                Root.MainWindow.Active = false;
                Root.ToggleWindows.Add(new ToggleWindow(hwnd, toolWindowHwnd));
            }

            // get the child windows of the original window and set them in renderwindow3
            List<IntPtr> children = WindowGrabber.GetChildWindows(thisHwnd);
            // Needs at least three child windows: index 0 goes to Root.VFB and indexes 2 and 1
            // become the two rollout handles. With fewer children, ArgumentOutOfRangeException is
            // thrown.
            Root.MainWindow.Hwnd = thisHwnd;
            Root.MainWindow.SetRolloutHandles(children[2], children[1]);
            Root.VFB.Hwnd = children[0];
            Root.MainWindow.ShowChildren();
            Root.MainWindow.UpdateDockedWindows();

            // get the child windows and the child toolbuttons of the toggle window
            List<IntPtr> tchildren = WindowGrabber.GetChildWindows(thisToolbarHwnd);
            // Collects only children whose window class is "CustButton", in enumeration order; 11
            // is just the starting capacity.
            List<IntPtr> tbuttons = new List<IntPtr>(11);
            foreach (IntPtr tchild in tchildren)
            {
                if (WindowGrabber.GetClassName(tchild) == "CustButton")
                {
                    tbuttons.Add(tchild);
                }
            }

            // (and the found show uninminized buttons) move the additional buttons to the new main window
            tb.Hwnd = thisToolbarHwnd;
            // The eleventh and twelfth buttons are taken over when present; otherwise the toolbar
            // gets a zero handle.
            tb.ShowOverlaysButton = tbuttons.Count > 10 ? tbuttons[10] : IntPtr.Zero;
            tb.ShowUIButton = tbuttons.Count > 11 ? tbuttons[11] : IntPtr.Zero;
            tb.OriginalControls = tchildren.ToArray();

            // set it active
            tb.Active = true;
            tb.VFBPlusActive = true;

            // dispdose the togglebar
            toggleBar.Dispose();
        }

        void toggleBar_TogglePressed(object sender, EventArgs e)
        {
            DoToggle();
        }
       
        /// <summary>
        /// Every message reaches the base exactly once. Only while active does a show or hide
        /// message also redo the layout and repaint the background, after the base has handled it.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {   
            if(active)
            {
                switch (m.Msg)
                {
                    case WM_SHOWWINDOW:
                        base.WndProc(ref m);
                        OnSizeChanged();
                        PaintBG();
                        break;
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
            else
                base.WndProc(ref m);
        }

        /// <summary>
        /// Does nothing for an inactive wrapper. Otherwise it redoes the layout and, if the window
        /// is visible, repaints the background and invalidates the whole client area with erase.
        /// </summary>
        internal void AppActivated()
        {
            if (active)
            {
                OnSizeChanged();
                if (OverridenWindow.IsWindowVisible(Handle))
                {
                    PaintBG();
                    OverridenWindow.InvalidateRect(Handle, IntPtr.Zero, true);
                }
            }
        }

        /// <summary>
        /// Fills the rollout band and its bottom line with Root.BackColor, skipping this when no
        /// rollout is visible, then outlines the client area with Root.BackPen. The Graphics object
        /// is disposed by hand at the end.
        /// </summary>
        void PaintBG()
        {
            Graphics g = Graphics.FromHwnd(Handle);
            if (rolloutsRect != Rectangle.Empty)
            {
                g.SetClip(rolloutsRect);
                g.Clear(Root.BackColor);

                g.SetClip(lineRect);
                g.Clear(Root.BackColor);
            }

            g.SetClip(clientRect);
            g.DrawRectangle(Root.BackPen, clientRect);
            g.Dispose();          
        }

        /// <summary>
        /// clientRect is refreshed first because both rectangles take their right edge from it.
        /// Example: rollout A ending at x 120 and y 40, with rollout B starting at x 300 in a
        /// 500-wide client, gives rolloutsRect from (120,0) to (301,41) and lineRect from (0,40) to
        /// (500,41). With only A visible the band runs to the client's right edge; with only B it
        /// starts at 0 and uses B's bottom. When both are hidden lineRect keeps its old value, but
        /// PaintBG ignores it then.
        /// </summary>
        protected override internal void OnSizeChanged()
        {
            UpdateClientRect();
            
            Rectangle aRect =  Rectangle.Empty, bRect =  Rectangle.Empty;

            if (rolloutA != IntPtr.Zero && OverridenWindow.IsWindowVisible(rolloutA))
            {
                aRect = GetControlWindowRect(rolloutA);
            }
            if (rolloutB != IntPtr.Zero && OverridenWindow.IsWindowVisible(rolloutB))
            {
                bRect = GetControlWindowRect(rolloutB);
            }
            // if both are hidden set empty and return
            if (aRect == Rectangle.Empty && bRect == Rectangle.Empty)
                rolloutsRect = Rectangle.Empty;
            else
            {
                // adjust both to fit individually if two were set 
                int l = (aRect == Rectangle.Empty ? 0 : aRect.Right);
                int t = 0;
                int r = (bRect == Rectangle.Empty ? clientRect.Right : bRect.Left + 1);
                int b = (aRect == Rectangle.Empty ? bRect.Bottom + 1 : aRect.Bottom + 1);
                rolloutsRect = Rectangle.FromLTRB(l, t, r, b);
                lineRect = Rectangle.FromLTRB(0, rolloutsRect.Bottom - 1, clientRect.Right, rolloutsRect.Bottom);
            }
            base.OnSizeChanged();
        }

         /// <summary>
         /// Stores both handles and redoes the layout at once, so the next paint uses the new band.
         /// </summary>
         public void SetRolloutHandles(IntPtr a, IntPtr b)
        {
            rolloutA = a;
            rolloutB = b;
            OnSizeChanged();
        }

         /// <summary>
         /// Unregisters the handle from the native library and removes this wrapper from
         /// Root.ToggleWindows before the base teardown.
         /// </summary>
         protected override void OnDestroy()
         {
             RemoveVFBHWnd(Handle);
             Root.ToggleWindows.Remove(this);
             base.OnDestroy();
         }
    }
}
