using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
    /// <summary>
    /// Subclasses a host window by its handle; the base of every host window the plug-in takes over.
    /// </summary>
    public class OverridenWindow : NativeWindow
    {
        internal const int WM_DESTROY = 0x0002;
        internal const int WM_MOVE = 0x0003;
        internal const int WM_SIZE = 0x0005;
        internal const int WM_ACTIVATE = 0x0006;
        internal const int WM_SETTEXT = 0x000C;
        internal const int WM_CLOSE = 0x0010;
        internal const int WM_ERASEBKGND = 0x0014;
        internal const int WM_SHOWWINDOW = 0x0018;
        internal const int WM_ACTIVATEAPP = 0x001C;
        internal const int WM_SYSCOMMAND = 0x0112;
        internal const int WM_MOUSEWHEEL = 0x020A;

        /// <summary>
        /// Passed to SetWindowPos as IntPtr for hWndInsertAfter.
        /// </summary>
        internal const int HWND_TOPMOST = -1;
        internal const int HWND_NOTOPMOST = -2;
        internal const uint SWP_NOSIZE = 0x0001;
        internal const uint SWP_NOMOVE = 0x0002;
        internal const uint SWP_NOACTIVATE = 0x0010;

        const uint TME_HOVER = 0x1;
        const uint TME_LEAVE = 0x2;
        /// <summary>
        /// Asks TrackMouseEvent for the system's default hover time.
        /// </summary>
        const uint HOVER_DEFAULT = 0xFFFFFFFF;

        /// <summary>
        /// Compare against WM_SYSCOMMAND's wParam masked with 0xFFF0; Windows uses the low four
        /// bits.
        /// </summary>
        public enum SysCommand
        {
            SC_MINIMINZE = 0xF020,
            SC_MAXIMIZE = 0xF030,
            SC_RESTORE = 0xF120
        }

        public enum WindowShowStyle
        {
            Hide = 0,
            Show = 5
        }

        /// <summary>
        /// Must match the Win32 RECT: four ints in this order. Right and Bottom are exclusive, as
        /// Rectangle.FromLTRB expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left, Top, Right, Bottom;

            public RECT(Rectangle r)
            {
                Left = r.Left;
                Top = r.Top;
                Right = r.Right;
                Bottom = r.Bottom;
            }

            public Rectangle ToRectangle()
            {
                return Rectangle.FromLTRB(Left, Top, Right, Bottom);
            }
        }

        /// <summary>
        /// cbSize must hold the struct size before TrackMouseEvent accepts it; the constructor sets
        /// it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TRACKMOUSEEVENT
        {
            public int cbSize;
            public uint dwFlags;
            public IntPtr hwndTrack;
            public uint dwHoverTime;
        }

        /// <summary>
        /// Unicode CharSet matches the W entry points.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SetWindowTextW")]
        internal static extern bool SetWindowText(IntPtr hWnd, string text);
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowTextW")]
        internal static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);
        [DllImport("user32.dll", EntryPoint = "GetWindowTextLengthW")]
        internal static extern int GetWindowTextLength(IntPtr hWnd);
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
        [DllImport("user32.dll")]
        internal static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);
        [DllImport("user32.dll")]
        static extern bool GetClientRect(IntPtr hWnd, ref RECT rect);
        [DllImport("user32.dll")]
        static extern bool ClientToScreen(IntPtr hWnd, ref Point point);
        [DllImport("user32.dll")]
        static extern bool ScreenToClient(IntPtr hWnd, ref Point point);
        [DllImport("user32.dll")]
        internal static extern bool LockWindowUpdate(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern bool IsWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern bool IsWindowVisible(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern IntPtr SetFocus(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern bool InvalidateRect(IntPtr hWnd, IntPtr rect, bool erase);
        [DllImport("user32.dll")]
        internal static extern bool InvalidateRect(IntPtr hWnd, ref RECT rect, bool erase);
        [DllImport("user32.dll")]
        internal static extern bool ValidateRect(IntPtr hWnd, ref RECT rect);
        [DllImport("user32.dll")]
        internal static extern bool GetUpdateRect(IntPtr hWnd, ref RECT rect, bool erase);
        [DllImport("user32.dll")]
        internal static extern bool TrackMouseEvent(ref TRACKMOUSEEVENT tme);
        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle style);

        protected bool active;
        protected bool mouseInClient;
        protected TRACKMOUSEEVENT tme;
        // Client area in client coordinates.
        internal Rectangle clientRect;

        public OverridenWindow()
        {
            // 24 bytes in a 64-bit process and 16 in a 32-bit one, because hwndTrack changes size.
            tme.cbSize = Marshal.SizeOf(typeof(TRACKMOUSEEVENT));
            // Windows ends tracking after each leave notification, so it has to be requested again
            // when the mouse re-enters.
            tme.dwFlags = TME_HOVER | TME_LEAVE;
            tme.dwHoverTime = HOVER_DEFAULT;
        }

        /// <summary>
        /// Lets go of the window held before and subclasses the new one; zero only detaches.
        /// </summary>
        public virtual IntPtr Hwnd
        {
            get { return Handle; }
            set
            {
                // A NativeWindow holds one handle; AssignHandle throws while another is still
                // assigned.
                if (Handle != IntPtr.Zero)
                    ReleaseHandle();
                // Mouse state belongs to the previous window.
                mouseInClient = false;
                // Follows the handle, including zero when detaching.
                tme.hwndTrack = value;
                if (value != IntPtr.Zero)
                {
                    AssignHandle(value);
                    UpdateClientRect();
                }
                else
                    clientRect = Rectangle.Empty;
            }
        }

        public virtual bool Active
        {
            get { return active; }
            set { active = value; }
        }

        internal bool Visible
        {
            // Checked for zero first so IsWindowVisible is never asked about no window.
            get { return Handle != IntPtr.Zero && IsWindowVisible(Handle); }
        }

        internal virtual void UpdateClientRect()
        {
            RECT r = new RECT();
            // GetClientRect always gives a left and top of 0, so this is the client size at the
            // origin.
            GetClientRect(Handle, ref r);
            clientRect = r.ToRectangle();
        }

        /// <summary>
        /// Another window's rectangle in this window's client coordinates.
        /// </summary>
        internal Rectangle GetControlWindowRect(IntPtr hwnd)
        {
            RECT r = new RECT();
            GetWindowRect(hwnd, ref r);
            Rectangle rect = r.ToRectangle();
            // Only the corner is converted; the size carries over unchanged.
            rect.Location = ScreenToClient(rect.Location);
            return rect;
        }

        /// <summary>
        /// This window's rectangle in screen coordinates.
        /// </summary>
        internal Rectangle GetWindowRect()
        {
            RECT r = new RECT();
            GetWindowRect(Handle, ref r);
            return r.ToRectangle();
        }

        // A zero handle would invalidate every window, so nothing is done without one.
        internal void Invalidate()
        {
            if (Handle != IntPtr.Zero)
                InvalidateRect(Handle, IntPtr.Zero, true);
        }

        internal void Invalidate(Rectangle rect)
        {
            if (Handle == IntPtr.Zero)
                return;
            RECT r = new RECT(rect);
            InvalidateRect(Handle, ref r, true);
        }

        internal Point ClientToScreen(Point p)
        {
            ClientToScreen(Handle, ref p);
            return p;
        }

        internal Point ScreenToClient(Point p)
        {
            ScreenToClient(Handle, ref p);
            return p;
        }
    }
}
