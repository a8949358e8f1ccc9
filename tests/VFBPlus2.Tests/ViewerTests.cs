/*
 * Tests for the viewer the fixture attached to its frame-buffer window: zoom in the title, the
 * elements and split menus, picking, region editing, the film strip and restoring hidden windows.
 * Mouse input is sent as window messages to the viewer's handle and followed by Pump so the
 * resulting paints and events run. Native region calls go through exports of VFBPlus2.dlx. The
 * constructor puts the viewer into a known state before each test: toolbar active, at least two
 * history images, zoom 1 and translation centred.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using VFBPlus2.Controls;
using Xunit;

namespace VFBPlus2.Tests
{
	/// <summary>
	/// The viewer attached to a frame-buffer window laid out as the host's (image window, rollouts,
	/// toolbar), with two script bitmaps in the history; mouse input goes through the window.
	/// </summary>
	[Collection("Plugin")]
	public class ViewerTests
	{
		/// <summary>
		/// RECTF edges are fractions of the image size, as the 0.25 to 0.75 values below show.
		/// </summary>
		[DllImport("VFBPlus2.dlx")]
		static extern bool VfbPlusGetRegion(ref RegionHelper.RECTF r);
		[DllImport("VFBPlus2.dlx")]
		static extern bool VfbPlusSetRegion(RegionHelper.RECTF r);
		[DllImport("VFBPlus2.dlx")]
		static extern void InvokeEditRegion();

		readonly VFB vfb = Root.VFB;

		public ViewerTests(PluginFixture plugin)
		{
			Root.Toolbar.VFBPlusActive = true;
			while (Root.History.Count < 2)
				Root.History.AddMaxscriptBitmap();
			vfb.Zoom = 1;
			// (0.5, 0.5) centres the image, so the client centre maps to the image centre, which
			// the pick formula relies on.
			vfb.SetTranslationByPercentage(new PointF(0.5f, 0.5f));
			Pump();
		}

		static void Pump()
		{
			// 20 rounds of DoEvents with a 10 ms sleep, about 200 ms in all.
			for (int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		void Send(int msg, Point p)
		{
			// Packs y into the high 16 bits and x into the low 16 bits, as Win32 mouse messages
			// do: (30, 40) gives 40 << 16 | 30 = 2621470. Only non-negative values below 65536
			// fit.
			OverridenWindow.SendMessage(vfb.Handle, msg, IntPtr.Zero, new IntPtr(p.Y << 16 | p.X));
			Pump();
		}

		Point Centre { get { return new Point(vfb.clientRect.Width / 2, vfb.clientRect.Height / 2); } }

		[Fact]
		public void ZoomShowsInTitle()
		{
			// Zoom 0.1 is expected to end the title with ", 10%".
			vfb.Zoom = 0.1f;
			StringBuilder title = new StringBuilder(256);
			OverridenWindow.GetWindowText(Root.MainWindow.Handle, title, title.Capacity);
			Assert.EndsWith(", 10%", title.ToString());
		}

		[Fact]
		public void ElementsDropdownNamesTheShownElementOfANewImage()
		{
			Root.History.AddLiveEntry("scene.max", null, null);
			new Root().PostRender();
			// Picks the third entry of the elements list; adding another image must reset the
			// dropdown to index 0.
			Root.Toolbar.ddlElements.InvokeFlyoff(2);
			Assert.Equal(2, vfb.ActiveElement);
			Root.History.AddMaxscriptBitmap();
			Assert.Equal(0, Root.Toolbar.ddlElements.SelectedIndex);
		}

		[Fact]
		public void SwapFromSplitMenuSwapsHistoryIndexes()
		{
			Root.History.SetA(0);
			Root.History.SetB(1);
			// Item 4 of the split button's menu is expected to swap the A and B indexes and turn
			// split on.
			Root.Toolbar.btnSplit.InvokeFlyoff(4);
			Assert.Equal(1, Root.History.IndexA);
			Assert.Equal(0, Root.History.IndexB);
			Assert.Same(Root.History.Images[1], vfb.ImageA);
			Assert.True(vfb.SplitActive);
		}

		[Fact]
		public void PickClickRaisesImageSpacePoint()
		{
			PointEventArgs picked = null;
			EventHandler<PointEventArgs> h = (s, e) => picked = e;
			vfb.PointPicked += h;
			vfb.Zoom = 2;
			vfb.PickMode = PickCommandMode.FocalPoint;
			// 0x201 and 0x202 are the Win32 left-button down and up messages, sent 20 px right of
			// and 10 px above the centre, at zoom 2.
			Send(0x201, new Point(Centre.X + 20, Centre.Y - 10));
			Send(0x202, new Point(Centre.X + 20, Centre.Y - 10));
			vfb.PickMode = PickCommandMode.None;
			vfb.PointPicked -= h;
			Size size = vfb.bitmapA.Size;
			Assert.Equal(size, picked.BitmapSize);
			// Half the bitmap plus the client offset divided by the zoom, floored; for 640 × 480
			// that is (320 + 10, 240 − 5) = (330, 235). Subtracting width / 2f allows for the
			// odd-size rounding in Centre.
			Assert.Equal(new Point((int)Math.Floor(size.Width / 2f + (Centre.X - vfb.clientRect.Width / 2f + 20) / 2),
				(int)Math.Floor(size.Height / 2f + (Centre.Y - vfb.clientRect.Height / 2f - 10) / 2)), picked.BitmapSpacePoint);
		}

		[Fact]
		public void RegionDraggedInViewerReachesHost()
		{
			VfbPlusSetRegion(new RegionHelper.RECTF(RectangleF.FromLTRB(0.25f, 0.25f, 0.75f, 0.75f)));
			InvokeEditRegion();
			// Waits up to 10 pumps for edit mode.
			for (int i = 0; i < 10 && !vfb.EditingRegion; i++)
				Pump();
			Assert.True(vfb.ShowRegionRect);
			// Without the overlays the region is not drawn, so a drag pans instead.
			RegionHelper.RECTF r = new RegionHelper.RECTF();
			vfb.ShowUIOverlays = false;
			Send(0x201, Centre);
			Send(0x202, new Point(Centre.X + 64, Centre.Y + 48));
			VfbPlusGetRegion(ref r);
			// With the overlays off the left edge must stay at 0.25.
			Assert.Equal(0.25f, r.l);
			vfb.ShowUIOverlays = true;
			Send(0x201, Centre);
			Send(0x202, new Point(Centre.X + 64, Centre.Y + 48));
			VfbPlusGetRegion(ref r);
			InvokeEditRegion();
			Size size = vfb.bitmapA.Size;
			// At zoom 1 a 64 × 48 drag moves the region by 64 / width and 48 / height; a 640-wide
			// image gives 0.25 + 0.1 = 0.35, compared to 3 decimals.
			Assert.Equal(0.25f + 64f / size.Width, r.l, 3);
			Assert.Equal(0.75f + 48f / size.Height, r.b, 3);
		}

		[Fact]
		public void FilmStripClickSetsARightClickSetsBFilterHidesOtherViewsAndItComesBackFromDock()
		{
			// The host gives its version before the film strip opens; before 2018 it has dock entries.
			SystemInfo info = Root.SystemInfo;
			// Saved here and restored at the end, so the host version changed for this test does
			// not reach others.
			string ram = info.TotalRAM, release = info.MaxRelease, version = info.MaxVersion;
			Root.SystemInfo.SetMaxInfo("16 GB", "2017", "19000");
			Root.History.DeleteAllEntries(true);
			Root.History.AddMaxscriptBitmap();
			Root.History.AddMaxscriptBitmap();
			FilmStrip.FilmStrip strip = Root.FilmStrip;
			FilmStrip.FilmStripHostForm host = Root.FilmStripHostForm;
			host.Show();
			Bitmap first = Root.History.Images[0].Thumbnail;
			// x inside the second thumbnail: the first thumbnail's width scaled to the strip
			// height, plus 5. A 160 × 120 thumbnail in a 60-high strip gives 80 + 5 = 85.
			int second = first.Width * strip.Height / first.Height + 5;
			Action<int, int> click = (msg, x) =>
			{
				// y is 10; msg + 1 is the matching button-up message (0x201 → 0x202, 0x204 →
				// 0x205).
				OverridenWindow.SendMessage(strip.Handle, msg, IntPtr.Zero, new IntPtr(10 << 16 | x));
				OverridenWindow.SendMessage(strip.Handle, msg + 1, IntPtr.Zero, new IntPtr(10 << 16 | x));
				for (int i = 0; i < 20; i++)
					Application.DoEvents();
			};
			click(0x201, 5);
			Assert.Equal(0, Root.History.IndexA);
			// 0x204 is a right-button press; it must set B and turn split on.
			click(0x204, second);
			Assert.True(Root.VFB.SplitActive);
			Assert.Equal(1, Root.History.IndexB);
			// With "Nothing" passed to 0x4010, a click where the second thumbnail was must leave
			// IndexA at 0.
			new Root().Command(0x4010, 0, "Nothing");
			click(0x201, second);
			Assert.Equal(0, Root.History.IndexA);
			new Root().Command(0x4010, 0, null);
			host.Hide();
			// Taking the strip out of the host, as docking does; ReturnFromDock must show the host
			// and parent the strip to it again.
			host.Controls.Remove(strip);
			host.ReturnFromDock();
			Assert.True(host.Visible);
			Assert.Same(host, strip.Parent);
			// An image added while the strip is hidden is there when it shows again.
			host.Hide();
			Root.History.AddMaxscriptBitmap();
			host.Show();
			// Every thumbnail step is second − 5, so 2 × (second − 5) + 5 = 2 × second − 5 lands
			// inside the third one.
			click(0x204, 2 * second - 5);
			Assert.Equal(2, Root.History.IndexB);
			host.Hide();
			info.SetMaxInfo(ram, release, version);
		}

		[Fact]
		public void RestoreFromATitleBarDoubleClickShowsTheHiddenWindowsAgain()
		{
			Root.CCHostForm.Visible = true;
			// HideChildren hides the visible colour-correction host; the restore below must show
			// it again.
			Root.MainWindow.HideChildren();
			// SC_RESTORE with the low bits that Windows sets for a double click on the title bar.
			Message m = Message.Create(Root.MainWindow.Handle, 0x112, new IntPtr(0xF122), IntPtr.Zero);
			// WndProc is non-public, so it is called by reflection, which hands the message
			// straight to MainWindow's handler.
			typeof(MainWindow).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Root.MainWindow, new object[] { m });
			Assert.True(Root.CCHostForm.Visible);
			Root.CCHostForm.Hide();
		}
	}
}
