using System;
using System.Drawing;
using System.Runtime.InteropServices;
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
					imageB = history.Images[Math.Max(0, Math.Min(history.IndexB, history.Count - 1))];
				Invalidate();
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
		/// The render region, in the units the host's region calls use.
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

		internal void RegisterHistory()
		{
			Root.History.ImageRemoved += History_ImageRemoved;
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
			throw new NotImplementedException();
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
				Root.History.ImageRemoved -= History_ImageRemoved;
			if (bitmapA != null)
			{
				bitmapA.Dispose();
				bitmapA = null;
			}
			Hwnd = IntPtr.Zero;
		}
	}
}
