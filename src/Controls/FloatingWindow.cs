/*
 * A tool window that floats beside a main window: it stays out of the taskbar, takes the shared
 * colours from Root, and registers with Root while its handle exists and EnabledInRender is set.
 * Once a handle exists it may dock to a side of Root.MainWindow by default, and moving it near a
 * permitted edge snaps it there. On becoming visible, a window mostly off its display's working
 * area is undocked and centred. Closing only hides it, unless it is shown modally; FocusNext moves
 * focus between SpinnerTextBox children in screen order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VFBPlus2.Controls
{
	public class FloatingWindow : Form
	{
		[DllImport("user32.dll")]
		internal static extern bool SetWindowPos( IntPtr hWnd, int hWndInsertAfter,
			int X, int Y, int cx, int cy, uint uFlags );
		[DllImport("user32.dll")]
		private static extern bool ShowWindow( IntPtr hWnd, int nCmdShow );
		[DllImport("user32.dll")]
		private static extern IntPtr SetParent( IntPtr child, IntPtr parent );

		/// <summary>
		/// Standard Win32 values for ShowWindow and SetWindowPos.
		/// </summary>
		private const int SW_SHOWNOACTIVATE = 4;
		private const int HWND_TOPMOST = -1;
		private const int HWND_TOP = 0;
		private const uint SWP_NOSIZE = 0x1;
		private const uint SWP_NOMOVE = 0x2;
		private const uint SWP_NOACTIVATE = 0x10;
		
		
				
		public bool EnabledInRender
		{ 
			get { return enabledInRender; }
			set
			{
				enabledInRender = value;
				// Registration happens in OnHandleCreated, so a re-register is only needed once a
				// handle exists, and only while enabled.
				if( IsHandleCreated )
				{
					Root.UnRegisterControl( this );
					if( enabledInRender )
						Root.RegisterControl( this );
				}
			}}
		
			
		protected bool enabledInRender;
		protected bool suppressClosing;
	
		private bool alwaysOnTop;
		public bool AlwaysOnTop
		{
			get { return alwaysOnTop; }
			set
			{
				if( alwaysOnTop != value )
				{
					alwaysOnTop = value;
					TopMost = value;
				}
			}
		}

		internal bool wasVisible;
		internal bool parentDragging;

		internal DockType DockType;
		protected DockType defaultDock;
		protected DockType allowedDock;
		internal bool resizeWhenDocked;

		/// <summary>
		/// MaxTextBox and MaxComboBox are skipped together with all their children. An
		/// IVfbPlusControl sets its own colours, but its children are still visited.
		/// </summary>
		private void InitColorsRecursive( Control control )
		{
			if( control is MaxTextBox == false && control is MaxComboBox == false )
			{

				if( control is IVfbPlusControl )
					( control as IVfbPlusControl ).UpdateInterfaceColors();
				else
				{
					control.BackColor = Root.BackColor;
					control.ForeColor = Root.ForeColor;
				}
				foreach( Control child in control.Controls )
					InitColorsRecursive( child );
			}
		}

		/// <summary>
		/// Called from the constructor before any handle exists, so the repaint is skipped there.
		/// </summary>
		internal virtual void InitColors()
		{
			BackColor = Root.BackColor;
			ForeColor = Root.ForeColor;
			
			InitColorsRecursive( this );
		
			if( IsHandleCreated == true ) Invalidate( true );
		}

		private class YComparer : IComparer<Control> 
		{
			/// <summary>
			/// Orders controls top to bottom by screen position, with ties broken left to right.
			/// </summary>
			public int Compare( Control a, Control b )
			{
				// Location is in the parent's space; the control's own client origin is on screen.
				Point aPos = a.PointToScreen( Point.Empty );
				Point bPos = b.PointToScreen( Point.Empty );
				int yOrder = aPos.Y.CompareTo(bPos.Y);
				if (yOrder == 0) { return aPos.X.CompareTo(bPos.X); }
				return yOrder;
			}
		}
		private static YComparer yComp = new YComparer();

		public FloatingWindow()
		{
			ShowInTaskbar = false;
			suppressClosing = true;
			DoubleBuffered = true;
			StartPosition = FormStartPosition.Manual;
			InitColors();
			DockType = DockType.None;
			defaultDock = DockType.None;
			allowedDock = DockType.None;
			Icon = Resources.icon_32;
			AutoScaleMode = AutoScaleMode.None;
		}

		/// <summary>
		/// Shows without taking focus, then moves into the topmost band. The current bounds are
		/// passed because no SWP_NOMOVE or SWP_NOSIZE flag is given.
		/// </summary>
		protected void ShowInactiveTopmost()
		{
			ShowWindow( Handle, SW_SHOWNOACTIVATE );
			SetWindowPos( Handle, HWND_TOPMOST,
				Left, Top, Width, Height,
				SWP_NOACTIVATE );
		}

		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
			if( DesignMode == true ) return;
			if( enabledInRender == true )
				Root.RegisterControl( this );
				
			//dock it if it has a default position
			if( Root.MainWindow == null || allowedDock == DockType.None ) return;
			if( Root.MainWindow.Forms.Contains( this ) == false )
				Root.MainWindow.Forms.Add( this );

			if( defaultDock != DockType.None )
			{
				Rectangle mainRect = Root.MainWindow.GetWindowRect();
				Rectangle thisScreen = Screen.FromHandle( Root.MainWindow.Handle ).Bounds;
				// Each side needs more than 50 pixels between the main window and that screen
				// edge, and the slot must be empty. For example, with the main window's left edge
				// 40 pixels from the screen's left edge, Left docking is refused and the window
				// moves to the main window's corner.
				switch( defaultDock )
				{
				case DockType.Left:
					if( Root.MainWindow.LeftDock == null && ( mainRect.Left - thisScreen.Left ) > 50 )
					{
						DockType = DockType.Left;
						Root.MainWindow.LeftDock = this;
						if( resizeWhenDocked == true )
							Height = Root.MainWindow.GetWindowRect().Height;
						
						return;
					}
					break;
				case DockType.Right:
					if( Root.MainWindow.RightDock == null && 
						( thisScreen.Right - mainRect.Right ) > 50 )
					{
						DockType = DockType.Right;
						Root.MainWindow.RightDock = this;
						if( resizeWhenDocked == true )
							Height = Root.MainWindow.GetWindowRect().Height;
						return;
					}
					break;
				case DockType.Top:
					if( Root.MainWindow.TopDock == null && 
						( mainRect.Top - thisScreen.Top ) > 50 )
					{
						DockType = DockType.Top;
						Root.MainWindow.TopDock = this;
						
						if( resizeWhenDocked == true )
							Width = Root.MainWindow.GetWindowRect().Width;
						
						return;
					}
					break;
				// Any other default dock leaves the window where it is.
				default:
					return;
				}				

				Location = mainRect.Location;
			}
		}

		private void GetChildControls( Control c, List<Control> controls )
		{
			controls.Add( c );
			foreach( Control childC in c.Controls ) GetChildControls( childC, controls );
		}

		protected List<Control> GetAllControls()
		{
			List<Control> allCtrls = new List<Control>();
			GetChildControls( this, allCtrls );
			return allCtrls;
		}

		/// <summary>
		/// Candidates are every nested control, sorted by screen position and reversed when going
		/// backwards.
		/// </summary>
		internal void FocusNext( Control from, bool reverse )
		{
			List<Control> allCtrls = GetAllControls();
			allCtrls.Sort( yComp );
			if (reverse) allCtrls.Reverse();

			// If from is not in the list, fromIndex is -1 and the search starts at the first control.
			int fromIndex = allCtrls.IndexOf( from );
			// When from is last, the search starts over at index 1 and reaches index 0 last, after
			// wrapping.
			if (fromIndex == allCtrls.Count-1) fromIndex = 0;
			for( int i = fromIndex+1; i < allCtrls.Count; i++ )
			{
				Control ct = allCtrls[ i ];
				{
					// Only an enabled, visible, focusable SpinnerTextBox takes focus; the loop
					// wraps and stops on coming back to fromIndex.
					if( ct is SpinnerTextBox && ct.Enabled && ct.Visible && ct.CanFocus )
					{
						ct.Focus();
						return;
					}
				}
				// -1, so the next pass starts at the first control; with fromIndex -1 the search ends here.
				if( i == allCtrls.Count - 1 ) i = -1;
				if (i == fromIndex) break;
			}
		}
		
		protected override void OnHandleDestroyed( EventArgs e )
		{
			// Unregisters only when registration could have happened and a main window exists.
			if( DesignMode == false && Root.MainWindow != null && enabledInRender == true ) 
				Root.UnRegisterControl( this );

			base.OnHandleDestroyed( e );				
		}

		protected override void OnVisibleChanged( EventArgs e )
		{
			base.OnVisibleChanged( e );
			if( Visible == true && Root.MainWindow != null )
			{
				IntPtr h = Root.MainWindow.Handle;
			}
			else return;
			// The working area of the display holding the main window is used, not the window's
			// own display.
			Rectangle scRect = Screen.FromHandle( Root.MainWindow.Handle ).WorkingArea;

			//is it visible enough on a display and if not, reposition it
			Rectangle checkRect = scRect;
			checkRect.Intersect( Bounds );
			// The window is moved when less than half its area lies on that working area, or when
			// its corner sits above or left of the visible part. For example, a 200x100 window
			// with a 60x100 overlap gives 60*100*2 = 12000 < 20000, so it is centred and undocked.
			if (checkRect.Width* checkRect.Height * 2 < Width * Height ||
				Location.Y < checkRect.Top || Location.X < checkRect.Left )
			{
				DockType = DockType.None;
				Location = new Point( 
					scRect.X + scRect.Width/2 - Width/2, 
					scRect.Y + scRect.Height /2 - Height/2  );
			}


		}

		

		protected override void OnMove( EventArgs e )
		{
			// Raised first, so Move reaches its subscribers whether or not the window snaps.
			base.OnMove( e );
			if( Root.MainWindow == null ) return;
			// Snapping is skipped while parentDragging is set, and nothing changes when no dock is
			// allowed.
			if( allowedDock != DockType.None && parentDragging == false )
			{
				Rectangle mainRect = Root.MainWindow.GetWindowRect();
				// Top snapping needs the left edges within 30 pixels and this window's bottom edge
				// within 30 pixels of the main window's top edge.
				if(( allowedDock & DockType.Top ) > 0 
						&& Math.Abs( Bounds.X - mainRect.X ) < 30 
						&& Math.Abs( Bounds.Y + Height - mainRect.Y ) < 30 )
				{
					DockType = DockType.Top;
					Root.MainWindow.TopDock = this;
					return;
				}

				// Left and Right snapping need the facing edges within 30 pixels and the top edges
				// aligned within 30 pixels. Sides are tried in the order Top, Left, Right, and the
				// first match wins.
				if(( allowedDock & DockType.Left ) > 0 
						&& Math.Abs( Bounds.Right - mainRect.X ) < 30 
						&& Math.Abs( Location.Y - mainRect.Y ) < 30 )
				{
					DockType = DockType.Left;
					Root.MainWindow.LeftDock = this;
					return;
				}

				if(( allowedDock & DockType.Right ) > 0 
					&& Math.Abs( Bounds.Left - mainRect.Right ) < 30 
					&& Math.Abs( Location.Y - mainRect.Y ) < 30 )
				{
					DockType = DockType.Right;
					Root.MainWindow.RightDock = this;
					return;
				}
				// A move away from every edge clears the dock type.
				DockType = DockType.None;
			}
			
		}

		/// <summary>
		/// Hides Form.Show so that the window is always owned by Root.Wrapper.
		/// </summary>
		public virtual void Show()
		{
			Show( Root.Wrapper );
		}

		public void ShowDialog()
		{
			ShowDialog( Root.Wrapper );
		}

		/// <summary>
		/// Raises the window to the top of its z-order band, keeping its position and size, without
		/// activating it.
		/// </summary>
		public void BringToFrontWithoutActivation()
		{
			SetWindowPos(this.Handle, HWND_TOP,0, 0, 0, 0, SWP_NOACTIVATE|SWP_NOMOVE|SWP_NOSIZE);
		}

		protected override void OnClosing( CancelEventArgs e )
		{
			// A dialog is closed as it is: Mono re-enables the other windows only when it closes.
			if( suppressClosing == true && !Modal )
			{
				e.Cancel = true;
				Hide();
			}
			base.OnClosing( e );
		}
	}
}
