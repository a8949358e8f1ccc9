/*
 * Wraps a raw window handle as an IWin32Window, so WinForms calls that need an owner window can
 * take a native handle.
 */
using System;
using System.Windows.Forms;

namespace VFBPlus2
{
    internal class WindowWrapper : IWin32Window
    {
        private IntPtr handle;

        public IntPtr Handle
        {
            get { return this.handle; }
            set { this.handle = value; }
        }

        internal WindowWrapper(IntPtr hwnd)
        {
            handle = hwnd;
        }
    }
}
