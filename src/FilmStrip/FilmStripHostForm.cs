/*
 * Floating window that hosts the shared Root.FilmStrip control and, on Max releases before 2018,
 * adds Dock Top and Dock Bottom items to its system menu. Picking one runs a MaxScript call to
 * dock the strip, hides this window and sets dockedInMax. While that flag is set, Hide runs the
 * undock script, and ReturnFromDock takes the control back and shows the window again. Docking is
 * refused when desktop composition is on and the MinAnimate setting is missing or "0".
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using VFBPlus2.Controls;

namespace VFBPlus2.FilmStrip {
	public class FilmStripHostForm : FloatingWindow {
		#region Fields

		// used for directly editing the system menu
		private static readonly IntPtr
			SYSMENU_DOCKTOP_ID = (IntPtr)1,
			SYSMENU_DOCKBOTTOM_ID = (IntPtr)2;

		// constants we'll need from WinUser.h
		private const int
			WM_SYSCOMMAND = 0x112,
			MF_STRING = 0,
			MF_SEPARATOR = 0x800;

		#endregion

		#region DLL Imports

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool AppendMenu(IntPtr hMenu, int uFlags, IntPtr uIDNewItem, string lpNewItem);

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool InsertMenu(IntPtr hMenu, int uPosition, int uFlags, IntPtr uIDNewItem, string lpNewItem);

		[DllImport("dwmapi.dll", PreserveSig = false)]
		private static extern bool DwmIsCompositionEnabled();

		#endregion

		#region Construction

		public FilmStripHostForm() {
			AlwaysOnTop = false;
			enabledInRender = true;
			resizeWhenDocked = true;

			FormBorderStyle = FormBorderStyle.Sizable;
			MinimizeBox = MaximizeBox = false;
			Text = Resources.FilmStripTitle;

			// A control has one parent at a time, so adding the shared strip here takes it from
			// any other parent.
			Controls.Add(Root.FilmStrip);
			Root.FilmStrip.Dock = DockStyle.Fill;

			MinimumSize = new System.Drawing.Size(100, 50);

			allowedDock = defaultDock = DockType.Top;

			Size = new System.Drawing.Size(300, 100);
		}

		#endregion

		protected override void OnVisibleChanged(EventArgs e) {
			Root.Toolbar.Update();
			base.OnVisibleChanged(e);
		}

		#region Docking, etc

		public bool dockedInMax;

		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);

			if (Root.SystemInfo.MaxReleaseYear < 2018) {
				IntPtr hMenu = GetSystemMenu(Handle, false); // obtain handle to system menu

				AppendMenu(hMenu, MF_SEPARATOR, IntPtr.Zero, string.Empty);
				AppendMenu(hMenu, MF_STRING, SYSMENU_DOCKTOP_ID, Resources.FilmStripDockTop);
				AppendMenu(hMenu, MF_STRING, SYSMENU_DOCKBOTTOM_ID, Resources.FilmStripDockBottom);
			}
		}

		protected override void WndProc(ref Message m) {
			// The base handler runs first, so the system command has already been processed before
			// the dock items are checked.
			base.WndProc(ref m);

			if (m.Msg == WM_SYSCOMMAND) {
				if (m.WParam == SYSMENU_DOCKTOP_ID) {
					if (!IsDockingAllowed()) {
						return;
					}

					Root.ExecuteMaxScript("vfbPlus2Rol.dockFilmStrip " + "\"top\"");
					// Hide runs before dockedInMax is set, so this hide does not trigger the
					// undock script.
					Hide();
					dockedInMax = true;
					return;
				}

				if (m.WParam == SYSMENU_DOCKBOTTOM_ID) {
					if (!IsDockingAllowed()) {
						return;
					}

					Root.ExecuteMaxScript("vfbPlus2Rol.dockFilmStrip " + "\"bottom\"");
					Hide();
					dockedInMax = true;
					return;
				}
			}
		}

		/// <summary>
		/// Checks for Vista/Win7 Aero and related settings that can cause Max's docking support to bug out.
		/// </summary>
		bool IsDockingAllowed() {
			// Before major version 6 there is no desktop composition, so docking is always
			// allowed.
			if (Environment.OSVersion.Version.Major < 6) {
				return true;
			}
			try {
				// With PreserveSig false, a failing HRESULT becomes an exception, which the catch
				// turns into an error message and a refusal.
				if (DwmIsCompositionEnabled()) {
					object minAnim = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop\WindowMetrics", "MinAnimate", null);
					// A missing MinAnimate value or "0" refuses docking with a warning.
					if (minAnim == null || minAnim.ToString() == "0") {
						MessageBoxExt.ShowError(Resources.FilmStripAeroWarning);
						return false;
					}
					return true;
				}
				else {
					return true;
				}
			}
			catch (Exception exc) {
				MessageBoxExt.ShowError(string.Format(Resources.FilmStripAeroError, exc.Message));
				return false;
			}
		}

		internal new void Hide() {
			// Undocks first when the strip was docked into Max, then hides only if the form is
			// shown.
			if (dockedInMax) {
				Root.ExecuteMaxScript("vfbPlus2Rol.undockFilmStrip()");
			}
			if (Visible) {
				base.Hide();
			}
		}

		public override void Show() {
			// Shows the form as an owned window of the main window's wrapper.
			base.Show(Root.MainWindow.Wrapper);
		}

		/// <summary>
		/// Takes the film strip back after docking and shows the floater again.
		/// </summary>
		public void ReturnFromDock() {
			// Re-adding moves the shared control back under this form before the flag is cleared
			// and the window is shown.
			Controls.Add(Root.FilmStrip);
			dockedInMax = false;
			Show();
		}

		#endregion

		private void InitializeComponent() {
			this.SuspendLayout();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.Name = "FilmStripHostForm";
			this.ResumeLayout(false);
		}
	}
}
