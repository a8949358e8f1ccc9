/*
 * Shows a small floating readout for one pixel. SetPixel stores the PixelInfo, turns its original
 * (R, G, B) and adjusted (tR, tG, tB) float channels into two Colors, and invalidates the window.
 * OnPaint then draws both swatches over a checkerboard, the pixel coordinates and bit depth,
 * tinted channel bars, and side-by-side byte and float tables. Nothing beyond the base painting
 * appears until SetPixel has been called once. The fonts and the checkerboard path are static, so
 * every instance shares them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace VFBPlus2.Controls
{
	class ColorInfoDialog : FloatingWindow
	{
		static string coords = "Pixel [{0:D}, {1:D}]";
		/// <summary>
		/// Each row pairs an original and an adjusted value, except the single alpha row. The last
		/// row holds the two averages. The ",-3" pads every number to three characters so the
		/// monospace columns line up.
		/// </summary>
		static string byteString = "{0,-3:D}/{1,-3:D}\r\n{2,-3:D}/{3,-3:D}\r\n{4,-3:D}/{5,-3:D}\r\n{6,-3:D}\r\n{7,-3:D}/{8,-3:D}";
		static string floatString = "{0:F3}/{1:F3}\r\n{2:F3}/{3:F3}\r\n{4:F3}/{5:F3}\r\n{6:F3}\r\n{7:F3}/{8:F3}";
		static string depthStr = "{0} Bits Per Channel";
		static string origCCString = "Original / Adjusted";
		/// <summary>
		/// The five labels match the five rows of the byte and float strings.
		/// </summary>
		static string labelString = "R\r\nG\r\nB\r\nA\r\nV";
		private static Font monoFont;
		private static Font textFont;

		private static Rectangle colorRect = new Rectangle(5,5,25,50);
		private static Rectangle ccColorRect = new Rectangle(30, 5, 25, 50);
		private static GraphicsPath smallRects = new GraphicsPath();
		private PixelInfo pInfo;
		/// <summary>
		/// The original colour and the adjusted colour; SetPixel fills both. They share one alpha.
		/// </summary>
		internal Color color;
		internal Color ccColor;

		public ColorInfoDialog()
		{
			// These fonts are static and made by the first instance; all dialogs share them.
			if (monoFont == null)
			{
				monoFont = new Font(FontFamily.GenericMonospace, 11f, GraphicsUnit.Pixel);
				textFont = new Font(Font.FontFamily, 11f, GraphicsUnit.Pixel);
			}
			AutoScaleMode = AutoScaleMode.None;
			this.enabledInRender = true;
			Size = new Size(165, 130);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Enabled = false;
			// Draws a 10 px checkerboard under both swatches so a translucent colour shows its
			// alpha. The path is static, so only the first instance adds the twelve squares.
			if (smallRects.PointCount == 0)
				smallRects.AddRectangles(new Rectangle[] {new Rectangle(15,5,10,10),
													 new Rectangle(35,5,10,10),
													 new Rectangle(5,15,10,10),
													 new Rectangle(25,15,10,10),
													 new Rectangle(45,15,10,10),
													 new Rectangle(15,25,10,10),
													 new Rectangle(35,25,10,10),
													 new Rectangle(5,35,10,10),
													 new Rectangle(25,35,10,10),
													 new Rectangle(45,35,10,10),
													 new Rectangle(15,45,10,10),
													 new Rectangle(35,45,10,10)
			});
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// pInfo is null until the first SetPixel, and pInfo's fields are read below.
			if(pInfo != null)
			{
				e.Graphics.Clear(Root.BackColor);
				e.Graphics.FillRectangle(Brushes.LightGray, colorRect);
				e.Graphics.FillRectangle(Brushes.LightGray, ccColorRect);
				e.Graphics.FillPath(Brushes.DarkGray, smallRects);
				using(var b = new SolidBrush(color))
					e.Graphics.FillRectangle(b, colorRect);
				using (var b = new SolidBrush(ccColor))
					e.Graphics.FillRectangle(b, ccColorRect);

				e.Graphics.DrawString(String.Format(coords, pInfo.X, pInfo.Y), textFont, Root.ForeBrush, new PointF(56, 5));
				e.Graphics.DrawString(String.Format(depthStr, pInfo.depth), textFont, Root.ForeBrush, new PointF(56, 25));
				e.Graphics.DrawString(origCCString, textFont, Root.ForeBrush, new PointF(56, 45));

				// The bars are 160 px wide and stacked in 13 px steps from y 65. Each fades left
				// to right from a half-transparent channel colour into the background.
				var redBarRect = new Rectangle(5, 65, 2 * 40 * 2, 13);
				using (var b = new LinearGradientBrush(redBarRect, Color.FromArgb(128, Color.Red), Root.BackColor, 0.0f))
					e.Graphics.FillRectangle(b, redBarRect);

				var greenBarRect = new Rectangle(5, 78, 2 * 40 * 2, 13);
				using (var b = new LinearGradientBrush(greenBarRect, Color.FromArgb(128, Color.Green), Root.BackColor, 0.0f))
					e.Graphics.FillRectangle(b, greenBarRect);

				var blueBarRect = new Rectangle(5, 91, 2 * 40 * 2, 13);
				using (var b = new LinearGradientBrush(blueBarRect, Color.FromArgb(128, Color.Blue), Root.BackColor, 0.0f))
					e.Graphics.FillRectangle(b, blueBarRect);

				// The byte averages use integer division and truncate: R 100, G 50, B 51 gives 201
				// / 3 = 67.
				e.Graphics.DrawString(String.Format(byteString, color.R, ccColor.R, color.G, ccColor.G, color.B, ccColor.B, color.A,
					(color.R + color.G + color.B) / 3, (ccColor.R + ccColor.G + ccColor.B) / 3), monoFont, Root.ForeBrush, new PointF(25, 64));
				// Dividing by 3f keeps the fractional part of the float averages.
				e.Graphics.DrawString(String.Format(floatString, pInfo.R, pInfo.tR, pInfo.G, pInfo.tG, pInfo.B, pInfo.tB, pInfo.A,
					(pInfo.R + pInfo.G + pInfo.B) / 3f, (pInfo.tR + pInfo.tG + pInfo.tB) / 3f), monoFont, Root.ForeBrush, new PointF(82, 64));
				// These two lines separate the label, byte and float columns.
				e.Graphics.DrawLine(Root.ForePen, new Point(20, 65), new Point(20, 127));
				e.Graphics.DrawLine(Root.ForePen, new Point(80, 65), new Point(80, 127));
				e.Graphics.FillRectangle(Brushes.Red, new Rectangle(5, 65, 10, 13));
				e.Graphics.FillRectangle(Brushes.Green, new Rectangle(5, 78, 10, 13));
				e.Graphics.FillRectangle(Brushes.Blue, new Rectangle(5, 91, 10, 13));
				e.Graphics.FillRectangle(Brushes.White, new Rectangle(5, 103, 10, 13));
				e.Graphics.FillRectangle(Brushes.Gray, new Rectangle(5, 115, 10, 13));
				e.Graphics.DrawString(labelString, monoFont, Root.ForeBrush, new PointF(5, 64));
			}
		}

		static byte FloatToByte(float f)
		{
			// The value is scaled to 0–255 and clamped before the cast, which truncates. 0.5 gives
			// 127.5, then 127; 1.2 gives 306, clamped to 255; -0.1 gives 0.
			return (byte)(Math.Min(Math.Max(f * 255, 0), 255));
		}

		internal void SetPixel(PixelInfo p)
		{
			pInfo = p;
			// Alpha always comes from p.A, because the adjusted channels have no alpha of their
			// own.
			color = Color.FromArgb(FloatToByte(p.A), FloatToByte(p.R), FloatToByte(p.G), FloatToByte(p.B));
			ccColor = Color.FromArgb(FloatToByte(p.A), FloatToByte(p.tR), FloatToByte(p.tG), FloatToByte(p.tB));
			// This only queues a repaint; OnPaint does the drawing.
			this.Invalidate();
		}

		internal void ShowTopMost()
		{
			ShowInactiveTopmost();
		}
	}
}
