using System;
using System.Drawing;
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
	/// <summary>
	/// A borderless tip window placed through Location; shows without taking focus.
	/// </summary>
	internal class ToolTip : Form
	{
		string tip;

		public ToolTip()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
			DoubleBuffered = true;
			// A handle from the start lets timers marshal through the tip to the UI thread.
			CreateHandle();
		}

		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		/// <summary>
		/// Sizes the window to the text and shows it; an empty tip clears it instead.
		/// </summary>
		internal void SetTip(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				ClearTip();
				return;
			}
			tip = text;
			Size s = TextRenderer.MeasureText(text, Font);
			ClientSize = new Size(s.Width + 6, s.Height + 4);
			Invalidate();
			if (!Visible)
			{
				// Disabled while shown, so that Mono's Show cannot give it the keyboard focus.
				Enabled = false;
				Show();
				Enabled = true;
			}
		}

		internal void ClearTip()
		{
			tip = null;
			Hide();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(Root.BackColor);
			TextRenderer.DrawText(e.Graphics, tip, Font, ClientRectangle, Root.ForeColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			e.Graphics.DrawRectangle(Root.FrameHighPen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
		}
	}
}
