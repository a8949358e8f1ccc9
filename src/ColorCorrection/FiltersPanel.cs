/*
 * Builds a collapsible panel of blur/sharpen, bloom, glare and denoise controls and keeps them in
 * step with the image's CCInfo in both directions. Each control handler writes its value into
 * CCInfo and, when filters are enabled, asks Root.VFB to redo color correction. UpdateUI goes the
 * other way: it copies CCInfo into the controls and rebuilds the glare source list from
 * GlareManager presets and loaded files, with ignoreEvents set so those writes do not echo back. A
 * warning icon appears during rendering when the filters would change the image and are not
 * disabled during render.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using VFBPlus2.Controls;

namespace VFBPlus2.ColorCorrection
{
	internal class FiltersPanel : CollapsablePanel
	{
		#region Private member variables
		ParameterSlider sldBlurSharpen;
		ParameterSlider sldBloomSize;
		ParameterSlider sldBloomWeight;
		ParameterSlider sldBloomThresh;
		ParameterSlider sldBloomSat;
		MaxComboBox cmbGlareSource;
		ParameterSlider sldGlareSize;
		ParameterSlider sldGlareWeight;
		ParameterSlider sldGlareThresh;
		ParameterSlider sldGlareAdditive;
		ParameterSlider sldFirefly;
		ParameterSlider sldNoiseThresh;

		CustomGroupBox grpBloom;
		CustomGroupBox grpGlare;
		CustomGroupBox grpDenoise;
		#endregion

		#region Warning PictureBox and ToolTip
		PictureBox pbWarning;
		VFBPlus2.Controls.ToolTip toolTip;
		#endregion

		#region Internal Properties
		/// <summary>
		/// True when any of these filters differs from its default: blur/sharpen, glare weight,
		/// firefly or noise threshold, or bloom weight while bloom size is above zero. Glare size,
		/// threshold, additive and bloom threshold/saturation are not consulted, so changing only
		/// glare size with weight at default still reports false.
		/// </summary>
		internal override bool HasEffectOnImage
		{
			get
			{
				return (sldBlurSharpen.Value != sldBlurSharpen.DefaultValue ||
					((sldBloomWeight.Value != sldBloomWeight.DefaultValue) && sldBloomSize.Value > 0.0f) ||
					(sldGlareWeight.Value != sldGlareWeight.DefaultValue) ||
					sldFirefly.Value != sldFirefly.DefaultValue ||
					sldNoiseThresh.Value != sldNoiseThresh.DefaultValue);
			}
		}
		#endregion

		public FiltersPanel(CCHostForm owner) : base(owner)
		{
			Title = Resources.FiltersPanelTitle;
			ContentHeight = Dpi.Scale(308);

			sldBlurSharpen = new ParameterSlider(-10.0f, 10.0f, 0.001f, 0.0f, -1.0f, 1.0f);
			sldBlurSharpen.DecimalPlaces = 3;

			grpBloom = new CustomGroupBox();
			grpBloom.Text = Resources.FiltersPanelBloomGroup;

			grpDenoise = new CustomGroupBox();
			grpDenoise.Text = Resources.FilterPanelDenoiseGroup;

			grpGlare = new CustomGroupBox();
			grpGlare.Text = Resources.FiltersPanelGlareGroup;

			sldBloomSize = new ParameterSlider(0.0f, 10.0f, 0.01f, 1.0f, 0.0f, 3.0f);

			sldBloomWeight = new ParameterSlider(0.0f, 10.0f, 0.001f, 0.0f, 0.0f, 1.0f);
			sldBloomWeight.DecimalPlaces = 3;

			sldBloomThresh = new ParameterSlider(0.0f, 100.0f, 0.01f, 0.0f, 0.0f, 1.0f);
			sldBloomSat = new ParameterSlider(0.0f, 2.0f, 0.01f, 1.0f);

			cmbGlareSource = new MaxComboBox();
			cmbGlareSource.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbGlareSource.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;

			sldGlareSize = new ParameterSlider(0.0f, 10.0f, 0.01f, 1.0f, 0.0f, 3.0f);

			sldGlareWeight = new ParameterSlider(0.0f, 10.0f, 0.001f, 0.0f, 0.0f, 1.0f);
			sldGlareWeight.DecimalPlaces = 3;

			sldGlareThresh = new ParameterSlider(0.0f, 100.0f, 0.01f, 0.0f, 0.0f, 1.0f);
			sldGlareAdditive = new ParameterSlider(0.0f, 1.0f, 0.01f, 0.5f);

			sldFirefly = new ParameterSlider(0.0f, 1.0f, 0.001f, 0.0f);
			sldNoiseThresh = new ParameterSlider(0.0f, 1.0f, 0.001f, 0.0f);

			// All rows share one DPI-scaled height, and each control is one pixel shorter than the
			// row step. Rows inside a group start a scaled 15 from the group's top, are narrowed
			// by a scaled 14 and are indented 8 pixels by sliderX.
			int RowHeight = Dpi.Scale(20);
			int sliderTop = Dpi.Scale(24);
			int XPadding = 1;
			int sliderX = XPadding + 7;

			// The blur/sharpen row sits directly on the panel at sliderTop and spans the client
			// width minus 3.
			sldBlurSharpen.Bounds = new Rectangle(XPadding, sliderTop, ClientSize.Width - 3, RowHeight - 1);

			// Group height is one row step per child plus one extra row and 2 pixels. With
			// RowHeight 20 the bloom group is 19*4+20+2 = 98 pixels tall and starts one row below
			// the blur slider.
			grpBloom.Bounds = new Rectangle(XPadding, sliderTop + RowHeight, ClientSize.Width - 3, (RowHeight - 1) * 4 + RowHeight + 2);
			sldBloomSize.Bounds = new Rectangle(sliderX, Dpi.Scale(15), ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);
			sldBloomWeight.Bounds = new Rectangle(sliderX, Dpi.Scale(15) + RowHeight, ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);
			sldBloomThresh.Bounds = new Rectangle(sliderX, Dpi.Scale(15) + RowHeight * 2, ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);
			sldBloomSat.Bounds = new Rectangle(sliderX, Dpi.Scale(15) + RowHeight * 3, ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);

			// The glare group stacks 4 pixels below the bloom group and holds five rows, with the
			// combo box first, so it is 19*5+20+2 = 117 pixels at RowHeight 20.
			grpGlare.Bounds = new Rectangle(XPadding, grpBloom.Bottom + 4, ClientSize.Width - 3, (RowHeight - 1) * 5 + RowHeight + 2);
			cmbGlareSource.Bounds = new Rectangle(sliderX, Dpi.Scale(15), ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);
			sldGlareSize.Bounds = new Rectangle(sliderX, Dpi.Scale(15) + RowHeight, ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);
			sldGlareWeight.Bounds = new Rectangle(sliderX, Dpi.Scale(15) + RowHeight * 2, ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);
			sldGlareThresh.Bounds = new Rectangle(sliderX, Dpi.Scale(15) + RowHeight * 3, ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);
			sldGlareAdditive.Bounds = new Rectangle(sliderX, Dpi.Scale(15) + RowHeight * 4, ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);

			// The denoise group follows 4 pixels below glare with two rows, giving 19*2+20+2 = 60
			// pixels at RowHeight 20.
			grpDenoise.Bounds = new Rectangle(XPadding, grpGlare.Bottom + 4, ClientSize.Width - 3, (RowHeight - 1) * 2 + RowHeight + 2);
			sldFirefly.Bounds = new Rectangle(sliderX, Dpi.Scale(15), ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);
			sldNoiseThresh.Bounds = new Rectangle(sliderX, Dpi.Scale(15) + RowHeight, ClientSize.Width - 3 - Dpi.Scale(14), RowHeight - 1);

			sldBlurSharpen.Text = Resources.FiltersPanelBlurSharpen;

			sldBloomSize.Text = Resources.FiltersPanelBloomSize;
			sldBloomWeight.Text = Resources.FiltersPanelBloomWeight;
			sldBloomThresh.Text = Resources.FiltersPanelBloomThresh;
			sldBloomSat.Text = Resources.FiltersPanelBloomSaturation;

			sldGlareSize.Text = Resources.FiltersPanelGlareSize;
			sldGlareWeight.Text = Resources.FiltersPanelGlareWeight;
			sldGlareThresh.Text = Resources.FiltersPanelGlareThresh;
			sldGlareAdditive.Text = Resources.FiltersPanelGlareAdditive;

			sldFirefly.Text = Resources.FiltersPanelFireflyThresh;
			sldNoiseThresh.Text = Resources.FiltersPanelDegrainThreshold;

			sldBlurSharpen.ValueChanged += new EventHandler(sldBlurSharpen_ValueChanged);

			sldBloomSize.ValueChanged += new EventHandler(sldBloomSize_ValueChanged);
			sldBloomWeight.ValueChanged += new EventHandler(sldBloomWeight_ValueChanged);
			sldBloomThresh.ValueChanged += new EventHandler(sldBloomThresh_ValueChanged);
			sldBloomSat.ValueChanged += new EventHandler(sldBloomSat_ValueChanged);

			cmbGlareSource.SelectedIndexChanged += new EventHandler(CmbGlareSource_SelectedIndexChanged);
			sldGlareSize.ValueChanged += new EventHandler(SldGlareSize_ValueChanged);
			sldGlareWeight.ValueChanged += new EventHandler(SldGlareWeight_ValueChanged);
			sldGlareThresh.ValueChanged += new EventHandler(SldGlareThresh_ValueChanged);
			sldGlareAdditive.ValueChanged += new EventHandler(SldGlareAdditive_ValueChanged);

			sldFirefly.ValueChanged += new EventHandler(sldFirefly_ValueChanged);
			sldNoiseThresh.ValueChanged += new EventHandler(sldDegrain_ValueChanged);

			// The sliders are children of their group boxes, so their bounds above are relative to
			// the group, and disabling a group disables them with it.
			grpBloom.Controls.AddRange(new Control[] {
				sldBloomSize,
				sldBloomWeight,
				sldBloomThresh,
				sldBloomSat
			});

			grpGlare.Controls.AddRange(new Control[] {
				cmbGlareSource,
				sldGlareSize,
				sldGlareWeight,
				sldGlareThresh,
				sldGlareAdditive
			});

			grpDenoise.Controls.AddRange(new Control[] {
				sldFirefly,
				sldNoiseThresh
			});

			Controls.AddRange(new Control[] {
				sldBlurSharpen,
				grpBloom,
				grpGlare,
				grpDenoise
			});

			pbWarning = new PictureBox();
			// The warning icon sits at scaled (88, 2), above the first row. It stays hidden until
			// UpdateWarningVisible decides otherwise.
			pbWarning.Bounds = Dpi.Scale(new Rectangle(88, 2, 16, 16));
			pbWarning.Image = Resources.warning;
			pbWarning.Visible = false;

			pbWarning.MouseEnter += new EventHandler(pbWarning_MouseEnter);

			toolTip = new VFBPlus2.Controls.ToolTip();

			Controls.Add(pbWarning);

			// Static and root events; Dispose removes these subscriptions.
			Root.IsRenderingChanged += new EventHandler(Root_IsRenderingChanged);

			ImageEntry.ProcessingProgress += new EventHandler<ImageProcessingEventArgs>(ImageEntry_ProcessingProgress);
			GlareManager.AdditionalSourcesChanged += new EventHandler(GlareManager_AdditionalSourcesChanged);
		}

		#region EventHandlers
		/// <summary>
		/// A load or dispose in GlareManager changes the list of file sources, so the combo items
		/// are rebuilt through UpdateUI.
		/// </summary>
		void GlareManager_AdditionalSourcesChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		void ImageEntry_ProcessingProgress(object sender, ImageProcessingEventArgs e)
		{
			// Only the denoise and glare phases drive this panel's progress display.
			if (e.Stage == ProcessingPhase.Denoise || e.Stage == ProcessingPhase.Glare)
			{
				Progress = e.Progress;
			}
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// The tooltip opens when the pointer enters the warning icon, and it is hidden here
			// once the pointer moves over the panel outside the icon's bounds.
			if (toolTip.Visible)
			{
				if (!pbWarning.Bounds.Contains(e.Location))
				{
					toolTip.Hide();
				}
			}
		}

		void pbWarning_MouseEnter(object sender, EventArgs e)
		{
			// The tip is placed at the pointer's screen position before its text is set.
			toolTip.Location = Cursor.Position;
			toolTip.SetTip(Resources.FiltersActiveWarning);
		}

		void Root_IsRenderingChanged(object sender, EventArgs e)
		{
			UpdateWarningVisible();
		}

		/// <summary>
		/// Every slider handler follows the same pattern. It returns early while UpdateUI is
		/// loading values, stores the value in CCInfo, and refreshes the image only when filters
		/// are enabled, so edits made while filters are disabled are kept but cause no
		/// reprocessing.
		/// </summary>
		void sldDegrain_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.NoiseThresh = sldNoiseThresh.Value;
			if (CCInfo.FiltersEnabled)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		void sldFirefly_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.FireflyThresh = sldFirefly.Value;
			if (CCInfo.FiltersEnabled)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		/// <summary>
		/// The index is mapped back onto the item order UpdateUI builds: presets first, then loaded
		/// file sources, then the load entry last. GlareSourceType 1 marks a preset name and 2
		/// marks a file path.
		/// </summary>
		void CmbGlareSource_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			int index = cmbGlareSource.SelectedIndex;

			if (index < GlareManager.NumPresets)
			{
				CCInfo.GlareSourceName = GlareManager.GetPresetByIndex(index).Name;
				CCInfo.GlareSourceType = 1;
			}
			else
			{
				if (index == cmbGlareSource.Items.Count - 1)
				{
					// On success, GlareManager raises AdditionalSourcesChanged, whose handler
					// reruns UpdateUI and rebuilds the items before this method continues.
					GlareImageEntry entry = GlareManager.LoadExternalSource();

					if (entry != null)
					{
						// The handler is detached while the index is set so the change does not
						// re-enter this method. After the rebuild, Count - 2 is the new entry,
						// because it was appended just before the load item.
						cmbGlareSource.SelectedIndexChanged -= CmbGlareSource_SelectedIndexChanged;
						cmbGlareSource.SelectedIndex = cmbGlareSource.Items.Count - 2;
						CCInfo.GlareSourceName = entry.FullPath;
						CCInfo.GlareSourceType = 2;
						cmbGlareSource.SelectedIndexChanged += CmbGlareSource_SelectedIndexChanged;
					}
					else
                    {
						// A cancel event, revert back to default, in the combo too
						cmbGlareSource.SelectedIndexChanged -= CmbGlareSource_SelectedIndexChanged;
						cmbGlareSource.SelectedIndex = 0;
						cmbGlareSource.SelectedIndexChanged += CmbGlareSource_SelectedIndexChanged;
						CCInfo.GlareSourceName = GlareManager.GetPresetByIndex(0).Name;
						CCInfo.GlareSourceType = 1;
                    }
				}
				else
				{
					int indexFirstAdditionalSource = GlareManager.NumPresets;
					// With the seven presets GlareManager registers, index 9 maps to
					// AdditionalGlareSources[2].
					int additionalIndex = index - indexFirstAdditionalSource;

					CCInfo.GlareSourceName = GlareManager.AdditionalGlareSources[additionalIndex].FullPath;
					CCInfo.GlareSourceType = 2;
				}
			}

			// Unlike the sliders, a source change always requests a refresh, even with filters
			// disabled.
			Root.VFB.OnColorCorrectionChanged();
		}

		void SldGlareAdditive_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.GlareAdditive = sldGlareAdditive.Value;
			if (CCInfo.FiltersEnabled)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		void SldGlareThresh_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.GlareThresh = sldGlareThresh.Value;
			if (CCInfo.FiltersEnabled)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		void SldGlareWeight_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.GlareWeight = sldGlareWeight.Value;
			if (CCInfo.FiltersEnabled)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		void SldGlareSize_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.GlareSize = sldGlareSize.Value;
			if (CCInfo.FiltersEnabled)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		void sldBloomWeight_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.BloomWeight = sldBloomWeight.Value;
			if (CCInfo.FiltersEnabled)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		void sldBloomSize_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.BloomSize = sldBloomSize.Value;
			// Bloom size, threshold and saturation refresh only while BloomWeight is above zero.
			// Weight itself refreshes whenever filters are enabled, including a change down to
			// zero.
			if (CCInfo.FiltersEnabled && CCInfo.BloomWeight > 0.0f)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		void sldBloomThresh_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.BloomThresh = sldBloomThresh.Value;
			if (CCInfo.FiltersEnabled && CCInfo.BloomWeight > 0.0f)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		void sldBloomSat_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.BloomSaturation = sldBloomSat.Value;
			if (CCInfo.FiltersEnabled && CCInfo.BloomWeight > 0.0f)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		void sldBlurSharpen_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.BlurSharpen = sldBlurSharpen.Value;
			if (CCInfo.FiltersEnabled)
			{
				Root.VFB.OnColorCorrectionChanged();
			}
		}

		/// <summary>
		/// Every control returns to its default and the glare source returns to the first preset.
		/// Setting SelectedIndex to 0 runs CmbGlareSource_SelectedIndexChanged only if the index
		/// actually changes; that handler then stores preset 0 in CCInfo.
		/// </summary>
		protected override void OnBtnResetClicked()
		{
			sldBlurSharpen.ResetValue();

			sldBloomSize.ResetValue();
			sldBloomWeight.ResetValue();
			sldBloomThresh.ResetValue();
			sldBloomSat.ResetValue();

			cmbGlareSource.SelectedIndex = 0;
			sldGlareSize.ResetValue();
			sldGlareWeight.ResetValue();
			sldGlareThresh.ResetValue();
			sldGlareAdditive.ResetValue();

			sldFirefly.ResetValue();
			sldNoiseThresh.ResetValue();
		}

		protected override void OnChkEnabledChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			// Every ValueChanged handler checks this stored flag, so it is written before the
			// refresh decision below.
			CCInfo.FiltersEnabled = chkEnabled.Checked;
			
			sldBlurSharpen.Enabled = grpBloom.Enabled = grpDenoise.Enabled = chkEnabled.Checked;
			grpGlare.Enabled = chkEnabled.Checked;

			UpdateWarningVisible();
			// Toggling refreshes only if the current values change the image, so with all filters
			// at defaults the toggle causes no reprocessing.
			if (HasEffectOnImage)
			{
				Root.VFB.OnColorCorrectionChanged();
			}

			base.OnChkEnabledChanged(sender, e);
		}
		#endregion

		#region Updating UI
		internal override void UpdateUI()
		{
			// A glare file not loaded yet is loaded first, so it is listed below.
			if (CCInfo.GlareSourceType == 2)
				GlareManager.IsGlareSourceValid(CCInfo, Root.CCHostForm.Image);
			// The flag is set only after the validity check. A file load there raises
			// AdditionalSourcesChanged and runs a nested UpdateUI, which sets and clears the flag
			// itself.
			ignoreEvents = true;

			// Blur/Sharpening
			sldBlurSharpen.Value = CCInfo.BlurSharpen;

			// Bloom
			sldBloomSize.Value = CCInfo.BloomSize;
			sldBloomWeight.Value = CCInfo.BloomWeight;
			sldBloomThresh.Value = CCInfo.BloomThresh;
			sldBloomSat.Value = CCInfo.BloomSaturation;

			// Glare
			sldGlareSize.Value = CCInfo.GlareSize;
			sldGlareWeight.Value = CCInfo.GlareWeight;
			sldGlareThresh.Value = CCInfo.GlareThresh;
			sldGlareAdditive.Value = CCInfo.GlareAdditive;

			// Denoise
			sldFirefly.Value = CCInfo.FireflyThresh;
			sldNoiseThresh.Value = CCInfo.NoiseThresh;

			string selectionString = CCInfo.GlareSourceName;
			// An empty name is treated like null and falls to the default preset below.
			if (String.IsNullOrEmpty(selectionString)) selectionString = null;

			// CmbGlareSource_SelectedIndexChanged depends on this item order: presets, then file
			// sources by title, then the load entry.
			cmbGlareSource.Items.Clear();
			for (int i = 0; i < GlareManager.NumPresets; i++)
			{
				cmbGlareSource.Items.Add(GlareManager.GetPresetByIndex(i).Name);
			}

			for (int i = 0; i < GlareManager.AdditionalGlareSources.Count; i++)
			{
				cmbGlareSource.Items.Add(GlareManager.AdditionalGlareSources[i].TitleString);
			}

			cmbGlareSource.Items.Add("Load from file...");

			if (selectionString != null)
			{
				if (CCInfo.GlareSourceType == 2)
				{
					// Additional glare image file, look for entry with full path name
					for (int i = 0; i < GlareManager.AdditionalGlareSources.Count; i++)
					{
						// File sources are stored by full path but listed by title, so the path is
						// translated to the title for lookup.
						if (String.Equals(GlareManager.AdditionalGlareSources[i].FullPath, CCInfo.GlareSourceName, StringComparison.InvariantCultureIgnoreCase))
						{
							selectionString = GlareManager.AdditionalGlareSources[i].TitleString;
							break;
						}
					}
				}

				// A file path with no matching loaded entry stays a path, which never matches an
				// item text. It therefore falls to the reset below, so a file that failed to load
				// reverts to the first preset.
				if (cmbGlareSource.Items.Contains(selectionString))
				{
					// CCInfo.GlareSourceName is valid
					int index = cmbGlareSource.Items.IndexOf(selectionString);
					// The type is re-derived from the item's position, so a name found in the
					// other section switches the stored type to match.
					if (index >= GlareManager.NumPresets)
					{
						CCInfo.GlareSourceType = 2;
					}
					else
					{
						CCInfo.GlareSourceType = 1;
					}

					cmbGlareSource.SelectedItem = selectionString;
				}
				else
				{
					// CCInfo.GlareSourceName is bad, wrong glare type
					CCInfo.GlareSourceType = 1;
					CCInfo.GlareSourceName = GlareManager.GetPresetByIndex(0).Name;
					cmbGlareSource.SelectedIndex = 0;
				}
			}
			else
			{
				// No preset selected, use default sun preset
				CCInfo.GlareSourceType = 1;
				CCInfo.GlareSourceName = GlareManager.GetPresetByIndex(0).Name;
				cmbGlareSource.SelectedIndex = 0;
			}

			// Clearing the flag makes GlareManager.PrepareForGlare resend the source to the native
			// filter on its next call.
			CCInfo.GlareSourceValid = false;

			// Enabled
			chkEnabled.Checked = sldBlurSharpen.Enabled = grpBloom.Enabled = grpGlare.Enabled = grpDenoise.Enabled = CCInfo.FiltersEnabled;

			UpdateWarningVisible();

			ignoreEvents = false;
			base.UpdateUI();
		}
		#endregion

		private void UpdateWarningVisible()
		{
			// For example, the icon shows when filters are enabled, a render is running, the
			// disable-during-render setting is off and blur/sharpen is off its default. Turning
			// that setting on hides the icon.
			pbWarning.Visible = CCInfo.FiltersEnabled && !Root.Settings.disableFiltersDuringRender && Root.IsRendering && HasEffectOnImage;

			// Any open tooltip is closed whenever visibility is recomputed, so it never outlives a
			// hidden icon.
			if (toolTip.Visible)
			{
				toolTip.Hide();
			}
		}

		#region CollapsablePanel Overrides
		protected override void OnCollapsedChanged()
		{
			base.OnCollapsedChanged();
			UpdateWarningVisible();
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Without these unsubscriptions, the static and root events would keep this panel
				// referenced and keep calling into it after disposal.
				Root.IsRenderingChanged -= Root_IsRenderingChanged;
				ImageEntry.ProcessingProgress -= ImageEntry_ProcessingProgress;
				GlareManager.AdditionalSourcesChanged -= GlareManager_AdditionalSourcesChanged;
				toolTip.Dispose();
				toolTip = null;
			}

			base.Dispose(disposing);
		}
	}
}
