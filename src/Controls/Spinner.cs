using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
	/// <summary>
	/// Number box with up/down arrows. Clicking an arrow steps by Increment, dragging up or down
	/// on the arrows changes the value by Increment per pixel, right-clicking them restores
	/// DefaultValue. Typed text is committed on Enter or on leaving, and Escape restores it.
	/// Values are clamped to Minimum..Maximum except between BeginInit and EndInit.
	/// </summary>
	public class Spinner : UserControl, ISupportInitialize, IVfbPlusControl
	{
		/// <summary>
		/// Defaults: range 0-100, step 1, default 0, no decimals.
		/// </summary>
		decimal value, minimum, maximum = 100, increment = 1, defaultValue;
		int decimalPlaces;
		bool initializing, blank;

		SpinnerTextBox textBox;
		int dragStartY;
		decimal dragStartValue;
		bool dragging, dragged;

		public event EventHandler ValueChanged;

		public Spinner()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
			textBox = new SpinnerTextBox();
			textBox.BorderStyle = BorderStyle.None;
			textBox.KeyDown += textBox_KeyDown;
			textBox.Leave += textBox_Leave;
			Controls.Add(textBox);
			Size = new Size(50, 16);
			UpdateInterfaceColors();
			UpdateText();
		}

		public void UpdateInterfaceColors()
		{
			BackColor = Root.WindowColor;
			ForeColor = Root.WindowTextColor;
			textBox.UpdateInterfaceColors();
		}

		#region Properties

		public decimal Value
		{
			get { return value; }
			set
			{
				// During initialisation the range may be set after the value, so clamping waits
				// for EndInit.
				if (!initializing) value = Math.Min(Math.Max(value, minimum), maximum);
				// A blank (mixed) spinner reports any set, even of the old value.
				bool changed = value != this.value || blank;
				this.value = value;
				blank = false;
				UpdateText();
				if (changed && !initializing && ValueChanged != null)
					ValueChanged(this, EventArgs.Empty);
			}
		}

		public decimal Minimum
		{
			get { return minimum; }
			set { minimum = value; }
		}

		public decimal Maximum
		{
			get { return maximum; }
			set { maximum = value; }
		}

		public decimal Increment
		{
			get { return increment; }
			set { increment = value; }
		}

		public decimal DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		public int DecimalPlaces
		{
			get { return decimalPlaces; }
			set { decimalPlaces = value; UpdateText(); }
		}

		public float FloatValue
		{
			get { return (float)value; }
			// The decimal conversion throws OverflowException for NaN, infinity or floats beyond
			// the decimal range.
			set { Value = (decimal)value; }
		}

		public int IntValue
		{
			// Decimal rounding is to even, so 2.5 gives 2 and 3.5 gives 4.
			get { return (int)Math.Round(value); }
			set { Value = value; }
		}

		#endregion

		/// <summary>
		/// Blanks the text to show mixed values; Value keeps its last value.
		/// </summary>
		public void Clear()
		{
			blank = true;
			UpdateText();
		}

		public void BeginInit()
		{
			initializing = true;
		}

		public void EndInit()
		{
			initializing = false;
			// Clamps silently; no ValueChanged is raised for values set during initialisation.
			value = Math.Min(Math.Max(value, minimum), maximum);
			UpdateText();
		}

		void UpdateText()
		{
			// With DecimalPlaces 3, a value of 0.5 shows as "0.500".
			textBox.Text = blank ? "" : value.ToString("F" + decimalPlaces, CultureInfo.CurrentCulture);
			// Cleared so that Commit ignores text the code wrote itself.
			textBox.Modified = false;
		}

		void Commit()
		{
			if (!textBox.Modified) return;
			decimal v;
			// The current culture is tried first; the invariant parse is only reached when that
			// one fails.
			if (decimal.TryParse(textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out v)
				|| decimal.TryParse(textBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out v))
				Value = Math.Round(v, decimalPlaces);
			else
				UpdateText();
		}

		void textBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				Commit();
				textBox.SelectAll();
			}
			else if (e.KeyCode == Keys.Escape)
				UpdateText();
			else
				return;
			// Keeps Enter and Escape from also acting as key presses in the box.
			e.SuppressKeyPress = true;
		}

		void textBox_Leave(object sender, EventArgs e)
		{
			Commit();
		}

		#region Layout and painting

		/// <summary>
		/// Never below 7 pixels; a 16-pixel-high spinner gets 9.
		/// </summary>
		int ArrowWidth { get { return Math.Max(7, Height / 2 + 1); } }

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			textBox.Bounds = new Rectangle(2, Math.Max(0, (Height - textBox.Height) / 2),
				Math.Max(1, Width - ArrowWidth - 3), textBox.Height);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int aw = ArrowWidth, x = Width - aw, h = Height / 2;
			e.Graphics.FillRectangle(Root.BackBrush, x, 0, aw, Height);
			MaxRadioButton.DrawFrame(e.Graphics, Size, true);
			MaxRadioButton.DrawFrame(e.Graphics, new Size(aw, h), false);
			e.Graphics.TranslateTransform(x, h);
			MaxRadioButton.DrawFrame(e.Graphics, new Size(aw, Height - h), false);
			e.Graphics.ResetTransform();

			Brush b = Enabled ? Root.ForeBrush : Root.DisabledTextBrush;
			int cx = x + aw / 2, t = Math.Max(2, aw / 3);
			e.Graphics.FillPolygon(b, new Point[] {
				new Point(cx - t, h / 2 + t / 2 + 1), new Point(cx + t + 1, h / 2 + t / 2 + 1), new Point(cx, h / 2 - t / 2) });
			int cy = h + (Height - h) / 2;
			e.Graphics.FillPolygon(b, new Point[] {
				new Point(cx - t, cy - t / 2), new Point(cx + t + 1, cy - t / 2), new Point(cx, cy + t / 2 + 1) });
		}

		#endregion

		#region Mouse

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Presses on the text part are left to the box.
			if (e.X < Width - ArrowWidth) return;
			// Commits typed text first, so the arrows and the reset act on it.
			Commit();
			if (e.Button == MouseButtons.Right)
				Value = defaultValue;
			else if (e.Button == MouseButtons.Left)
			{
				dragging = true;
				dragged = false;
				dragStartY = e.Y;
				dragStartValue = value;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!dragging) return;
			int dy = dragStartY - e.Y;
			// The 3-pixel dead zone tells a click from a drag.
			if (!dragged && Math.Abs(dy) < 3) return;
			dragged = true;
			Cursor = Cursors.SizeNS;
			// Measured from the start value: with Increment 0.01, dragging 50 pixels up adds 0.5.
			Value = dragStartValue + dy * increment;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (dragging && !dragged)
				Value = value + (e.Y < Height / 2 ? increment : -increment);
			dragging = false;
			Cursor = Cursors.Default;
		}

		#endregion
	}

	/// <summary>
	/// The spinner's edit box. Tab and Shift+Tab move to the next or previous spinner of the
	/// window; Enter and Escape reach the spinner's KeyDown handler.
	/// </summary>
	public class SpinnerTextBox : TextBox, IVfbPlusControl
	{
		public void UpdateInterfaceColors()
		{
			BackColor = Root.WindowColor;
			ForeColor = Root.WindowTextColor;
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Marked as input keys so Enter and Escape reach KeyDown instead of the form's dialog
			// handling.
			return keyData == Keys.Return || keyData == Keys.Escape || base.IsInputKey(keyData);
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Shift is masked out, so both Tab and Shift+Tab match; other modifiers do not.
			if ((keyData & ~Keys.Shift) == Keys.Tab)
			{
				((FloatingWindow)FindForm()).FocusNext(this, (keyData & Keys.Shift) != 0);
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}
	}
}
