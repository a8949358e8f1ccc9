using System;
using System.Drawing;
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
	/// <summary>
	/// Flat theme-coloured button with a raised frame that sinks while pressed.
	/// </summary>
	public class MaxButton : Button, IVfbPlusControl
	{
		/// <summary>
		/// When true, the frame is drawn only while hovered or pressed.
		/// </summary>
		public bool FrameOnMouseOverOnly = false;
		bool mouseOver, pressed;

		public MaxButton()
		{
			FlatStyle = FlatStyle.Flat;
			UseVisualStyleBackColor = false;
			FlatAppearance.BorderSize = 0;
			UpdateInterfaceColors();
		}

		public void UpdateInterfaceColors()
		{
			BackColor = FlatAppearance.MouseOverBackColor = Root.BackColor;
			FlatAppearance.MouseDownBackColor = Root.CheckedColor;
			ForeColor = Root.ForeColor;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (DesignMode || (FrameOnMouseOverOnly && !mouseOver && !pressed)) return;
			MaxRadioButton.DrawFrame(e.Graphics, Size, pressed);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			mouseOver = true;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			mouseOver = false;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			pressed = e.Button == MouseButtons.Left;
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			pressed = false;
			base.OnMouseUp(e);
		}
	}

	/// <summary>
	/// Combo box in the theme's window colours; it draws its own items.
	/// </summary>
	public class MaxComboBox : ComboBox
	{
		public MaxComboBox()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
			FlatStyle = FlatStyle.Flat;
			BackColor = Root.WindowColor;
			ForeColor = Root.WindowTextColor;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			bool selected = (e.State & DrawItemState.Selected) != 0;
			using (SolidBrush b = new SolidBrush(selected ? Root.CheckedColor : BackColor))
				e.Graphics.FillRectangle(b, e.Bounds);
			if (e.Index >= 0)
				TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), Font, e.Bounds,
					Enabled ? ForeColor : Root.DisabledTextColor,
					TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
			base.OnDrawItem(e);
		}
	}

	/// <summary>
	/// Radio button; the (true) form looks like a CheckButton, a flat toggle that stays sunken
	/// while checked.
	/// </summary>
	public class MaxRadioButton : RadioButton, IVfbPlusControl
	{
		bool buttonLook;

		public MaxRadioButton() : this(false) { }

		public MaxRadioButton(bool buttonLook)
		{
			this.buttonLook = buttonLook;
			if (buttonLook)
			{
				Appearance = Appearance.Button;
				TextAlign = ContentAlignment.MiddleCenter;
				FlatStyle = FlatStyle.Flat;
				UseVisualStyleBackColor = false;
				FlatAppearance.BorderSize = 0;
			}
			UpdateInterfaceColors();
		}

		public void UpdateInterfaceColors()
		{
			ForeColor = Root.ForeColor;
			if (!buttonLook)
			{
				BackColor = Root.BackColor;
				return;
			}
			FlatAppearance.CheckedBackColor = Root.CheckedColor;
			BackColor = FlatAppearance.MouseOverBackColor =
				Checked ? Root.CheckedColor : (Parent != null ? Parent.BackColor : Root.BackColor);
		}

		protected override void OnCheckedChanged(EventArgs e)
		{
			base.OnCheckedChanged(e);
			if (buttonLook && !DesignMode) UpdateInterfaceColors();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (buttonLook && !DesignMode) DrawFrame(e.Graphics, Size, Checked);
		}

		// Raised frame (light top-left, dark bottom-right), or sunken with the pens swapped.
		internal static void DrawFrame(Graphics g, Size s, bool sunken)
		{
			g.DrawLines(sunken ? Root.FrameHighPen : Root.FrameLowPen,
				new Point[] { new Point(0, s.Height), new Point(0, 0), new Point(s.Width, 0) });
			g.DrawLines(sunken ? Root.FrameLowPen : Root.FrameHighPen,
				new Point[] { new Point(0, s.Height - 1), new Point(s.Width - 1, s.Height - 1), new Point(s.Width - 1, 0) });
		}
	}

	/// <summary>
	/// Text box in the theme's window colours.
	/// </summary>
	public class MaxTextBox : TextBox
	{
		public MaxTextBox()
		{
			BorderStyle = BorderStyle.FixedSingle;
			BackColor = Root.WindowColor;
			ForeColor = Root.WindowTextColor;
		}
	}

	/// <summary>
	/// Label for a file or folder path: a long path is shortened in the middle so the last part
	/// stays visible, and '&amp;' is shown as it is.
	/// </summary>
	public class PathLabel : Label
	{
		public PathLabel()
		{
			UseMnemonic = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle,
				Enabled ? ForeColor : Root.DisabledTextColor,
				TextFormatFlags.PathEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
		}
	}
}
