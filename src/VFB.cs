using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VFBPlus2.Controls;
using VFBPlus2.Stamper;

namespace VFBPlus2
{
	/// <summary>
	/// The viewer: subclasses the host's image window and shows image A (and B when split) over
	/// it, with its colour correction, zoom and pan.
	/// </summary>
	public class VFB : OverridenWindow
	{
		const int SB_HORZ = 0, SB_VERT = 1, SB_BOTH = 3, SB_THUMBPOSITION = 4;
		const int WM_HSCROLL = 0x0114, WM_VSCROLL = 0x0115;
		const int SIF_RANGE = 1, SIF_PAGE = 2, SIF_POS = 4;
		const int WM_PAINT = 0x000F, WM_MOUSEMOVE = 0x0200, WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202,
			WM_RBUTTONUP = 0x0205, WM_MBUTTONDOWN = 0x0207, WM_MBUTTONUP = 0x0208, MK_CONTROL = 8;
		static readonly float[] zoomSteps = { 0.1f, 0.25f, 0.5f, 0.75f, 1, 1.5f, 2, 3, 4, 6, 8, 12, 16 };
		enum Drag { None, Pan, Split, Stamp, Region }

		[StructLayout(LayoutKind.Sequential)]
		struct SCROLLINFO
		{
			public int cbSize, fMask, nMin, nMax, nPage, nPos, nTrackPos;
		}

		[DllImport("user32.dll")]
		static extern bool ShowScrollBar(IntPtr hWnd, int wBar, bool bShow);
		[DllImport("user32.dll")]
		static extern bool GetScrollInfo(IntPtr hWnd, int fnBar, ref SCROLLINFO si);

		/// <summary>
		/// Image A as displayed, at full size.
		/// </summary>
		internal Bitmap bitmapA;
		internal bool editingStamping;

		ImageEntry imageA, imageB;
		StampingInfo stampingInfo = StampingInfo.Global;
		DisplayChannel displayType = DisplayChannel.Opaque;
		bool splitActive;
		SplitType splitType = SplitType.Vertical;
		bool showUIOverlays;
		float zoom = 1.0f;
		/// <summary>
		/// The image point at the window centre, as fractions of the image size.
		/// </summary>
		PointF translation = new PointF(0.5f, 0.5f);
		bool scrollbarsVisible = true;
		PickCommandMode pickMode = PickCommandMode.None;
		RectangleF regionRectF;
		bool showRegionRect;
		bool editingRegion;
		bool editingRegionInVFB;
		/// <summary>
		/// B as displayed, made again whenever bitmapA is replaced (bitmapBFor is the bitmapA it
		/// goes with) or B changes.
		/// </summary>
		Bitmap bitmapB, bitmapBFor, backBuffer;
		/// <summary>
		/// The split position as a fraction of the image width (vertical) or height.
		/// </summary>
		float split = 0.5f;
		Drag drag;
		Point dragStart;
		PointF dragTranslation;
		RectangleF dragRegion;
		int dragEdges;
		RegionHelper regionHelper;
		System.Windows.Forms.Timer renderTimer = new System.Windows.Forms.Timer { Interval = 1000 };
		Font captionFont = new Font(FontFamily.GenericSansSerif, 11f, GraphicsUnit.Pixel);

		internal event EventHandler StartRegion;
		internal event EventHandler CloseRegion;
		internal event EventHandler EndRegion;
		internal event EventHandler PickModeChanged;
		internal event EventHandler<PointEventArgs> PointPicked;

		#region Properties

		/// <summary>
		/// The host's scroll bars stay hidden on the window while the viewer hides them; a window
		/// the viewer leaves gets them back.
		/// </summary>
		public override IntPtr Hwnd
		{
			set
			{
				if (Handle != IntPtr.Zero && !scrollbarsVisible)
					ShowScrollBar(Handle, SB_BOTH, true);
				base.Hwnd = value;
				if (value != IntPtr.Zero && !scrollbarsVisible)
					ShowScrollBar(value, SB_BOTH, false);
			}
		}

		public override bool Active
		{
			get { return active; }
			set
			{
				active = value;
				Invalidate();
			}
		}

		internal ImageEntry ImageA
		{
			get { return imageA; }
			set
			{
				imageA = value;
				stampingInfo.Image = value;
				BitmapAChanged();
				Root.Toolbar.UpdateImageProperties();
				Root.CCHostForm.UpdateUI();
			}
		}

		internal ImageEntry ImageB
		{
			get { return imageB; }
			set
			{
				imageB = value;
				bitmapBFor = null;
				Invalidate();
			}
		}

		/// <summary>
		/// The stamp shown and applied; it always refers to image A.
		/// </summary>
		internal StampingInfo StampingInfo
		{
			get { return stampingInfo; }
			set
			{
				stampingInfo = value;
				value.Image = imageA;
				Invalidate();
			}
		}

		/// <summary>
		/// The element of image A shown, by index into its elements.
		/// </summary>
		internal int ActiveElement
		{
			get { return imageA == null ? 0 : imageA.activeElement; }
			set
			{
				if (imageA == null || value < 0 || value >= imageA.elements.Count)
					return;
				imageA.activeElement = value;
				BitmapAChanged();
			}
		}

		internal DisplayChannel DisplayType
		{
			get { return displayType; }
			set
			{
				displayType = value;
				BitmapAChanged();
			}
		}

		/// <summary>
		/// Turning the split on without a B image shows the history's B entry.
		/// </summary>
		internal bool SplitActive
		{
			get { return splitActive; }
			set
			{
				splitActive = value;
				History history = Root.History;
				if (value && imageB == null && history.Count > 0)
					ImageB = history.Images[Math.Max(0, Math.Min(history.IndexB, history.Count - 1))];
				Invalidate();
				Root.Toolbar.UpdateImageProperties();
			}
		}

		internal SplitType SplitType
		{
			get { return splitType; }
			set
			{
				splitType = value;
				Invalidate();
			}
		}

		internal bool ShowUIOverlays
		{
			get { return showUIOverlays; }
			set
			{
				showUIOverlays = value;
				Invalidate();
			}
		}

		/// <summary>
		/// 1 is 100 %.
		/// </summary>
		internal float Zoom
		{
			get { return zoom; }
			set
			{
				zoom = value;
				Root.MainWindow.UpdateTitle();
				Invalidate();
			}
		}

		internal PickCommandMode PickMode
		{
			get { return pickMode; }
			set
			{
				if (pickMode == value)
					return;
				pickMode = value;
				if (PickModeChanged != null)
					PickModeChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The render region in fractions of the image, as the host's region calls take it.
		/// </summary>
		internal RectangleF RegionRectF
		{
			get { return regionRectF; }
			set
			{
				if (regionRectF == value)
					return;
				regionRectF = value;
				if (showRegionRect)
					Invalidate();
			}
		}

		internal bool ShowRegionRect
		{
			get { return showRegionRect; }
			set
			{
				if (showRegionRect == value)
					return;
				showRegionRect = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The host's region editor is open.
		/// </summary>
		internal bool EditingRegion
		{
			get { return editingRegion; }
			set
			{
				if (editingRegion == value)
					return;
				editingRegion = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The region is being dragged in this viewer.
		/// </summary>
		internal bool EditingRegionInVFB
		{
			get { return editingRegionInVFB; }
		}

		#endregion

		/// <summary>
		/// Also starts the region polling and follows the render state.
		/// </summary>
		internal void RegisterHistory()
		{
			Root.History.ImageRemoved += History_ImageRemoved;
			Root.History.ImageAdded += History_ImageAdded;
			Root.IsRenderingChanged += Root_IsRenderingChanged;
			renderTimer.Tick += renderTimer_Tick;
			regionHelper = new RegionHelper(this);
			regionHelper.Start();
		}

		void Root_IsRenderingChanged(object sender, EventArgs e)
		{
			if (Root.IsRendering)
			{
				regionHelper.RenderStarted();
				if (regionHelper.GetRenderType() == RenderType.Region)
					regionHelper.RegionModeSet();
				renderTimer.Start();
			}
			else
			{
				renderTimer.Stop();
				regionHelper.RenderEnded();
				Invalidate();
			}
			// The buttons that are off while rendering follow the state.
			Root.Toolbar.Update();
		}

		/// <summary>
		/// While rendering, the live image and its time estimate are refreshed every second.
		/// </summary>
		void renderTimer_Tick(object sender, EventArgs e)
		{
			RenderImageEntry r = imageA as RenderImageEntry;
			if (r == null || !r.isRendering)
				return;
			r.UpdateEstimatedRenderTime();
			BitmapAChanged();
		}

		/// <summary>
		/// History.AddImage leaves the toolbar to the viewer: the buttons that need history are enabled.
		/// </summary>
		void History_ImageAdded(object sender, EventArgs e)
		{
			Root.Toolbar.Update();
		}

		void History_ImageRemoved(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// A and B swap places in the history's indexes too.
		/// </summary>
		internal void SwapAB()
		{
			History history = Root.History;
			int a = history.IndexA, b = history.IndexB;
			if (a < 0 || b < 0 || a >= history.Count || b >= history.Count)
				return;
			history.SetA(b);
			history.SetB(a);
		}

		/// <summary>
		/// Image A's pixels changed: process it again into bitmapA.
		/// </summary>
		internal void BitmapAChanged()
		{
			if (imageA == null)
			{
				if (bitmapA != null)
				{
					bitmapA.Dispose();
					bitmapA = null;
				}
				Invalidate();
				return;
			}
			Bitmap old = bitmapA;
			bitmapA = imageA.ProcessForDisplay(imageA.activeElement, displayType);
			if (old != null)
				old.Dispose();
			Root.Histogram.UpdateHistogram(bitmapA);
			Invalidate();
		}

		internal void OnColorCorrectionChanged()
		{
			BitmapAChanged();
		}

		/// <summary>
		/// The display reads Settings.ShowPAR when it paints.
		/// </summary>
		internal void UpdatePixelAspectRatio()
		{
			Invalidate();
		}

		#region Display

		/// <summary>
		/// While inactive the host's own window works as before; active, the viewer paints over it
		/// after the host and takes the mouse.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (!active)
			{
				base.WndProc(ref m);
				return;
			}
			long l = m.LParam.ToInt64();
			Point p = new Point((short)(l & 0xFFFF), (short)(l >> 16));
			switch (m.Msg)
			{
				case WM_PAINT:
					base.WndProc(ref m);
					Paint();
					return;
				case WM_ERASEBKGND:
					m.Result = new IntPtr(1);
					return;
				case WM_SIZE:
					base.WndProc(ref m);
					UpdateClientRect();
					Invalidate();
					return;
				case WM_MOUSEWHEEL:
					// The point is in screen coordinates.
					ZoomAt(ScreenToClient(p), (short)(m.WParam.ToInt64() >> 16));
					return;
				case WM_LBUTTONDOWN:
				case WM_MBUTTONDOWN:
					MouseDown(p, m.Msg == WM_MBUTTONDOWN, (m.WParam.ToInt64() & MK_CONTROL) != 0);
					return;
				case WM_MOUSEMOVE:
					MouseMove(p);
					return;
				case WM_LBUTTONUP:
				case WM_MBUTTONUP:
					MouseMove(p);
					MouseUp();
					return;
				case WM_RBUTTONUP:
					// A right click ends the host's region editing.
					if (editingRegion && CloseRegion != null)
						CloseRegion(this, EventArgs.Empty);
					return;
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Image A's rectangle in client coordinates: zoomed, widened by the pixel aspect when
		/// shown, centred on an axis where it fits, else placed by the pan (which is kept inside).
		/// </summary>
		RectangleF ImageRect()
		{
			float w = bitmapA.Width * zoom * (Root.Settings.showPAR && imageA != null ? imageA.pixelAspect : 1f);
			float h = bitmapA.Height * zoom;
			translation = new PointF(ClampPan(translation.X, w, clientRect.Width), ClampPan(translation.Y, h, clientRect.Height));
			return new RectangleF(clientRect.Width / 2f - translation.X * w, clientRect.Height / 2f - translation.Y * h, w, h);
		}

		static float ClampPan(float t, float size, int window)
		{
			return size <= window ? 0.5f : Math.Max(window / 2f / size, Math.Min(t, 1f - window / 2f / size));
		}

		/// <summary>
		/// A client point in image pixels.
		/// </summary>
		Point ToImage(Point p)
		{
			RectangleF r = ImageRect();
			return new Point((int)Math.Floor((p.X - r.X) * bitmapA.Width / r.Width), (int)Math.Floor((p.Y - r.Y) * bitmapA.Height / r.Height));
		}

		/// <summary>
		/// Steps through zoomSteps, keeping the image point under the cursor in place.
		/// </summary>
		void ZoomAt(Point p, int delta)
		{
			float next = delta > 0 ? Array.Find(zoomSteps, z => z > zoom) : Array.FindLast(zoomSteps, z => z < zoom);
			if (bitmapA == null || next == 0)
				return;
			RectangleF r = ImageRect();
			float w = r.Width * next / zoom, h = r.Height * next / zoom;
			translation = new PointF((p.X - r.X) / r.Width - (p.X - clientRect.Width / 2f) / w,
				(p.Y - r.Y) / r.Height - (p.Y - clientRect.Height / 2f) / h);
			Zoom = next;
		}

		Bitmap GetBitmapB()
		{
			if (!splitActive || imageB == null)
				return null;
			if (bitmapBFor != bitmapA)
			{
				if (bitmapB != null)
					bitmapB.Dispose();
				bitmapB = imageB.ProcessForDisplay(imageB.activeElement, displayType);
				bitmapBFor = bitmapA;
			}
			return bitmapB;
		}

		/// <summary>
		/// The part of the image rectangle that shows A in a split.
		/// </summary>
		RectangleF SplitRectA(RectangleF r)
		{
			return splitType == SplitType.Vertical ? new RectangleF(r.X, r.Y, r.Width * split, r.Height) :
				new RectangleF(r.X, r.Y, r.Width, r.Height * split);
		}

		/// <summary>
		/// Draws into a back buffer and copies it over the window.
		/// </summary>
		void Paint()
		{
			UpdateClientRect();
			if (clientRect.Width <= 0 || clientRect.Height <= 0)
				return;
			if (backBuffer == null || backBuffer.Size != clientRect.Size)
			{
				if (backBuffer != null)
					backBuffer.Dispose();
				backBuffer = new Bitmap(clientRect.Width, clientRect.Height);
			}
			SettingsClass s = Root.Settings;
			using (Graphics g = Graphics.FromImage(backBuffer))
			{
				g.Clear(s.canvasColor);
				if (bitmapA != null)
				{
					RectangleF r = ImageRect();
					g.InterpolationMode = s.interpolatedZoom ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
					g.PixelOffsetMode = PixelOffsetMode.Half;
					if (displayType == DisplayChannel.Checker)
						using (Brush b = new HatchBrush(HatchStyle.LargeCheckerBoard, Color.Gray, Color.DarkGray))
							g.FillRectangle(b, r);
					else if (displayType == DisplayChannel.Color)
						using (Brush b = new SolidBrush(s.customBGColor))
							g.FillRectangle(b, r);
					PaintImages(g, r);
					PaintStamp(g, r);
					if (showUIOverlays)
						PaintOverlays(g, r);
				}
			}
			using (Graphics g = Graphics.FromHwnd(Handle))
				g.DrawImageUnscaled(backBuffer, 0, 0);
		}

		/// <summary>
		/// A alone; or A and B side by side (A left of or above the split line); or one over the
		/// other for the composite types. B is drawn in A's rectangle.
		/// </summary>
		void PaintImages(Graphics g, RectangleF r)
		{
			Bitmap b = GetBitmapB();
			if (b == null)
			{
				g.DrawImage(bitmapA, r);
				return;
			}
			if (splitType == SplitType.CompositeBA || splitType == SplitType.CompositeAB)
			{
				bool bOver = splitType == SplitType.CompositeBA;
				g.DrawImage(bOver ? bitmapA : b, r);
				g.DrawImage(bOver ? b : bitmapA, r);
				return;
			}
			RectangleF a = SplitRectA(r);
			g.SetClip(a, CombineMode.Exclude);
			g.DrawImage(b, r);
			g.SetClip(a);
			g.DrawImage(bitmapA, r);
			g.ResetClip();
			if (Root.Settings.showSplitline)
				using (Pen pen = new Pen(Root.Settings.controlsColor))
					if (splitType == SplitType.Vertical)
						g.DrawLine(pen, a.Right, r.Top, a.Right, r.Bottom);
					else
						g.DrawLine(pen, r.Left, a.Bottom, r.Right, a.Bottom);
		}

		/// <summary>
		/// The stamp in image coordinates, with selection frames while the stamp is edited.
		/// </summary>
		void PaintStamp(Graphics g, RectangleF r)
		{
			GraphicsState state = g.Save();
			g.SetClip(r);
			g.TranslateTransform(r.X, r.Y);
			g.ScaleTransform(r.Width / bitmapA.Width, r.Height / bitmapA.Height);
			using (Pen line = new Pen(Root.Settings.controlsColor, 1f / zoom))
			using (Pen control = new Pen(Root.Settings.guidesColor, 1f / zoom))
				stampingInfo.Paint(g, editingStamping, line, control);
			g.Restore(state);
		}

		/// <summary>
		/// Guides (rule of thirds, golden section or centre cross, by the guides button), the
		/// render region, the title and render time caption and the pan bars.
		/// </summary>
		void PaintOverlays(Graphics g, RectangleF r)
		{
			SettingsClass s = Root.Settings;
			ToolbarButton guides = Root.Toolbar.btnCompGuides;
			if (guides.IsChecked)
				using (Pen pen = new Pen(s.guidesColor))
					foreach (float f in guides.SelectedIndex == 0 ? new float[] { 1 / 3f, 2 / 3f } :
						guides.SelectedIndex == 1 ? new float[] { 0.382f, 0.618f } : new float[] { 0.5f })
					{
						g.DrawLine(pen, r.X + r.Width * f, r.Top, r.X + r.Width * f, r.Bottom);
						g.DrawLine(pen, r.Left, r.Y + r.Height * f, r.Right, r.Y + r.Height * f);
					}

			if (showRegionRect)
			{
				RectangleF rr = RegionOnScreen(r);
				using (Pen pen = new Pen(s.controlsColor))
				{
					if (!editingRegion && !editingRegionInVFB)
						pen.DashStyle = DashStyle.Dash;
					g.DrawRectangle(pen, rr.X, rr.Y, rr.Width, rr.Height);
					if (editingRegion || editingRegionInVFB)
						foreach (PointF c in new PointF[] { rr.Location, new PointF(rr.Right, rr.Top), new PointF(rr.Left, rr.Bottom), new PointF(rr.Right, rr.Bottom) })
							g.DrawRectangle(pen, c.X - 3, c.Y - 3, 6, 6);
				}
			}

			if (s.showRenderTime && imageA != null)
			{
				string text = imageA.TitleString + "   " + imageA.RenderTimeString;
				RenderImageEntry re = imageA as RenderImageEntry;
				if (re != null && re.isRendering && re.EstimatedTimeString.Length > 0)
					text += " / " + re.EstimatedTimeString;
				float h = captionFont.Height + 4;
				float y = s.showRenderTimeLocation == 0 ? Math.Max(r.Top, 0) : Math.Min(r.Bottom, clientRect.Height) - h;
				using (Brush b = new SolidBrush(Color.FromArgb(128, Color.Black)))
					g.FillRectangle(b, Math.Max(r.Left, 0), y, Math.Min(r.Right, clientRect.Width) - Math.Max(r.Left, 0), h);
				using (Brush b = new SolidBrush(s.controlsColor))
					g.DrawString(text, captionFont, b, Math.Max(r.Left, 0) + 3, y + 2);
			}

			if (s.showScrollbars)
				using (Brush b = new SolidBrush(Color.FromArgb(128, s.controlsColor)))
				{
					int cw = clientRect.Width, ch = clientRect.Height;
					if (r.Width > cw)
						g.FillRectangle(b, -r.X * cw / r.Width, ch - 6, cw * cw / r.Width, 6);
					if (r.Height > ch)
						g.FillRectangle(b, cw - 6, -r.Y * ch / r.Height, 6, ch * ch / r.Height);
				}
		}

		/// <summary>
		/// RegionRectF is in fractions of the image; this is its client rectangle.
		/// </summary>
		RectangleF RegionOnScreen(RectangleF r)
		{
			return new RectangleF(r.X + regionRectF.X * r.Width, r.Y + regionRectF.Y * r.Height,
				regionRectF.Width * r.Width, regionRectF.Height * r.Height);
		}

		#endregion

		#region Mouse

		/// <summary>
		/// Left button, first that applies: pick a point, grab a stamp layer, move or size the
		/// region, move the split line, else pan. The middle button always pans.
		/// </summary>
		void MouseDown(Point p, bool middle, bool ctrl)
		{
			drag = Drag.None;
			if (bitmapA == null)
				return;
			RectangleF r = ImageRect();
			dragStart = p;
			dragTranslation = translation;
			Point ip = ToImage(p);
			if (!middle && pickMode != PickCommandMode.None)
			{
				if (r.Contains(p) && PointPicked != null)
					PointPicked(this, new PointEventArgs(ip, bitmapA.Size));
				return;
			}
			if (!middle && editingStamping && stampingInfo.Active)
			{
				// Layer 0 is drawn on top, so it is hit first.
				StamperLayer hit = stampingInfo.Layers.Find(x => x.Enabled && x.Bounds.Contains(ip));
				if (hit != null && !hit.Selected && !ctrl)
					stampingInfo.Layers.ForEach(x => x.Selected = false);
				if (hit != null)
					hit.Selected = true;
				else
					stampingInfo.Layers.ForEach(x => x.Selected = false);
				Root.StamperForm.UpdateSelection();
				Invalidate();
				if (hit != null)
				{
					dragStart = ip;
					stampingInfo.Layers.ForEach(x => x.TempPoint = x.Offset);
					drag = Drag.Stamp;
					return;
				}
			}
			if (!middle && showUIOverlays && showRegionRect && (dragEdges = RegionEdges(p, RegionOnScreen(r))) != 0)
			{
				dragRegion = regionRectF;
				editingRegionInVFB = true;
				drag = Drag.Region;
				if (StartRegion != null)
					StartRegion(this, EventArgs.Empty);
				return;
			}
			bool nearSplit = splitActive && imageB != null && (splitType == SplitType.Vertical ?
				Math.Abs(p.X - SplitRectA(r).Right) <= 4 : splitType == SplitType.Horizontal && Math.Abs(p.Y - SplitRectA(r).Bottom) <= 4);
			drag = !middle && nearSplit ? Drag.Split : Drag.Pan;
		}

		/// <summary>
		/// The region edges near the point (1 left, 2 top, 4 right, 8 bottom); all four inside it,
		/// none outside.
		/// </summary>
		static int RegionEdges(Point p, RectangleF rr)
		{
			const float d = 5;
			if (!RectangleF.Inflate(rr, d, d).Contains(p))
				return 0;
			int edges = (Math.Abs(p.X - rr.Left) <= d ? 1 : 0) | (Math.Abs(p.Y - rr.Top) <= d ? 2 : 0) |
				(Math.Abs(p.X - rr.Right) <= d ? 4 : 0) | (Math.Abs(p.Y - rr.Bottom) <= d ? 8 : 0);
			return edges == 0 ? 15 : edges;
		}

		void MouseMove(Point p)
		{
			if (bitmapA == null)
				return;
			RectangleF r = ImageRect();
			MouseTracking.Update(ToImage(p));
			switch (drag)
			{
				case Drag.Pan:
					translation = new PointF(dragTranslation.X - (p.X - dragStart.X) / r.Width, dragTranslation.Y - (p.Y - dragStart.Y) / r.Height);
					break;
				case Drag.Split:
					split = Math.Max(0, Math.Min(1, splitType == SplitType.Vertical ? (p.X - r.X) / r.Width : (p.Y - r.Y) / r.Height));
					break;
				case Drag.Stamp:
					Point ip = ToImage(p);
					foreach (StamperLayer x in stampingInfo.Layers)
						if (x.Selected)
							x.Offset = new Point(x.TempPoint.X + ip.X - dragStart.X, x.TempPoint.Y + ip.Y - dragStart.Y);
					break;
				case Drag.Region:
					float dx = (p.X - dragStart.X) / r.Width, dy = (p.Y - dragStart.Y) / r.Height;
					RectangleF s = dragRegion;
					RegionRectF = RectangleF.FromLTRB(s.Left + ((dragEdges & 1) != 0 ? dx : 0), s.Top + ((dragEdges & 2) != 0 ? dy : 0),
						s.Right + ((dragEdges & 4) != 0 ? dx : 0), s.Bottom + ((dragEdges & 8) != 0 ? dy : 0));
					break;
				default:
					return;
			}
			Invalidate();
		}

		/// <summary>
		/// Ends a drag: a moved stamp updates the stamper window, a region goes to the host.
		/// </summary>
		void MouseUp()
		{
			Drag d = drag;
			drag = Drag.None;
			if (d == Drag.Stamp)
				Root.StamperForm.UpdateSelection();
			else if (d == Drag.Region)
			{
				editingRegionInVFB = false;
				if (EndRegion != null)
					EndRegion(this, EventArgs.Empty);
				Invalidate();
			}
		}

		#endregion

		#region Host pan

		internal void SetScrollbarsVisible(bool visible)
		{
			scrollbarsVisible = visible;
			if (Handle != IntPtr.Zero)
				ShowScrollBar(Handle, SB_BOTH, visible);
		}

		/// <summary>
		/// The host's pan: the image point at the centre of its view, as fractions of the image.
		/// </summary>
		internal PointF GetOriginalTranslation()
		{
			SCROLLINFO h, v;
			return new PointF(ReadHostScroll(SB_HORZ, out h) ? (h.nPos + h.nPage / 2f - h.nMin) / (h.nMax - h.nMin + 1) : 0.5f,
				ReadHostScroll(SB_VERT, out v) ? (v.nPos + v.nPage / 2f - v.nMin) / (v.nMax - v.nMin + 1) : 0.5f);
		}

		internal void SetTranslationByPercentage(PointF centre)
		{
			translation = centre;
			Invalidate();
		}

		/// <summary>
		/// Gives the host's view this viewer's pan.
		/// </summary>
		internal void SetOriginalTranslation()
		{
			SetHostScroll(SB_HORZ, WM_HSCROLL, translation.X);
			SetHostScroll(SB_VERT, WM_VSCROLL, translation.Y);
		}

		bool ReadHostScroll(int bar, out SCROLLINFO si)
		{
			si = new SCROLLINFO();
			si.cbSize = Marshal.SizeOf(typeof(SCROLLINFO));
			si.fMask = SIF_RANGE | SIF_PAGE | SIF_POS;
			return Handle != IntPtr.Zero && GetScrollInfo(Handle, bar, ref si) && si.nMax > si.nMin;
		}

		void SetHostScroll(int bar, int msg, float centre)
		{
			SCROLLINFO si;
			if (!ReadHostScroll(bar, out si))
				return;
			int pos = (int)(si.nMin + centre * (si.nMax - si.nMin + 1) - si.nPage / 2f);
			pos = Math.Max(si.nMin, Math.Min(pos, si.nMax - si.nPage + 1));
			SendMessage(Handle, msg, new IntPtr((pos << 16) | SB_THUMBPOSITION), IntPtr.Zero);
		}

		#endregion

		public void Dispose()
		{
			if (Root.History != null)
			{
				Root.History.ImageRemoved -= History_ImageRemoved;
				Root.History.ImageAdded -= History_ImageAdded;
			}
			Root.IsRenderingChanged -= Root_IsRenderingChanged;
			renderTimer.Dispose();
			if (regionHelper != null)
				regionHelper.Dispose();
			foreach (Bitmap b in new Bitmap[] { bitmapB, backBuffer })
				if (b != null)
					b.Dispose();
			bitmapB = backBuffer = null;
			if (bitmapA != null)
			{
				bitmapA.Dispose();
				bitmapA = null;
			}
			Hwnd = IntPtr.Zero;
		}
	}
}
