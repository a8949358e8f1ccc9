using System;
using System.Drawing;
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
	/// <summary>
	/// A labelled Slider with a Spinner on its right. The spinner holds the value and accepts
	/// min..max; the slider may cover a narrower sliderMin..sliderMax range and then pins at its
	/// ends. Setting Value, dragging either part and ResetValue raise ValueChanged.
	/// </summary>
	public class ParameterSlider : UserControl
	{
		protected Slider slider1;
		protected Spinner spinner1;

		public event EventHandler ValueChanged;

		public ParameterSlider(float min, float max, float step, float def)
			: this(min, max, step, def, min, max)
		{
		}

		public ParameterSlider(float min, float max, float step, float def, float sliderMin, float sliderMax)
		{
			slider1 = new Slider();
			spinner1 = new Spinner();
			((System.ComponentModel.ISupportInitialize)spinner1).BeginInit();
			SuspendLayout();

			Size = Dpi.Scale(new Size(190, 16));
			int sw = Dpi.Scale(50);
			slider1.Bounds = new Rectangle(0, 0, Width - sw - 2, Height);
			slider1.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			slider1.Minimum = sliderMin;
			slider1.Maximum = sliderMax;
			slider1.DefaultValue = def;
			slider1.Value = def;
			slider1.ValueChanged += slider1_ValueChanged;

			spinner1.Bounds = new Rectangle(Width - sw, 0, sw, Height);
			spinner1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			spinner1.Minimum = (decimal)min;
			spinner1.Maximum = (decimal)max;
			spinner1.Increment = (decimal)step;
			spinner1.DefaultValue = (decimal)def;
			spinner1.Value = (decimal)def;
			spinner1.DecimalPlaces = 2;
			spinner1.ValueChanged += spinner1_ValueChanged;

			Controls.Add(slider1);
			Controls.Add(spinner1);
			((System.ComponentModel.ISupportInitialize)spinner1).EndInit();
			ResumeLayout(false);
		}

		public float Value
		{
			get { return spinner1.FloatValue; }
			set { spinner1.FloatValue = value; }
		}

		public float DefaultValue
		{
			get { return (float)spinner1.DefaultValue; }
			set { spinner1.DefaultValue = (decimal)value; slider1.DefaultValue = value; }
		}

		public int DecimalPlaces
		{
			get { return spinner1.DecimalPlaces; }
			set { spinner1.DecimalPlaces = value; }
		}

		// The label, drawn inside the slider.
		public override string Text
		{
			get { return slider1.Text; }
			set { slider1.Text = value; }
		}

		public virtual void ResetValue()
		{
			// The spinner raises nothing when the value is already the default, so the event is
			// raised here instead.
			if (spinner1.Value != spinner1.DefaultValue)
				spinner1.Value = spinner1.DefaultValue;
			else
				spinner1_ValueChanged(this, EventArgs.Empty);
		}

		void slider1_ValueChanged(object sender, EventArgs e)
		{
			// Rounded to the shown precision so a drag does not produce long fractions.
			spinner1.Value = Math.Round((decimal)slider1.Value, spinner1.DecimalPlaces);
		}

		void spinner1_ValueChanged(object sender, EventArgs e)
		{
			slider1.Value = spinner1.FloatValue;
			if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
		}
	}
}
