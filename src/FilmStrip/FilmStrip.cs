/*
 * Shows the history's thumbnails as one horizontal row, each scaled to the control's height, with
 * 1-based frame numbers and A/B markers, and lets the user pick frames and scroll. UpdateWidths
 * rebuilds the layout from Root.History when images are added or removed, the view filter changes,
 * or the control resizes or becomes visible. It then calls IndexChanged, which scrolls the A frame
 * into view. Scrolling lives in one value, scrollOffset, measured along the bar at the bottom;
 * painting and hit testing multiply it by contentWidth / Width to get the content shift. Clicks
 * set A or B in the history, whose index events call back into IndexChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using VFBPlus2.Controls;

namespace VFBPlus2.FilmStrip {
	/// <summary>
	/// Horizontal/vertical list of the images in VFB's history.
	/// Images may not belong to VFB's window.
	/// </summary>
	public class FilmStrip : UserControl {
		#region Private fields

		/// <summary>
		/// Layout built by UpdateWidths: one entry per shown history image, with Bounds in content
		/// coordinates (x from 0 to contentWidth) and Index pointing into Root.History.Images.
		/// Filtered-out images and those without a thumbnail have no entry.
		/// </summary>
		private List<ImageThumbnailInfo> images;

		/// <summary>
		/// The scrollbar thumb in client coordinates, an 8-pixel-high strip along the bottom.
		/// RectangleF.Empty means the content fits and no scrolling is possible, which the paint
		/// and mouse code test for.
		/// </summary>
		private RectangleF scrollRect;
		private readonly GraphicsPath scrollPath;
		/// <summary>
		/// Mouse position and scrollOffset captured when a thumb drag or middle-button pan starts;
		/// OnMouseMove adds the mouse's horizontal travel to dragOffset.
		/// </summary>
		private Point dragPoint;
		private int dragOffset;
		/// <summary>
		/// Left edge of the thumb in client pixels, not content pixels: with Width 300 and
		/// contentWidth 900, an offset of 100 shifts the content by 300.
		/// </summary>
		private int scrollOffset;
		private bool scrolling, panning;
		private int contentWidth;
		private static StringFormat stringF;

		/// <summary>
		/// Position in images (not a history index) of the thumbnail under the mouse, or -1 for
		/// none; the tooltip is only moved and refilled when this changes.
		/// </summary>
		private int hoveredIndex;
		private readonly VFBPlus2.Controls.ToolTip toolTip;

		private string viewFilter;

		#endregion

		[DllImport("VFBPlus2.dlx", CharSet = CharSet.Unicode)]
		private static extern void ShowVFB();

		/// <summary>
		/// Linear search by history index; returns null when that image is filtered out or has no
		/// thumbnail.
		/// </summary>
		private ImageThumbnailInfo GetImageByIndex(int index) {
			foreach (ImageThumbnailInfo t in images) {
				if (t.Index == index) {
					return t;
				}
			}

			return null;
		}

		#region Properties, Ctor, etc.

		public FilmStrip() {
			ResizeRedraw = true;
			DoubleBuffered = true;

			BackColor = Color.Black;

			scrollPath = new GraphicsPath();
			stringF = new StringFormat {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center};

			toolTip = new VFBPlus2.Controls.ToolTip();
			hoveredIndex = -1;

			// The strip follows the shared history through these four events, and Dispose detaches
			// them.
			Root.History.ImageAdded += History_ImageAdded;
			Root.History.ImageRemoved += History_ImageRemoved;
			Root.History.IndexAChanged += History_IndexAChanged;
			Root.History.IndexBChanged += History_IndexBChanged;
		}

		void History_IndexBChanged(object sender, EventArgs e) {
			IndexChanged();
		}

		void History_IndexAChanged(object sender, EventArgs e) {
			IndexChanged();
		}

		void History_ImageRemoved(object sender, EventArgs e) {
			UpdateImages();
		}

		void History_ImageAdded(object sender, EventArgs e) {
			UpdateImages();
		}

		/// <summary>
		/// Recalculates the widths of the images, etc.
		/// </summary>
		internal void UpdateWidths() {
			images = new List<ImageThumbnailInfo>();
			contentWidth = 0;

			for (int c = 0; c < Root.History.Images.Count; ++c) {
				ImageEntry img = Root.History.Images[c];

				// A null or empty filter shows every view; otherwise the view name must match,
				// ignoring case.
				if (!string.IsNullOrEmpty(viewFilter) && string.Compare(viewFilter, img.View, true) != 0) {
					continue;
				}

				Bitmap thumbnail = img.Thumbnail;
				if (thumbnail == null) {
					continue;
				}

				Size size = thumbnail.Size;
				// Keeps the thumbnail's aspect ratio at the control's height: a 160x90 thumbnail
				// in a 45-pixel-high strip gets 80 pixels.
				int width = (int)(size.Width * ((float)Height / size.Height));

				Rectangle rect = new Rectangle(contentWidth, 0, width, Height);

				contentWidth += width;

				images.Add(new ImageThumbnailInfo {Image = Root.History.Images[c], Index = c, Bounds = rect});
			}

			// Order matters: the thumb must reflect the new contentWidth before IndexChanged
			// scrolls the A frame into view.
			UpdateScrollRects();
			IndexChanged();
		}

		/// <summary>
		/// Calculates the scrollbar's rects.
		/// </summary>
		private void UpdateScrollRects() {
			if (contentWidth > Width) {
				// k is the visible fraction of the content, so the thumb gets that fraction of the
				// track, with a 16-pixel minimum: Width 300 and contentWidth 900 give 100 pixels.
				float k = (float)Width / contentWidth,
				      start = scrollOffset,
				      len = Math.Max(k * Width, 16.0f);

				// Only the drawn thumb is pulled back so its right end stays inside the control;
				// scrollOffset itself is left as it was.
				if (start + len >= Width) {
					start -= start + len - Width;
				}

				scrollRect = new RectangleF(start, Height - 8.0f, len, 8.0f);
				scrollPath.Reset();
				// Half-circle arcs of radius 4 at each end, joined by CloseFigure, give the thumb
				// its rounded pill shape.
				scrollPath.AddArc(start, Height - 9, 8, 8, 90, 180);
				scrollPath.AddArc(start + len - 8, Height - 9, 8, 8, 270, 180);
				scrollPath.CloseFigure();
			}
			else {
				scrollRect = RectangleF.Empty;
				// When everything fits, the offset is reset so painting and hit testing apply no
				// shift.
				scrollOffset = 0;
			}

			Invalidate();
		}

		internal void UpdateImages() {
			// Hidden strips skip the rebuild; OnVisibleChanged runs it when the strip shows again.
			if (!Visible) {
				return;
			}

			UpdateWidths();
		}

		public string ViewFilter {
			get { return viewFilter; }
			set {
				// Setting the same value again skips the rebuild; this equality is case-sensitive,
				// while the filter itself ignores case.
				if (viewFilter == value) {
					return;
				}
				viewFilter = value;
				UpdateImages();
			}
		}

		#endregion

		#region Drawing, etc.

		private void DrawFrame(Graphics g, string txt, Color col, int xPos, Rectangle rect) {
			// Pen width grows with the strip height (2 pixels plus Height/50), and Inset alignment
			// keeps the frame inside the thumbnail's bounds so neighbouring thumbnails don't cover
			// it.
			using (Pen framePen = new Pen(col, Height / 50.0f + 2.0f)) {
				framePen.Alignment = PenAlignment.Inset;

				using (GraphicsPath filmPath = new GraphicsPath()) {
					g.DrawRectangle(framePen, rect);
					// The label is a fixed 13-unit size, 5 pixels from the top at the caller's
					// xPos. It is stroked in black first and then filled in col so it reads on any
					// thumbnail.
					filmPath.AddString(txt, Font.FontFamily, (int)Font.Style, 13, new Point(xPos, 5), StringFormat.GenericDefault);

					using (Pen filmPen = new Pen(Color.Black, 3)) {
						filmPen.LineJoin = LineJoin.Round;
						g.DrawPath(filmPen, filmPath);
					}

					using (SolidBrush filmBrush = new SolidBrush(col)) {
						g.FillPath(filmBrush, filmPath);
					}
				}
			}
		}

		// the A and B frame labels aren't pluralized or capitalized, so they shouldn't ever be localized
		private static readonly string aStr = "A";
		private static readonly string bStr = "B";

		protected override void OnPaint(PaintEventArgs e) {
			e.Graphics.Clear(Root.BackColor);
			e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

			// images stays null until the first layout, so null and empty both show the no-images
			// message.
			if (images == null || images.Count == 0) {
				e.Graphics.DrawString(Resources.FilmStripNoImages, Font, Root.ForeBrush, ClientRectangle, stringF);
				return;
			}

			//set up quality settings.
			e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
			e.Graphics.PixelOffsetMode = PixelOffsetMode.None;

			using (Matrix oldTransform = e.Graphics.Transform.Clone()) {
				// translate to scroll position
				using (Matrix scrollTransform = new Matrix()) {
					// Turns the thumb offset into a content shift; thumbnails are then drawn at
					// their content-coordinate Bounds.
					scrollTransform.Translate((int)(-scrollOffset * ((float)contentWidth / Width)), 0);
					e.Graphics.Transform = scrollTransform;

					// draw images
					foreach (ImageThumbnailInfo img in images) {
						Bitmap thumbnail = img.Image.Thumbnail;
						if (thumbnail == null) {
							continue;
						}

						// draw image
						Rectangle rect = img.Bounds;
						e.Graphics.DrawImage(thumbnail, rect);

						// calculate frame #
						int index = img.Index;

						// draw frame #
						using (GraphicsPath numberPath = new GraphicsPath()) {
							// The number is the history position plus one, so numbers skip over
							// images hidden by the filter.
							numberPath.AddString((index + 1).ToString(), Font.FontFamily, (int)Font.Style, 13,
							                     new Point(rect.Left + rect.Width / 2 - 10, Height - 25), StringFormat.GenericDefault);

							using (Pen textOutlinePen = new Pen(Color.Black, 3)) {
								textOutlinePen.LineJoin = LineJoin.Round;
								e.Graphics.DrawPath(textOutlinePen, numberPath);
							}

							using (SolidBrush textBrush = new SolidBrush(Color.White)) {
								e.Graphics.FillPath(textBrush, numberPath);
							}
						}

						// draw separator
						e.Graphics.DrawLine(Pens.White, new Point(rect.Right - 1, 0), new Point(rect.Right - 1, Height));
						e.Graphics.DrawLine(Pens.Black, new Point(rect.Left, 0), new Point(rect.Left, Height));

						// draw A, B indicators
						History history = Root.History;
						if (history.IndexA == index || history.IndexB == index) {
							// B is marked only while split view is active. A is drawn after B, so
							// its frame lies on top when both name the same frame.
							if (Root.VFB.SplitActive && history.IndexB == index) {
								DrawFrame(e.Graphics, bStr, Color.Red, rect.Right - 20, rect);
							}
							if (history.IndexA == index) {
								DrawFrame(e.Graphics, aStr, Color.DeepSkyBlue, rect.Left + 5, rect);
							}
						}
					}

					// reset transform to "physical" coords to draw the scrollbar
					e.Graphics.Transform = oldTransform;

					if (scrollRect != RectangleF.Empty) {
						Color bkgdColor = Root.Settings.controlsColor;
						// Fully opaque while being dragged and half transparent otherwise;
						// OnMouseDown and OnMouseUp invalidate the thumb so the change shows.
						using (SolidBrush solidBrush = new SolidBrush(scrolling ? bkgdColor : Color.FromArgb(128, bkgdColor))) {
							e.Graphics.FillPath(solidBrush, scrollPath);
						}

						e.Graphics.DrawPath(Pens.Black, scrollPath);
					}
				}
			}
		}

		#endregion

		#region Events

		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			if (images != null && images.Count > 0) {
				// Thumbnail widths depend on Height, so every resize rebuilds the layout, then
				// clamps the offset so the thumb fits the new track.
				UpdateWidths();
				if (scrollOffset > 0) {
					scrollOffset = Math.Min(scrollOffset, Width - (int)scrollRect.Width);
					UpdateScrollRects();
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);

			if (scrolling) {
				scrolling = false;
				Invalidate(Rectangle.Truncate(scrollRect));
			}
			panning = false;
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);

			if (scrolling || panning) {
				// Dragging the thumb moves it with the mouse; middle-button panning inverts the
				// direction so the content follows the mouse. The result is clamped between 0 and
				// the last position where the whole thumb fits.
				int sign = panning ? -1 : 1;
				scrollOffset = Math.Min(Math.Max(0, sign * (e.X - dragPoint.X) + dragOffset), Width - (int)scrollRect.Width);
				UpdateScrollRects();
			}
			else {
				if (images == null) {
					return;
				}

				// hit test against scroll position
				int xOffs = (int)(scrollOffset * ((float)contentWidth / Width));
				Point location = new Point(e.X + xOffs, e.Y);
				for (int c = 0; c < images.Count; ++c) {
					if (images[c].Bounds.Contains(location)) {
						if (c != hoveredIndex) {
							hoveredIndex = c;
							ImageThumbnailInfo img = images[c];
							// The tooltip sits 40 pixels above the strip at the thumbnail's
							// visible left edge, clamped to the strip's left when that edge is
							// scrolled off.
							toolTip.Location = PointToScreen(new Point(Math.Max(0, img.Bounds.X - xOffs), -40));
							toolTip.SetTip(img.Image.FilmStripInfo);
						}
						return;
					}
				}

				hoveredIndex = -1;
				toolTip.Hide();
			}
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			hoveredIndex = -1;
			toolTip.Hide();
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);

			// Checks run in order: a left press on the thumb starts a thumb drag, and a middle
			// press anywhere starts a pan when scrolling is possible. Only after both are
			// thumbnails hit-tested.
			if (e.Button == MouseButtons.Left && scrollRect.Contains(e.Location)) {
				scrolling = true;
				dragPoint = e.Location;
				dragOffset = scrollOffset;

				Invalidate(Rectangle.Truncate(scrollRect));
				return;
			}

			if (e.Button == MouseButtons.Middle && scrollRect != RectangleF.Empty) {
				panning = true;
				dragPoint = e.Location;
				dragOffset = scrollOffset;
				return;
			}

			// ignore further checks
			if (Root.IsRendering) {
				return;
			}

			// hit test against scroll position
			int index = -1;
			Point location = new Point(e.X + (int)(scrollOffset * ((float)contentWidth / Width)), e.Y);
			foreach (ImageThumbnailInfo t in images) {
				if (t.Bounds.Contains(location)) {
					index = t.Index;
					break;
				}
			}

			if (index == -1) {
				return;
			}

			if (e.Button == MouseButtons.Left) {
				// left mouse: display frame index in A
				EnsureVFBVisible();
				Root.History.SetA(index);
				Invalidate();
				return;
			}

			// Picking B needs at least two history images. Split view is switched on before SetB,
			// because OnPaint only draws the B marker while split is active.
			if (e.Button == MouseButtons.Right && Root.History.Count > 1) {
				// right mouse: display frame index in B
				EnsureVFBVisible();
				Root.VFB.SplitActive = true;
				Root.Toolbar.Update();
				Root.History.SetB(index);
				Invalidate();
				return;
			}
		}

		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			// First layout once the window handle exists.
			UpdateWidths();
		}

		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);
			UpdateImages();
		}

		protected override void Dispose(bool disposing) {
			// The history outlives the strip.
			if (disposing) {
				Root.History.ImageAdded -= History_ImageAdded;
				Root.History.ImageRemoved -= History_ImageRemoved;
				Root.History.IndexAChanged -= History_IndexAChanged;
				Root.History.IndexBChanged -= History_IndexBChanged;
			}
			base.Dispose(disposing);
		}

		// Mono passes the arrow keys to OnKeyDown only when they are input keys.
		protected override bool IsInputKey(Keys keyData) {
			return keyData == Keys.Left || keyData == Keys.Right || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);

			if (e.KeyCode == Keys.Left) {
				// Arrow keys step the A frame through the toolbar's own previous/next handlers,
				// passing a null sender and null arguments.
				Root.Toolbar.btnAPrev_Click(null, null);
				return;
			}

			if (e.KeyCode == Keys.Right) {
				Root.Toolbar.btnANext_Click(null, null);
			}
		}

		protected override void OnGotFocus(EventArgs e) {
			if (!DesignMode) {
				// Accelerators stay disabled while the strip has focus and are re-enabled in
				// OnLostFocus; both steps are skipped in the designer.
				Root.DisableAccel();
			}

			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e) {
			if (!DesignMode) {
				Root.EnableAccel();
			}

			base.OnLostFocus(e);
		}

		/// <summary>
		/// Displays the main VFB window.
		/// </summary>
		private void EnsureVFBVisible() {
			if (!Root.MainWindow.Visible) {
				// ShowVFB is a native export of VFBPlus2.dlx, called only when the main window is
				// hidden.
				ShowVFB();
			}
			if (!Root.Toolbar.VFBPlusActive) {
				Root.Toolbar.VFBPlusActive = true;
			}
		}

		internal void IndexChanged() {
			if (!Visible) {
				return;
			}

			int index = Root.History.IndexA;
			if (index < 0 || images == null) {
				return;
			}

			ImageThumbnailInfo img = GetImageByIndex(index);

			// make sure the image is visible
			if (img != null && img.Bounds != Rectangle.Empty) {
				ScrollToImage(img);
			}

			Invalidate();
		}

		/// <summary>
		/// The view spans xOffs to xOffs + Width in content coordinates. An image past the right
		/// edge is aligned to the right, and one before the left edge to the left. Results go back
		/// to thumb units by dividing by contentWidth / Width. Example: Width 300, contentWidth
		/// 900, offset 0 and an image from 600 to 750 give (750 - 300) / 3 = 150, a view from 450
		/// to 750.
		/// </summary>
		private void ScrollToImage(ImageThumbnailInfo image) {
			// scroll position calculations
			float xOffs = scrollOffset * ((float)contentWidth / Width);
			Rectangle imageBounds = image.Bounds;

			if ((xOffs + Width) < imageBounds.Right) {
				scrollOffset = (int)((imageBounds.Right - Width) / ((float)contentWidth / Width));
				UpdateScrollRects();
			}
			else if (xOffs > imageBounds.Left) {
				scrollOffset = (int)(imageBounds.Left / ((float)contentWidth / Width));
				UpdateScrollRects();
			}
		}

		#endregion
	}
}
