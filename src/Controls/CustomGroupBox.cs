/*
 * Supplies a Panel that draws its own group-box frame and caption in its ForeColor and BackColor,
 * and an EventArgs carrying a path with Cancel and Handled flags.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
	class CustomGroupBox : Panel, IVfbPlusControl
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			using (Pen p = new Pen(ForeColor))
			{
				// The frame starts 5 px down so the caption, drawn from y 0, sits across its top
				// edge.
				Rectangle rect = new Rectangle(3, 5, Width - 6, Height - 6);
				e.Graphics.DrawRectangle(p, rect);
			}

			if (!String.IsNullOrEmpty(Text))
			{
				SizeF size = TextRenderer.MeasureText(Text, Font);
				RectangleF captionRect = new RectangleF(8, 0, size.Width + 5, size.Height);
				using (SolidBrush b = new SolidBrush(BackColor))
				{
					// Filling the caption area with BackColor hides the frame line behind the
					// text.
					e.Graphics.FillRectangle(b, captionRect);
				}
				using (SolidBrush b = new SolidBrush(ForeColor))
				{
					e.Graphics.DrawString(Text, Font, b, captionRect);
				}
			}
		}

		public CustomGroupBox()
		{
			// The frame depends on Width and Height, so it must be redrawn whenever the panel
			// resizes.
			ResizeRedraw = true;
			Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		}

		public void UpdateInterfaceColors()
		{
			this.ForeColor = Root.ForeColor;
			this.BackColor = Root.BackColor;
		}
	}

	public class PathEventArgs : EventArgs
	{
		public PathEventArgs(string path)
		{
			this.Path = path;
		}
		public string Path{ get; set; }
		public bool Cancel { get; set; }
		public bool Handled { get; set; }
	}
}
