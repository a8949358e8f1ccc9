using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Security;
using VFBPlus2.Controls;

namespace VFBPlus2
{
    /// <summary>
    /// Subclasses the 3ds Max VFB main window
    /// We mainly need to manage the WM messages
    /// Mostly WM_ACTIVATEAPP, WM_SHOWWINDOW, WM_MOUSEWHEEL and WM_ACTIVATE
    /// </summary>
    public class MainWindow :OverridenWindow
    {                   
        
        
        

        /// <summary>
        /// A class to manage the communications with the host
        /// </summary>
        internal WindowWrapper Wrapper; 
      

        #region Members

        

        bool appActive = true;
        /// <summary>
        /// {0} is always filled with an empty string, so titles begin with a space.
        /// </summary>
        static readonly string titleFormat = "{0} {1} : Image {2}/{3}, {4}, {5}%";

        
        /// <summary>
        /// When set, the next wheel message is left to the host instead of the viewer.
        /// </summary>
        internal bool waitingForMW = false;        

        //This one is here because we want to draw a background on the Rollouts
        Rectangle rolloutARect;
        Rectangle rolloutBRect;
        IntPtr rolloutA = IntPtr.Zero;
        IntPtr rolloutB = IntPtr.Zero;

        internal List<FloatingWindow> forms = new List<FloatingWindow>();
        string title;
        IntPtr titlePtr;
        #endregion

        #region Properties
        internal FloatingWindow LeftDock
        {
            get
            {
                // The getters report a hidden dock as null. The setters store the window
                // regardless of visibility.
                if (leftDock == null || !leftDock.Visible)
                    return null;
                return leftDock;
            }
            set
            {
                leftDock = value;
                UpdateDockedWindows();
            }
        }
        FloatingWindow leftDock;
        internal FloatingWindow RightDock
        {
            get
            {
                if (rightDock == null || !rightDock.Visible)
                    return null;
                return rightDock;
            }
            set
            {
                rightDock = value;
                UpdateDockedWindows();
            }
        }
        FloatingWindow rightDock;
        internal FloatingWindow TopDock
        {
            get
            {
                if (topDock == null || !topDock.Visible)
                    return null;
                return topDock;
            }
            set
            {
                topDock = value;
                UpdateDockedWindows();
            }
        }
        FloatingWindow topDock;
        internal string Title
        {
            get
            {
                return this.title;
            }
        }

        internal List<FloatingWindow> Forms
        {
            get
            {
                return this.forms;
            }
        }

        /// <summary>
        /// The topmost state last applied through SetWindowPos.
        /// </summary>
        bool isTopMost;

        public override IntPtr Hwnd
        {
            set
            {
                Logger.Log("Setting MainWindow hwnd from {0} to {1}", this.Handle, value);
                // The title is restored only if a window was attached before.
                if (this.Handle != IntPtr.Zero)
                {                    
                    RestoreOriginalTitle();
                }
                base.Hwnd = value;
                this.Wrapper.Handle = value;
                if (value != IntPtr.Zero)
                {
                    // active must be true before the children are shown and before messages are
                    // handled as active.
                    active = true;
                    ShowChildren();
                }
                Root.VFB.Active = (value != IntPtr.Zero);
                
            }            
        }

        

        public override bool Active
        {
            set
            {
                Logger.Log("Setting MainWindow active from {0} to {1}", base.Active, value);
                base.Active = value;
                Root.VFB.Active = value;
            }
        }
        #endregion

        #region Functions

        public MainWindow()
        {
            this.Wrapper = new WindowWrapper(IntPtr.Zero);
        }
        

        /// <summary>
        /// Updates the title bar manually writing into the window's text using SetWindowText function.
        /// We prefetch the new string, marshal it into a BSTR later passed to the WM_SETTEXT handler.
        /// We do it to avoid having to manage the HGLOBAL.
        /// We have to manage this memory "by hand" like this because the OS caches the WM_SETTEXT messages
        /// and then it might call WM_GETTEXT later on when we already updated the title.
        /// This way we can always check if we want to use a new (updated) string or the original one.
        /// </summary>
        internal void UpdateTitle()
        {
            if (!Root.Toolbar.VFBPlusActive)
                return;
            // With an empty history only the plain message title is shown.
            if (Root.History.Count == 0)
            {
                title = Resources.MessageTitle;
            } else
            {
            // IndexA is zero-based. With IndexA 2, Count 10 and Zoom 1.5 this gives "
            // <MessageTitle> : Image 3/10, <TitleString>, 150%". A missing ImageA leaves that
            // field blank.
            title = String.Format(titleFormat,
                string.Empty,
                Resources.MessageTitle,                
                Root.History.IndexA + 1,
                Root.History.Count,               
                (Root.VFB.ImageA == null) ? string.Empty : Root.VFB.ImageA.TitleString,
                Root.VFB.Zoom * 100f);            
            }
            if (titlePtr != IntPtr.Zero)
            {
                Marshal.FreeBSTR(titlePtr);
            }
            // titlePtr must hold the new string before SetWindowText runs, because the WM_SETTEXT
            // it sends swaps in titlePtr. Freeing first and reallocating second means only one
            // BSTR is ever held.
            titlePtr = Marshal.StringToBSTR(title);
            OverridenWindow. SetWindowText(Handle, title);
        }

        /// <summary>
        /// Sets the topmost state of the main window when always on top is enabled
        /// </summary>
        /// <param name="state"></param>
        internal void SetChildrenTopmost(Boolean state)
        {
            // Topmost changes only when the alwaysOnTop setting is on. isTopMost skips
            // SetWindowPos when the state is already applied. The flags leave position, size and
            // activation untouched.
            if(Root.Settings.alwaysOnTop)
            if (isTopMost != state)
            {
                OverridenWindow.SetWindowPos(Handle, state ? new IntPtr(HWND_TOPMOST) : new IntPtr(HWND_NOTOPMOST), 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE);
                isTopMost = state;
            }
        }

        /// <summary>
        /// Shows again all children that were hidden by HideChildren
        /// </summary>
        internal void ShowChildren()
        {
            foreach (FloatingWindow f in forms)
            {
                if (f.wasVisible)
                {
                    f.Show(this.Wrapper);                    
                    // The flag is cleared once the form is shown, so a later ShowChildren will not
                    // reopen a form closed in between.
                    f.wasVisible = false;
                }
            }
        }

        /// <summary>
        /// Hides all visible children and remembers them so they can be shown again.
        /// </summary>
        internal void HideChildren()
        {
            foreach (FloatingWindow f in forms)
            {
                if (f.Visible)
                {                                       
                    f.wasVisible = true;
                    f.Hide();
                }
            }
        }

        /// <summary>
        /// Places all visible dockable window over the VFB.
        /// We do this if the VFB maximized and the dockable windows are open.
        /// So we give them a deafult position.
        /// </summary>
        internal void CenterChildren()
        {            
            Rectangle r = Screen.FromHandle(Handle).WorkingArea;
            Point defPos = new Point( r.Left + (r.Width / 2), r.Top + (r.Height/2) ); //default position in the center of the working area
            int x = 0;            

            //just reset the docks since the VFB is gone now
            this.TopDock = this.RightDock = this.LeftDock = null;

            foreach (FloatingWindow f in forms)
            {
                if (f.Visible)
                {
                    // Visible forms cascade 10 px apart from the centre of the working area. The
                    // third one gets its top-left at centre +20,+20.
                    f.Location = new Point(defPos.X + (x * 10), defPos.Y + (x * 10));
                    ++x;
                }
            }
            SetChildrenTopmost(true);
        }
        
        /// <summary>
        /// Updates each dockable window position and size with the master window.
        /// </summary>
        internal void UpdateDockedWindows()
        {
            OverridenWindow.RECT rect = new OverridenWindow.RECT();
            // If the rectangle cannot be read, for example after the handle is gone, no dock is
            // moved.
            if (!OverridenWindow.GetWindowRect(this.Handle, ref rect))
                return;
            // The fields are used rather than the properties, so hidden docks are moved too. A
            // window whose DockType no longer matches its slot is left where it is.
            if (leftDock != null && leftDock.DockType == DockType.Left)
            {
                // parentDragging is true only while this method sets the location.
                leftDock.parentDragging = true;
                // The right edge touches the VFB's left edge. VFB Left 500 and width 200 put the
                // dock at X 300.
                leftDock.Location = new Point(rect.Left - leftDock.Width, rect.Top);
                leftDock.parentDragging = false;
            }
            if (rightDock != null && rightDock.DockType == DockType.Right)
            {
                rightDock.parentDragging = true;
                rightDock.Location = new Point(rect.Right, rect.Top);
                rightDock.parentDragging = false;
            }
            if (topDock != null && topDock.DockType == DockType.Top)
            {
                topDock.parentDragging = true;
                // The bottom edge of the top dock touches the VFB's top edge.
                topDock.Location = new Point(rect.Left, rect.Top - topDock.Height);
                if (topDock.resizeWhenDocked)
                    topDock.Width = GetWindowRect().Width;
                topDock.parentDragging = false;
            }
        }

        /// <summary>
        /// Resets the title bar text to the one originally used in VFB
        /// Should trigger only when unloading VFBPlus
        /// </summary>
        internal void RestoreOriginalTitle()
        {            
            OverridenWindow.LockWindowUpdate(this.Handle);
            // 120 is one wheel notch, shifted into the high word of wParam. One notch in then one
            // notch out leaves the net zoom unchanged, and LockWindowUpdate suppresses repainting
            // in between.
            OverridenWindow.SendMessage(Handle, OverridenWindow.WM_MOUSEWHEEL, new IntPtr(120 << 16), IntPtr.Zero);
            OverridenWindow.SendMessage(Handle, OverridenWindow.WM_MOUSEWHEEL, new IntPtr(-120 << 16), IntPtr.Zero);
            OverridenWindow.LockWindowUpdate(IntPtr.Zero);
        }

        /// <summary>
        /// Main window event handler
        /// The main logic for the app lies in here.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            if (this.active)
            {
                switch (m.Msg)
                {

                    case OverridenWindow.WM_DESTROY:
                        active = false;
                        // active is cleared first so that the wheel messages sent by
                        // RestoreOriginalTitle from the Hwnd setter take the inactive path and
                        // reach the host instead of the viewer.
                        Hwnd = IntPtr.Zero;
                        base.WndProc(ref m);
                        break;                   
                    

                    case OverridenWindow.WM_CLOSE:
                        HideChildren();
                        base.WndProc(ref m);
                        // The host may cancel the close, so we detach only if the window is really
                        // gone. Hidden children keep wasVisible and return on ShowChildren.
                        if (!OverridenWindow.IsWindow(this.Handle))
                        {
                            active = false;
                            Hwnd = IntPtr.Zero;
                        }
                        break;
                   
                    
                    case OverridenWindow.WM_MOVE:
                        UpdateDockedWindows();
                        base.WndProc(ref m);
                        break;

                    //when VFB is resized. Pretty straightforward
                    case OverridenWindow.WM_SIZE:
                        // The host lays out its controls before the rollout rectangles are read.
                        base.WndProc(ref m);
                        OnSizeChanged();
                        UpdateDockedWindows();
                        break;

                    //title text
                    case OverridenWindow.WM_SETTEXT:
                        if (Root.Toolbar.VFBPlusActive)
                        {
                            // Whatever text is being set, the host's or our own, is replaced by
                            // the BSTR prepared in UpdateTitle. A BSTR points at null-terminated
                            // UTF-16 characters, so it can serve as the string lParam. It has to
                            // stay allocated until the next UpdateTitle frees it.
                            m.LParam = this.titlePtr;
                        }
                        base.WndProc(ref m);                        
                        break;

                    //border painting
                    case OverridenWindow.WM_ERASEBKGND:                        
                        PaintBG();
                        // Returning 1 tells Windows the background is erased, so the default erase
                        // does not paint over PaintBG.
                        m.Result = new IntPtr(1);                        
                        break;

                    case OverridenWindow.WM_ACTIVATEAPP:                        
                        bool activating = (m.WParam != IntPtr.Zero);
                        // Repeated notifications with an unchanged state are ignored. On
                        // activation the host runs before topmost is raised; on deactivation
                        // topmost is dropped before the host runs.
                        if (appActive == activating)
                            break;
                        appActive = activating;
                        if (appActive)
                        {                                                        
                            base.WndProc(ref m);
                            if (Root.MaxWindow.mainWindowEnabled)               
                                SetChildrenTopmost(true);                            
                            AppActivated();
                        } else
                        {
                            if (Root.MaxWindow.mainWindowEnabled)               
                                SetChildrenTopmost(false);                            
                            base.WndProc(ref m);                            
                        }                        
                        break;

                    case OverridenWindow.WM_SHOWWINDOW:                                                
                        base.WndProc(ref m);
                        OnSizeChanged();
                        PaintBG();                        
                        break;

                    //focus issues with dockable windows
                    case OverridenWindow.WM_ACTIVATE:                          
                        // wParam zero means the window is losing activation. Forms are raised and
                        // focus taken only on activation.
                        bool deactivating = (m.WParam.Equals(IntPtr.Zero));
                        if (!deactivating)
                        {
                            //when activating the main window, bring all visible forms above it
                            //this means the console will stay above the main window
                            foreach (FloatingWindow w in forms)
                            {
                                if (w.Visible)
                                {
                                    w.BringToFrontWithoutActivation();
                                    w.Invalidate();
                                }
                            }                            
                        }                         
                        base.WndProc(ref m);
                        if (deactivating == false)
                        {                            
                            OverridenWindow.SetFocus(Handle);
                        }                        
                        break;

                    
                    case OverridenWindow.WM_SYSCOMMAND:
                        // The four low bits are the system's own (a title-bar double click sets
                        // them), so they are masked off.
                        switch ((OverridenWindow.SysCommand)(m.WParam.ToInt32() & 0xFFF0))
                        {
                            case OverridenWindow.SysCommand.SC_MAXIMIZE:
                                base.WndProc(ref m);
                                ShowChildren();
                                // ShowChildren must come first because CenterChildren only places
                                // visible forms.
                                CenterChildren();
                                OnSizeChanged();
                                
                                break;
                            case OverridenWindow.SysCommand.SC_MINIMINZE:
                                HideChildren( );
                                base.WndProc(ref m);                              
                                OnSizeChanged();
                                break;
                            case OverridenWindow.SysCommand.SC_RESTORE:
                                base.WndProc(ref m);
                                ShowChildren();
                                OnSizeChanged();
                                break;
                            
                            default:
                                base.WndProc(ref m);
                                break;
                        }
                        
                        break;


                    //pass VFB mouse events to our client area to work with it using the same coordinates system
                    case OverridenWindow.WM_MOUSEWHEEL:
                        if (!Root.Toolbar.VFBPlusActive)
                        {
                            base.WndProc(ref m);                            
                            break;
                        }
                        // While waitingForMW is set, exactly one wheel message goes to the host,
                        // and then the original translation is restored.
                        if (waitingForMW)
                        {
                            base.WndProc(ref m);                            
                            waitingForMW = false;
                            Root.VFB.SetOriginalTranslation();
                        }
                        else
                        {                            
                            long wParam = m.WParam.ToInt64();
                            if (wParam >= Int32.MaxValue)
                            {                                
                                // On 64-bit, a negative wheel delta in the high word of the 32-bit
                                // wParam arrives as a large positive value. Shifting left then
                                // arithmetically right by 32 sign-extends bit 31. Example: delta
                                // -120 gives 4287102976, which becomes -7864320 (-120 << 16).
                                m.WParam = new IntPtr(wParam << 32 >> 32);
                            }
                            OverridenWindow.SendMessage(Root.VFB.Handle, m.Msg, m.WParam, m.LParam);
                        }
                        break;                    

                    //default message handler
                    default:
                        base.WndProc(ref m);                        
                        break;
                }
            } else
            {
                //these should always happen even if the plugin is inactive (because we want to track changes around our window that we won't notice otherwise)
                switch (m.Msg)
                {
                    // While inactive, the client rect is still refreshed so it is current when the
                    // plugin becomes active again.
                    case OverridenWindow.WM_SIZE:
                    case OverridenWindow.WM_SHOWWINDOW:
                    case OverridenWindow.WM_SYSCOMMAND:                        
                        UpdateClientRect();
                        break;

                }
                base.WndProc(ref m);
            }
        }

        internal void AppActivated()
        {
            if (active)
            {
                OnSizeChanged();
                // Painting is skipped while the window is hidden or minimized away.
                if (OverridenWindow.IsWindowVisible(Handle))
                {
                    PaintBG();
                    OverridenWindow.InvalidateRect(this.Handle, IntPtr.Zero, true);
                }
            }
        }

        void PaintBG()
        {            
            using (Graphics surface = Graphics.FromHwnd(this.Handle))
            {
                // Nothing is filled when neither rollout is visible; only the border is drawn.
                if (!this.rolloutARect.IsEmpty || !this.rolloutBRect.IsEmpty)
                {           
                    //we find the height, subtract from the usable rect and then exclude the other passed rects.                    
                    int height = Math.Max(rolloutARect.Height, rolloutBRect.Height) + 1;                    
                    Rectangle r = new Rectangle(this.clientRect.X, this.clientRect.Y, clientRect.Width, height);
                    using (Region bgRegion = new Region(r))
                    {                       
                        //Paint the exclusion region
                        bgRegion.Exclude(this.rolloutARect);
                        bgRegion.Exclude(this.rolloutBRect);
                        surface.SetClip(bgRegion, System.Drawing.Drawing2D.CombineMode.Replace);  
                        surface.Clear(Root.BackColor);                                             
                    }                    
                }             
                //draw the border
                surface.SetClip(this.clientRect);
                surface.DrawRectangle(Root.BackPen, clientRect);                
            }
        }        

        /// <summary>
        /// Whenever WM_SIZE or other message is called what relates to a size change, we call this function to 
        /// update our client area information and update the child windows if necessary.
        /// Note that this function expects the traditional VFB layour to stay unmodified. That means that if
        /// you want to be able to host the underlying rollout IDs just use the original ones when passing values
        /// as new handles.
        /// </summary>
        internal void OnSizeChanged()
        {
            UpdateClientRect();
            // Missing or hidden rollouts get an empty rectangle, which excludes nothing.
            if (rolloutA != IntPtr.Zero && OverridenWindow.IsWindowVisible(rolloutA))
                rolloutARect = GetControlWindowRect(rolloutA);
            else
                rolloutARect = Rectangle.Empty;
            if (rolloutB != IntPtr.Zero && OverridenWindow.IsWindowVisible(rolloutB))
                rolloutBRect = GetControlWindowRect(rolloutB);
            else
                rolloutBRect = Rectangle.Empty;

            Root.OnMainWindowSizeChanged();
        }

        public void SetRolloutHandles(IntPtr a, IntPtr b)
        {
            rolloutA = a;
            rolloutB = b;
            OnSizeChanged();
        }

        internal Single GetOriginalZoom()
        {
            float result = 1;
            int nTitleLength = OverridenWindow. GetWindowTextLength(this.Handle);
            StringBuilder windowText;
            // One extra character leaves room for the terminating null.
            windowText = new StringBuilder(nTitleLength + 1);
            OverridenWindow.GetWindowText(this.Handle, windowText, windowText.Capacity);
            String text = windowText.ToString();
            String[] words = text.Split(new char[] { ' ' });
            // Only the last space-separated word of the title is read, without parentheses.
            // "(1:2)" gives 0.5.
            text = words[words.Length - 1].Trim(new char[] { '(', ')' });
            Logger.Log(text);
            String[] ratioParts = text.Split(new char[] { ':' });
            try
            {
                int numerator = Convert.ToInt32(ratioParts[0]);
                int denominator = Convert.ToInt32(ratioParts[1]);
                result = ((Single)numerator / (Single)denominator);
            }
            catch {
                // A missing part or a non-numeric part falls back to a zoom of 1.
                result = 1;
            }

            return result;
        }

        #endregion
    }
}
