using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace VFBPlus2
{
	/// <summary>
	/// Finds the child windows of a host frame-buffer window and attaches the plug-in to them.
	/// The first window gets the viewer and the toolbar; each later one gets a toggle bar.
	/// </summary>
	internal static class WindowGrabber
	{
		delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

		[DllImport("user32.dll")]
		static extern bool EnumChildWindows(IntPtr hwndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);
		[DllImport("user32.dll")]
		static extern IntPtr GetParent(IntPtr hWnd);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		/// <summary>
		/// The direct children in z-order: [0] the image window, [1] rollout B, [2] rollout A,
		/// [3] the toolbar window.
		/// </summary>
		internal static List<IntPtr> GetChildWindows(IntPtr parent)
		{
			List<IntPtr> children = new List<IntPtr>();
			EnumChildWindows(parent, (hwnd, l) =>
			{
				if (GetParent(hwnd) == parent)
					children.Add(hwnd);
				return true;
			}, IntPtr.Zero);
			return children;
		}

		internal static string GetClassName(IntPtr hwnd)
		{
			StringBuilder sb = new StringBuilder(256);
			GetClassName(hwnd, sb, sb.Capacity);
			return sb.ToString();
		}

		/// <summary>
		/// Attaches the first frame-buffer window the way ToggleWindow.DoToggle does.
		/// </summary>
		internal static void GetVFBHandles(IntPtr outer)
		{
			List<IntPtr> children = GetChildWindows(outer);
			IntPtr toolbarWindow = children[3];
			if (Root.MainWindow.Handle != IntPtr.Zero)
			{
				Root.ToggleWindows.Add(new ToggleWindow(outer, toolbarWindow));
				return;
			}
			Root.MainWindow.Hwnd = outer;
			Root.MainWindow.SetRolloutHandles(children[2], children[1]);
			Root.VFB.Hwnd = children[0];

			List<IntPtr> tchildren = GetChildWindows(toolbarWindow);
			List<IntPtr> tbuttons = tchildren.FindAll(h => GetClassName(h) == "CustButton");
			Toolbar tb = Root.Toolbar;
			tb.Hwnd = toolbarWindow;
			tb.ShowOverlaysButton = tbuttons.Count > 10 ? tbuttons[10] : IntPtr.Zero;
			tb.ShowUIButton = tbuttons.Count > 11 ? tbuttons[11] : IntPtr.Zero;
			tb.OriginalControls = tchildren.ToArray();
			tb.Active = true;
		}
	}
}
