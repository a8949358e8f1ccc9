/*
 * Edits the basic grade in CCInfo with six sliders, a white-balance swatch and picker, and a
 * tone-mapping group. Every handler returns early while ignoreEvents is set, and UpdateUI sets it
 * while loading the controls from CCInfo. A slider change writes all six values. It asks Root.VFB
 * to reprocess only when MatrixEnabled is on, and a tone-mapping change only when
 * TonemappingEnabled is on. The pick button and the viewer's PickMode stay in step both ways. In
 * white-point mode, a picked point of bitmapA sets the balance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.ColorCorrection
{
	/// <summary>
	/// The basic grading controls (the "spinners" of the commands): exposure, offset, contrast,
	/// temperature, saturation, gamma and white balance, switched by MatrixEnabled, plus tone
	/// mapping with its own switch.
	/// </summary>
	internal class BasicPanel : CollapsablePanel
	{
		ParameterSlider sldExposure, sldOffset, sldContrast, sldTemperature, sldSaturation, sldGamma;
		/// <summary>
		/// The six sliders in layout order from the top, walked by the layout loop,
		/// HasEffectOnImage and the reset.
		/// </summary>
		ParameterSlider[] sliders;
		Label labWhiteBalance;
		Panel pnlWhiteBalance;
		CheckButton chkPickWhite;
		Control[] matrixControls;

		CustomGroupBox grpTonemapping;
		CheckBox chkTonemapping;
		ParameterSlider sldShadows, sldHighlights;

		public BasicPanel(CCHostForm owner) : base(owner)
		{
			Title = "Basic";

			sldExposure = new ParameterSlider(-10f, 10f, 0.01f, 0f, -5f, 5f) { Text = "Exposure" };
			sldOffset = new ParameterSlider(-1f, 1f, 0.001f, 0f, -0.1f, 0.1f) { Text = "Offset", DecimalPlaces = 3 };
			sldContrast = new ParameterSlider(0f, 10f, 0.01f, 1f, 0f, 2f) { Text = "Contrast" };
			sldTemperature = new ParameterSlider(-10f, 10f, 0.01f, 0f, -5f, 5f) { Text = "Temperature" };
			sldSaturation = new ParameterSlider(-10f, 10f, 0.01f, 1f, 0f, 2f) { Text = "Saturation" };
			// The default gamma is the host's, as in a new ColorInfo.
			sldGamma = new ParameterSlider(0.1f, 10f, 0.01f, new ColorInfo().Gamma, 0.1f, 3f) { Text = "Gamma" };
			sliders = new ParameterSlider[] { sldExposure, sldOffset, sldContrast, sldTemperature, sldSaturation, sldGamma };

			// Rows are laid out from the panel's width at build time. With row 20 and y 24 the
			// sliders sit at 24, 44 … 124, each 19 high, and the white-balance line starts at 144.
			int row = Dpi.Scale(20);
			int y = Dpi.Scale(24);
			int width = ClientSize.Width - 3;
			foreach (ParameterSlider s in sliders)
			{
				s.Bounds = new Rectangle(1, y, width, row - 1);
				s.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				s.ValueChanged += sliders_ValueChanged;
				y += row;
			}

			// White balance: a swatch that opens the colour picker, and a picker for the image.
			labWhiteBalance = new Label { Text = "White balance", Bounds = new Rectangle(8, y + 3, width - row * 3, row - 4) };
			// The label ends where the swatch begins. With width 297 and row 20, the swatch is at
			// 237 and 38 wide, and the pick button is at 278.
			pnlWhiteBalance = new Panel { Bounds = new Rectangle(width - row * 3, y + 1, row * 2 - 2, row - 2), BorderStyle = BorderStyle.FixedSingle };
			chkPickWhite = new CheckButton { Image = Root.IconProvider.GetIcon(84), Bounds = new Rectangle(width - row + 1, y, row, row) };
			pnlWhiteBalance.Anchor = chkPickWhite.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			owner.tooltip.SetControlTip(chkPickWhite, "Pick white point in the image");
			pnlWhiteBalance.Paint += pnlWhiteBalance_Paint;
			pnlWhiteBalance.Click += pnlWhiteBalance_Click;
			chkPickWhite.CheckedChanged += chkPickWhite_CheckedChanged;
			y += row + 2;

			// Tone mapping has its own switch, the check box in the group caption.
			grpTonemapping = new CustomGroupBox { Bounds = new Rectangle(1, y, width, (row - 1) * 2 + row + 2) };
			chkTonemapping = new CheckBox { Text = "Tone mapping", AutoSize = true, Location = new Point(8, 0) };
			sldShadows = new ParameterSlider(0f, 10f, 0.01f, 0f, 0f, 1f) { Text = "Shadows" };
			sldHighlights = new ParameterSlider(0f, 10f, 0.01f, 0f, 0f, 1f) { Text = "Highlights" };
			// Both sliders start below the caption, the second one row lower, and are narrower
			// than the panel to sit inside the group frame.
			sldShadows.Bounds = new Rectangle(8, Dpi.Scale(15) + 2, width - Dpi.Scale(14), row - 1);
			sldHighlights.Bounds = new Rectangle(8, Dpi.Scale(15) + 2 + row, width - Dpi.Scale(14), row - 1);
			sldShadows.Anchor = sldHighlights.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			chkTonemapping.CheckedChanged += chkTonemapping_CheckedChanged;
			sldShadows.ValueChanged += sldTonemapping_ValueChanged;
			sldHighlights.ValueChanged += sldTonemapping_ValueChanged;
			grpTonemapping.Controls.AddRange(new Control[] { chkTonemapping, sldShadows, sldHighlights });

			// Everything the panel's enable check switches. The tone-mapping group is left out
			// because it has its own switch.
			matrixControls = new Control[] { sldExposure, sldOffset, sldContrast, sldTemperature, sldSaturation, sldGamma,
				labWhiteBalance, pnlWhiteBalance, chkPickWhite };
			Controls.AddRange(matrixControls);
			Controls.Add(grpTonemapping);
			ContentHeight = grpTonemapping.Bottom + 3 - Dpi.Scale(22);

			// PointPicked feeds the white-point pick, and PickModeChanged mirrors the viewer's
			// mode on the pick button.
			Root.VFB.PointPicked += VFB_PointPicked;
			Root.VFB.PickModeChanged += VFB_PickModeChanged;
		}

		/// <summary>
		/// Tone mapping is not counted here. OnChkEnabledChanged uses this to skip reprocessing
		/// when switching the grade would change nothing.
		/// </summary>
		internal override bool HasEffectOnImage
		{
			get
			{
				foreach (ParameterSlider s in sliders)
					if (s.Value != s.DefaultValue)
						return true;
				return CCInfo.WhiteBalanceR != 1f || CCInfo.WhiteBalanceG != 1f || CCInfo.WhiteBalanceB != 1f;
			}
		}

		/// <summary>
		/// All six values are written from the sliders on any single change, so CCInfo always
		/// matches the whole row of sliders.
		/// </summary>
		void sliders_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.Exposure = sldExposure.Value;
			CCInfo.Offset = sldOffset.Value;
			CCInfo.Contrast = sldContrast.Value;
			CCInfo.Temperature = sldTemperature.Value;
			CCInfo.Saturation = sldSaturation.Value;
			CCInfo.Gamma = sldGamma.Value;
			if (CCInfo.MatrixEnabled)
				Root.VFB.OnColorCorrectionChanged();
		}

		/// <summary>
		/// This does not check ignoreEvents. The swatch click, the point pick and the reset all set
		/// the balance here and repaint the swatch.
		/// </summary>
		void SetWhiteBalance(float r, float g, float b)
		{
			CCInfo.WhiteBalanceR = r;
			CCInfo.WhiteBalanceG = g;
			CCInfo.WhiteBalanceB = b;
			pnlWhiteBalance.Invalidate();
			if (CCInfo.MatrixEnabled)
				Root.VFB.OnColorCorrectionChanged();
		}

		void pnlWhiteBalance_Paint(object sender, PaintEventArgs e)
		{
			using (SolidBrush b = new SolidBrush(CCInfo.GetNormalizedWhiteBalanceColor()))
				e.Graphics.FillRectangle(b, pnlWhiteBalance.ClientRectangle);
		}

		/// <summary>
		/// The dialog starts from the normalised swatch colour. The chosen bytes are scaled back to
		/// 0..1, so 255, 128, 0 becomes 1, about 0.502, 0.
		/// </summary>
		void pnlWhiteBalance_Click(object sender, EventArgs e)
		{
			Color c = CCInfo.GetNormalizedWhiteBalanceColor();
			if (Helpers.PickColor(ref c, Point.Empty, "Select White Balance"))
				SetWhiteBalance(c.R / 255f, c.G / 255f, c.B / 255f);
		}

		void chkPickWhite_CheckedChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			// Unchecking sets the viewer to None whatever mode it was in.
			Root.VFB.PickMode = chkPickWhite.Checked ? PickCommandMode.WhitePoint : PickCommandMode.None;
		}

		void VFB_PickModeChanged(object sender, EventArgs e)
		{
			// Detached so that mirroring the viewer's mode does not set it again.
			chkPickWhite.CheckedChanged -= chkPickWhite_CheckedChanged;
			chkPickWhite.Checked = Root.VFB.PickMode == PickCommandMode.WhitePoint;
			chkPickWhite.CheckedChanged += chkPickWhite_CheckedChanged;
		}

		/// <summary>
		/// The shown pixel already carries the current balance (gain 1/balance per channel), so the
		/// balance that makes it neutral is the old one times the shown colour, taken back through
		/// gamma to linear, scaled to a maximum of 1. A grey pixel leaves it as it is.
		/// </summary>
		void VFB_PointPicked(object sender, PointEventArgs e)
		{
			Bitmap bmp = Root.VFB.bitmapA;
			Point p = e.BitmapSpacePoint;
			// Picks in other modes, with no bitmap, or outside the bitmap are ignored.
			if (Root.VFB.PickMode != PickCommandMode.WhitePoint || bmp == null
				|| p.X < 0 || p.Y < 0 || p.X >= bmp.Width || p.Y >= bmp.Height)
				return;

			Color c = bmp.GetPixel(p.X, p.Y);
			// Math.Max(v, 1) keeps every channel above zero, so max is never 0 below. With gamma
			// 2.2, balance 1, 1, 1 and pixel 255, 128, 64, this gives about 1, 0.220 and 0.048,
			// and the balance becomes 1, 0.220, 0.048.
			Func<int, float> lin = v => (float)Math.Pow(Math.Max(v, 1) / 255f, CCInfo.Gamma);
			float r = CCInfo.WhiteBalanceR * lin(c.R);
			float g = CCInfo.WhiteBalanceG * lin(c.G);
			float b = CCInfo.WhiteBalanceB * lin(c.B);
			float max = Math.Max(r, Math.Max(g, b));
			SetWhiteBalance(r / max, g / max, b / max);
		}

		void chkTonemapping_CheckedChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			// Unlike the sliders, switching tone mapping always reprocesses, and it also enables
			// or disables its two sliders.
			CCInfo.TonemappingEnabled = sldShadows.Enabled = sldHighlights.Enabled = chkTonemapping.Checked;
			Root.VFB.OnColorCorrectionChanged();
		}

		void sldTonemapping_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.TonemappingShadows = sldShadows.Value;
			CCInfo.TonemappingHighlights = sldHighlights.Value;
			if (CCInfo.TonemappingEnabled)
				Root.VFB.OnColorCorrectionChanged();
		}

		/// <summary>
		/// The resets raise the change handlers, which write CCInfo and reprocess.
		/// </summary>
		protected override void OnBtnResetClicked()
		{
			foreach (ParameterSlider s in sliders)
				s.ResetValue();
			// The balance has no control that would raise a handler, so it is reset directly. The
			// reset leaves both the tone-mapping switch and MatrixEnabled as they are.
			SetWhiteBalance(1f, 1f, 1f);
			sldShadows.ResetValue();
			sldHighlights.ResetValue();
		}

		protected override void OnChkEnabledChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.MatrixEnabled = chkEnabled.Checked;
			foreach (Control c in matrixControls)
				c.Enabled = chkEnabled.Checked;
			// Unchecking the pick button runs its handler, which takes the viewer out of
			// white-point mode.
			if (!chkEnabled.Checked)
				chkPickWhite.Checked = false;
			// The grade is reprocessed only when it changes pixels, whether it is being switched
			// on or off.
			if (HasEffectOnImage)
				Root.VFB.OnColorCorrectionChanged();
			base.OnChkEnabledChanged(sender, e);
		}

		internal override void UpdateUI()
		{
			// Loads the controls from CCInfo without writing back or reprocessing.
			ignoreEvents = true;

			sldExposure.Value = CCInfo.Exposure;
			sldOffset.Value = CCInfo.Offset;
			sldContrast.Value = CCInfo.Contrast;
			sldTemperature.Value = CCInfo.Temperature;
			sldSaturation.Value = CCInfo.Saturation;
			sldGamma.Value = CCInfo.Gamma;
			pnlWhiteBalance.Invalidate();

			sldShadows.Value = CCInfo.TonemappingShadows;
			sldHighlights.Value = CCInfo.TonemappingHighlights;
			// The chained assignment also sets the tone-mapping sliders' enabled state.
			chkTonemapping.Checked = sldShadows.Enabled = sldHighlights.Enabled = CCInfo.TonemappingEnabled;

			// This runs under ignoreEvents, so OnChkEnabledChanged returns early. That is why the
			// loop below repeats its enabling.
			chkEnabled.Checked = CCInfo.MatrixEnabled;
			foreach (Control c in matrixControls)
				c.Enabled = CCInfo.MatrixEnabled;

			ignoreEvents = false;
			base.UpdateUI();
		}
	}
}
