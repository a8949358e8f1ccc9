/*
 * Edits the text layers that are selected in the stamper form's layer grid. Each control's change
 * handler writes its value into the layer at every selected row's index and then invalidates
 * Root.VFB so it redraws. UpdatePanel works the other way: it detaches the handlers, loads the
 * first selected layer, blanks or marks the controls where other selected layers differ, and then
 * reattaches the handlers. A context menu inserts brace-wrapped variable names into the text box,
 * and its renderer submenu lists recently used property names first. The drop-down windows of the
 * combo boxes and submenus are registered with Root while they exist.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using VFBPlus2.Controls;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Xml.XPath;

namespace VFBPlus2.Stamper
{
	public class TextLayerPanel : StamperPanel
	{
		#region External

		/// <summary>
		/// Managed copy of the native structure that GetComboBoxInfo fills. Sequential layout keeps
		/// the field order the call expects, and cbSize must hold the structure's size before the
		/// call. Only hwndList is read here.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct COMBOBOXINFO
		{
			public int cbSize;
			public RECT rcItem;
			public RECT rcButton;
			public ComboBoxButtonState buttonState;
			public IntPtr hwndCombo;
			public IntPtr hwndEdit;
			public IntPtr hwndList;
		}

		enum ComboBoxButtonState : int
		{
			STATE_SYSTEM_NONE = 0,
			STATE_SYSTEM_INVISIBLE = 0x00008000,
			STATE_SYSTEM_PRESSED = 0x00000008,
		}

		/// <summary>
		/// Four ints in left, top, right, bottom order, embedded by value in COMBOBOXINFO.
		/// </summary>
		struct RECT
		{
			public int left, top, right, bottom;
		}

		/// <summary>
		/// HwndDropDown does not check the boolean this returns.
		/// </summary>
		[DllImport("user32.dll")]
		static extern bool GetComboBoxInfo(IntPtr hWnd, ref COMBOBOXINFO pcbi);

		#endregion

		/// <summary>
		/// Entry placed between the recently used names and the full list in cmbParamNames;
		/// selecting it is ignored.
		/// </summary>
		static string divider = "-------------------";

		/// <summary>
		/// Taken from the owner form. Row indices are used directly as indexes into Layers, so the
		/// grid rows must stay in the same order as the layer list.
		/// </summary>
		internal DataGridView layersGV;
		internal StamperForm stamperForm;
		/// <summary>
		/// Evaluated on each access, so handlers always index the list that Root.VFB.StampingInfo
		/// currently holds.
		/// </summary>
		List<StamperLayer> Layers { get { return Root.VFB.StampingInfo.Layers; } }
		/// <summary>
		/// Names picked from the renderer list, newest first. The Contains check keeps out
		/// duplicates, and nothing trims the list.
		/// </summary>
		List<string> RecentlyUsedVars;

		public TextLayerPanel(StamperForm owner)
		{
			InitializeComponent();

			// Sets zero decimal places on every direct child Spinner except spnSize. This
			// overrides the designer's value of 2, while spnSize keeps 1 decimal for its 0.5
			// increment.
			foreach (var ctrl in Controls)
				if (ctrl is Spinner && ctrl != spnSize)
					(ctrl as Spinner).DecimalPlaces = 0;

			Dock = DockStyle.Fill;

			// The combo holds family names only, so UpdatePanel's SelectedItem = selLayer.Family
			// finds a match only when the layer's family is installed. The collection is disposed
			// once the loop ends.
			using (InstalledFontCollection installedFontCollection = new InstalledFontCollection())
				foreach (FontFamily font in installedFontCollection.Families)
					cmbFonts.Items.Add(font.Name);

			stamperForm = owner;
			layersGV = owner.layersGV;

			RecentlyUsedVars = new List<string>();
			// The context menu is registered while its handle exists. Each submenu is registered
			// while open and also registers the list window of cmbParamNames, which
			// DropDown_Closed removes again.
			cmsVariable.HandleCreated += RegisterControl;
			cmsVariable.HandleDestroyed += UnRegisterControl;

			imageToolStripMenuItem.DropDown.Opened += RegisterControl;
			imageToolStripMenuItem.DropDown.Closed += DropDown_Closed;

			systemToolStripMenuItem.DropDown.Opened += RegisterControl;
			systemToolStripMenuItem.DropDown.Closed += DropDown_Closed;

			rendererToolStripMenuItem.DropDown.Opened += RegisterControl;
			rendererToolStripMenuItem.DropDown.Closed += DropDown_Closed;
		}

		/// <summary>
		/// The registration runs after base so the panel's handle already exists. It is skipped in
		/// the designer.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			if (!DesignMode)
			{
				Root.RegisterHandle(HwndDropDown(cmbFonts));
			}
		}

		/// <summary>
		/// Unregisters before base tears down the handle, mirroring OnHandleCreated.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (!DesignMode)
			{
				Root.UnRegisterHandle(HwndDropDown(cmbFonts));
			}
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// Reading cmb.Handle creates the combo's window if it has none yet. The returned hwndList
		/// is the window of its drop-down list.
		/// </summary>
		IntPtr HwndDropDown(ComboBox cmb)
		{
			COMBOBOXINFO info = new COMBOBOXINFO();
			info.cbSize = Marshal.SizeOf(info);
			GetComboBoxInfo(cmb.Handle, ref info);
			return info.hwndList;
		}

		/// <summary>
		/// Shared by all three submenus, and each one also unregisters cmbParamNames's list handle.
		/// The sender is the ToolStripDropDown, which is a Control.
		/// </summary>
		private void DropDown_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			Root.UnRegisterControl(sender as Control);
			Root.UnRegisterHandle(HwndDropDown(cmbParamNames.ComboBox));
		}

		void UnRegisterControl(object sender, EventArgs e)
		{
			Root.UnRegisterControl(sender as Control);
		}

		void RegisterControl(object sender, EventArgs e)
		{
			Root.RegisterControl(sender as Control);
			Root.RegisterHandle(HwndDropDown(cmbParamNames.ComboBox));
		}

		/// <summary>
		/// Assumes every selected row maps to a StamperTextLayer. Cell 2 shows the text, or
		/// "[EMPTY]" when it is null or empty.
		/// </summary>
		private void tbText_TextChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.Text = tbText.Text;
				row.Cells[2].Value = string.IsNullOrEmpty(l.Text) ? "[EMPTY]" : l.Text;
			}

			Root.VFB.Invalidate();
		}

		/// <summary>
		/// The user cannot select index -1 in a DropDownList. UpdatePanel sets -1 only while this
		/// handler is detached.
		/// </summary>
		private void cmbFonts_SelectedIndexChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.Family = cmbFonts.SelectedItem.ToString();
			}

			Root.VFB.Invalidate();
		}

		/// <summary>
		/// Bold, Italic and Underline react to Click, not CheckedChanged. Setting Checked in
		/// UpdatePanel therefore never writes back to layers, which is why those three are not
		/// detached there.
		/// </summary>
		private void chkBold_Click(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.Bold = chkBold.Checked;
			}

			Root.VFB.Invalidate();
		}

		private void chkItalic_Click(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.Italic = chkItalic.Checked;
			}

			Root.VFB.Invalidate();
		}

		private void chkUnderline_Click(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.Underline = chkUnderline.Checked;
			}

			Root.VFB.Invalidate();
		}

		private void spnSize_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.Size = spnSize.FloatValue;
			}

			Root.VFB.Invalidate();
		}

		/// <summary>
		/// Layers change only when PickColor returns true. Cell 1's normal and selection back
		/// colours are set too, so the grid swatch looks the same whether or not the row is
		/// selected.
		/// </summary>
		private void pnlColor_Click(object sender, EventArgs e)
		{
			Color curColor = pnlColor.BackColor;

			if (Helpers.PickColor(ref curColor, Point.Empty, "Select Text Color"))
			{
				pnlColor.BackColor = curColor;

				foreach (DataGridViewRow row in layersGV.SelectedRows)
				{
					StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
					l.ForeColor = row.Cells[1].Style.BackColor = row.Cells[1].Style.SelectionBackColor = curColor;
				}

				Root.VFB.Invalidate();
			}
		}

		/// <summary>
		/// The cast truncates any fraction in the decimal Value, for example 55.7 becomes 55.
		/// </summary>
		private void spnOpacity_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.Opacity = (int)spnOpacity.Value;
			}

			Root.VFB.Invalidate();
		}

		/// <summary>
		/// The designer does not wire this handler or the stroke, glow and shadow spinner handlers.
		/// They are attached only by UpdatePanel, so they have no effect until it has run once. The
		/// dependent controls follow Checked, which is also true when the state is Indeterminate.
		/// </summary>
		private void chkStroke_CheckedChanged(object sender, EventArgs e)
		{
			spnStrokeOpacity.Enabled =
			spnStrokeWidth.Enabled =
			pnlStrokeColor.Enabled =
				chkStroke.Checked;

			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.StrokeEnabled = chkStroke.Checked;
			}

			Root.VFB.Invalidate();
		}

		private void spnStrokeWidth_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.StrokeWidth = spnStrokeWidth.IntValue;
			}

			Root.VFB.Invalidate();
		}

		private void pnlStrokeColor_Click(object sender, EventArgs e)
		{
			Color curColor = pnlStrokeColor.BackColor;

			if (Helpers.PickColor(ref curColor, Point.Empty, "Select Stroke Color"))
			{
				pnlStrokeColor.BackColor = curColor;

				foreach (DataGridViewRow row in layersGV.SelectedRows)
				{
					StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
					l.StrokeColor = curColor;
				}

				Root.VFB.Invalidate();
			}
		}

		private void spnStrokeOpacity_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.StrokeOpacity = (int)spnStrokeOpacity.Value;
			}

			Root.VFB.Invalidate();
		}

		private void chkGlow_CheckedChanged(object sender, EventArgs e)
		{
			spnGlowOpacity.Enabled =
			spnGlowWidth.Enabled =
			pnlGlowColor.Enabled =
				chkGlow.Checked;

			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.GlowEnabled = chkGlow.Checked;
			}

			Root.VFB.Invalidate();
		}

		private void spnGlowWidth_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.GlowWidth = (int)spnGlowWidth.Value;
			}

			Root.VFB.Invalidate();
		}

		private void pnlGlowColor_Click(object sender, EventArgs e)
		{
			Color curColor = pnlGlowColor.BackColor;

			if (Helpers.PickColor(ref curColor, Point.Empty, "Select Glow Color"))
			{
				pnlGlowColor.BackColor = curColor;

				foreach (DataGridViewRow row in layersGV.SelectedRows)
				{
					StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
					l.GlowColor = curColor;
				}

				Root.VFB.Invalidate();
			}
		}

		private void spnGlowOpacity_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.GlowOpacity = (int)spnGlowOpacity.Value;
			}

			Root.VFB.Invalidate();
		}

		private void chkShadow_CheckedChanged(object sender, EventArgs e)
		{
			spnShadowOpacity.Enabled =
			spnShadowDistance.Enabled =
			pnlShadowColor.Enabled =
			spnShadowAngle.Enabled =
				chkShadow.Checked;

			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.DropEnabled = chkShadow.Checked;
			}

			Root.VFB.Invalidate();
		}

		private void spnShadowDistance_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.DropDistance = (int)spnShadowDistance.Value;
			}

			Root.VFB.Invalidate();
		}

		/// <summary>
		/// Stored as DropDirection. The designer's range for this spinner is -9999 to 9999.
		/// </summary>
		private void spnShadowAngle_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.DropDirection = (int)spnShadowAngle.Value;
			}

			Root.VFB.Invalidate();
		}

		private void pnlShadowColor_Click(object sender, EventArgs e)
		{
			Color curColor = pnlShadowColor.BackColor;

			if (Helpers.PickColor(ref curColor, Point.Empty, "Select Shadow Color"))
			{
				pnlShadowColor.BackColor = curColor;

				foreach (DataGridViewRow row in layersGV.SelectedRows)
				{
					StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
					l.DropColor = curColor;
				}

				Root.VFB.Invalidate();
			}
		}

		private void spnShadowOpacity_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in layersGV.SelectedRows)
			{
				StamperTextLayer l = Layers[row.Index] as StamperTextLayer;
				l.DropOpacity = (int)spnShadowOpacity.Value;
			}

			Root.VFB.Invalidate();
		}

		/// <summary>
		/// Needs at least one selected row, since it reads SelectedRows[0]. The handlers are
		/// detached first because each assignment below would otherwise push the first layer's
		/// value into every selected layer. For example, with sizes 16 and 24 selected, setting
		/// spnSize to 16 would overwrite the 24. Removing with -= before += also keeps each handler
		/// subscribed once, however often this runs.
		/// </summary>
		internal void UpdatePanel()
		{
			tbText.TextChanged -= new EventHandler(tbText_TextChanged);
			cmbFonts.SelectedIndexChanged -= new EventHandler(cmbFonts_SelectedIndexChanged);
			spnSize.ValueChanged -= new EventHandler(spnSize_ValueChanged);
			spnOpacity.ValueChanged -= new EventHandler(spnOpacity_ValueChanged);
			chkStroke.CheckedChanged -= new EventHandler(chkStroke_CheckedChanged);
			spnStrokeWidth.ValueChanged -= new EventHandler(spnStrokeWidth_ValueChanged);
			spnStrokeOpacity.ValueChanged -= new EventHandler(spnStrokeOpacity_ValueChanged);
			chkGlow.CheckedChanged -= new EventHandler(chkGlow_CheckedChanged);
			spnGlowWidth.ValueChanged -= new EventHandler(spnGlowWidth_ValueChanged);
			spnGlowOpacity.ValueChanged -= new EventHandler(spnGlowOpacity_ValueChanged);
			chkShadow.CheckedChanged -= new EventHandler(chkShadow_CheckedChanged);
			spnShadowDistance.ValueChanged -= new EventHandler(spnShadowDistance_ValueChanged);
			spnShadowOpacity.ValueChanged -= new EventHandler(spnShadowOpacity_ValueChanged);
			spnShadowAngle.ValueChanged -= new EventHandler(spnShadowAngle_ValueChanged);

			StamperTextLayer selLayer = Layers[layersGV.SelectedRows[0].Index] as StamperTextLayer;

			tbText.Text = selLayer.Text;
			cmbFonts.SelectedItem = selLayer.Family;
			chkBold.Checked = selLayer.Bold;
			chkItalic.Checked = selLayer.Italic;
			chkUnderline.Checked = selLayer.Underline;
			pnlColor.BackColor = selLayer.ForeColor;
			spnSize.FloatValue = selLayer.Size;
			spnOpacity.Value = selLayer.Opacity;
			chkStroke.Checked = selLayer.StrokeEnabled;
			spnStrokeWidth.Value = selLayer.StrokeWidth;
			pnlStrokeColor.BackColor = selLayer.StrokeColor;
			spnStrokeOpacity.Value = selLayer.StrokeOpacity;
			chkGlow.Checked = selLayer.GlowEnabled;
			spnGlowWidth.Value = selLayer.GlowWidth;
			pnlGlowColor.BackColor = selLayer.GlowColor;
			spnGlowOpacity.Value = selLayer.GlowOpacity;
			chkShadow.Checked = selLayer.DropEnabled;
			spnShadowDistance.Value = selLayer.DropDistance;
			pnlShadowColor.BackColor = selLayer.DropColor;
			spnShadowOpacity.Value = selLayer.DropOpacity;
			spnShadowAngle.Value = selLayer.DropDirection;

			// Each later layer is compared with the control's current value, which an earlier pass
			// may already have blanked. For example, with texts "A", "B", "A", the second layer
			// clears tbText, and the third ("A" vs "") clears it again, so it stays blank.
			// Transparent marks a mixed colour, Indeterminate a mixed toggle, and Clear a mixed
			// number. A mixed Bold, Italic or Underline shows unchecked.
			for (int i = 1; i < layersGV.SelectedRows.Count; i++)
			{
				StamperTextLayer layer = Layers[layersGV.SelectedRows[i].Index] as StamperTextLayer;

				if (layer.Text != tbText.Text) tbText.Clear();
				// SelectedItem may be null here, either because an earlier pass set -1 or because
				// the first layer's family was not in the list.
				if (cmbFonts.SelectedItem != null && layer.Family != cmbFonts.SelectedItem.ToString()) cmbFonts.SelectedIndex = -1;
				if (layer.Bold != chkBold.Checked) chkBold.Checked = false;
				if (layer.Italic != chkItalic.Checked) chkItalic.Checked = false;
				if (layer.Underline != chkUnderline.Checked) chkUnderline.Checked = false;
				if (layer.ForeColor != pnlColor.BackColor) pnlColor.BackColor = Color.Transparent;
				if (layer.Size != spnSize.FloatValue) spnSize.Clear();
				if (layer.Opacity != spnOpacity.IntValue) spnOpacity.Clear();
				if (layer.StrokeEnabled != chkStroke.Checked) chkStroke.CheckState = CheckState.Indeterminate;
				if (layer.StrokeWidth != spnStrokeWidth.IntValue) spnStrokeWidth.Clear();
				if (layer.StrokeColor != pnlStrokeColor.BackColor) pnlStrokeColor.BackColor = Color.Transparent;
				if (layer.StrokeOpacity != spnStrokeOpacity.IntValue) spnStrokeOpacity.Clear();
				if (layer.GlowEnabled != chkGlow.Checked) chkGlow.CheckState = CheckState.Indeterminate;
				if (layer.GlowWidth != spnGlowWidth.IntValue) spnGlowWidth.Clear();
				if (layer.GlowColor != pnlGlowColor.BackColor) pnlGlowColor.BackColor = Color.Transparent;
				if (layer.GlowOpacity != spnGlowOpacity.IntValue) spnGlowOpacity.Clear();
				if (layer.DropEnabled != chkShadow.Checked) chkShadow.CheckState = CheckState.Indeterminate;
				if (layer.DropDistance != spnShadowDistance.IntValue) spnShadowDistance.Clear();
				if (layer.DropColor != pnlShadowColor.BackColor) pnlShadowColor.BackColor = Color.Transparent;
				if (layer.DropOpacity != spnShadowOpacity.IntValue) spnShadowOpacity.Clear();
				if (layer.DropDirection != spnShadowAngle.IntValue) spnShadowAngle.Clear();
			}

			// Checked is true for Indeterminate, so a mixed toggle leaves its controls enabled.
			spnStrokeOpacity.Enabled =
			spnStrokeWidth.Enabled =
			pnlStrokeColor.Enabled =
				chkStroke.Checked;
			spnGlowOpacity.Enabled =
			spnGlowWidth.Enabled =
			pnlGlowColor.Enabled =
				chkGlow.Checked;
			spnShadowOpacity.Enabled =
			spnShadowDistance.Enabled =
			pnlShadowColor.Enabled =
			spnShadowAngle.Enabled =
				chkShadow.Checked;

			// A new EventHandler for the same method and target compares equal, so the -= calls
			// above removed exactly these subscriptions.
			tbText.TextChanged += new EventHandler(tbText_TextChanged);
			cmbFonts.SelectedIndexChanged += new EventHandler(cmbFonts_SelectedIndexChanged);
			spnSize.ValueChanged += new EventHandler(spnSize_ValueChanged);
			spnOpacity.ValueChanged += new EventHandler(spnOpacity_ValueChanged);
			chkStroke.CheckedChanged += new EventHandler(chkStroke_CheckedChanged);
			spnStrokeWidth.ValueChanged += new EventHandler(spnStrokeWidth_ValueChanged);
			spnStrokeOpacity.ValueChanged += new EventHandler(spnStrokeOpacity_ValueChanged);
			chkGlow.CheckedChanged += new EventHandler(chkGlow_CheckedChanged);
			spnGlowWidth.ValueChanged += new EventHandler(spnGlowWidth_ValueChanged);
			spnGlowOpacity.ValueChanged += new EventHandler(spnGlowOpacity_ValueChanged);
			chkShadow.CheckedChanged += new EventHandler(chkShadow_CheckedChanged);
			spnShadowDistance.ValueChanged += new EventHandler(spnShadowDistance_ValueChanged);
			spnShadowOpacity.ValueChanged += new EventHandler(spnShadowOpacity_ValueChanged);
			spnShadowAngle.ValueChanged += new EventHandler(spnShadowAngle_ValueChanged);
		}

		/// <summary>
		/// Opens the variable menu at the cursor's screen position.
		/// </summary>
		private void btnVariable_Click(object sender, EventArgs e)
		{
			cmsVariable.Show(Control.MousePosition);
		}

		/// <summary>
		/// Paste replaces any selected text at the caret. For example, the Frame item inserts
		/// "{Frame}".
		/// </summary>
		private void systemToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			tbText.Paste("{" + (e.ClickedItem.Tag as string) + "}");
		}

		private void imageToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			tbText.Paste("{" + (e.ClickedItem.Tag as string) + "}");
		}

		/// <summary>
		/// A name already in the recent list keeps its position and is not moved to the front. The
		/// reset to index 0 happens with the handler detached, so it does not paste item 0.
		/// </summary>
		private void cmbParamNames_SelectedIndexChanged(object sender, EventArgs e)
		{
			string text = cmbParamNames.SelectedItem as string;

			if (text == divider)
				return;

			if (!RecentlyUsedVars.Contains(text))
				RecentlyUsedVars.Insert(0, text);

			tbText.Paste("{" + text + "}");
			cmsVariable.Close();

			cmbParamNames.SelectedIndexChanged -= new EventHandler(cmbParamNames_SelectedIndexChanged);
			cmbParamNames.SelectedIndex = 0;
			cmbParamNames.SelectedIndexChanged += new EventHandler(cmbParamNames_SelectedIndexChanged);
		}

		/// <summary>
		/// The dialog's result is not checked; any non-empty text left in form.tb is inserted as
		/// "{%text}".
		/// </summary>
		private void maxScriptToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (MAXScriptExpressionForm form = new MAXScriptExpressionForm())
			{
				form.ShowDialog();

				if (!string.IsNullOrEmpty(form.tb.Text))
					tbText.Paste("{%" + form.tb.Text + "}");
			}
		}

		/// <summary>
		/// Rebuilt on every opening. Recent names that the current renderer still lists come first
		/// in recency order, followed by the divider and then every property name. For example,
		/// recent [B, A] with renderer properties A and C gives A, divider, A, C. The divider
		/// appears only when at least one recent name survives.
		/// </summary>
		private void rendererToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			cmbParamNames.Items.Clear();

			List<string> recentlyUsedAvailable = new List<string>(RecentlyUsedVars.Count);

			if (Root.VFB.StampingInfo.Image != null)
			{
				for (int i = 0; i < RecentlyUsedVars.Count; ++i)
				{
					string prop = RecentlyUsedVars[i];

					if (Root.VFB.StampingInfo.Image.Renderer.Properties.Contains(prop))
						recentlyUsedAvailable.Add(prop);
				}
			}

			if (recentlyUsedAvailable.Count > 0)
			{
				cmbParamNames.Items.AddRange(recentlyUsedAvailable.ToArray());
				cmbParamNames.Items.Add(divider);
			}

			if (Root.VFB.StampingInfo.Image != null)
			{
				cmbParamNames.Items.AddRange(Root.VFB.StampingInfo.Image.Renderer.PropertyNames);
			}
		}

		/// <summary>
		/// Index 2 is the Renderer item, by the order of the designer's AddRange. It shows the
		/// renderer's name and is hidden when there is no image or the name is empty.
		/// </summary>
		private void cmsVariable_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			cmsVariable.Items[2].Text = Root.VFB.StampingInfo.Image == null ? string.Empty : Root.VFB.StampingInfo.Image.RendererName;
			cmsVariable.Items[2].Visible = cmsVariable.Items[2].Text != string.Empty;
		}

		/// <summary>
		/// Replaces the default key handling with a wrap-around search for the next item starting
		/// with the pressed key. Casting KeyCode to char yields the letter for A to Z. The search
		/// starts after the current item and skips items equal to it. For example, with [Alpha,
		/// Apex, Beta] and Apex selected, pressing A checks Beta, then Alpha, and picks Alpha. The
		/// selection changes with the handler detached, so nothing is pasted until the user commits
		/// a choice.
		/// </summary>
		private void cmbParamNames_KeyDown(object sender, KeyEventArgs e)
		{
			e.SuppressKeyPress = true;

			string s = ((char)e.KeyCode).ToString();
			string cur = cmbParamNames.SelectedItem as string;

			for (int n = 0, i = cmbParamNames.SelectedIndex + 1; n < cmbParamNames.Items.Count; ++n, ++i)
			{
				if (i >= cmbParamNames.Items.Count)
					i = 0;

				string param = cmbParamNames.Items[i].ToString();

				if (param.StartsWith(s, StringComparison.OrdinalIgnoreCase) && param != cur)
				{
					cmbParamNames.SelectedIndexChanged -= new EventHandler(cmbParamNames_SelectedIndexChanged);
					cmbParamNames.SelectedItem = param;
					cmbParamNames.SelectedIndexChanged += new EventHandler(cmbParamNames_SelectedIndexChanged);
					return;
				}
			}
		}

		/// <summary>
		/// components owns cmsVariable, which was created with that container, so the context menu
		/// is disposed here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Builds the layout with positions and sizes passed through Dpi.Scale, but the menu item
		/// sizes are not scaled. Only the text, font, size, opacity, colour swatch, style-button
		/// and menu handlers are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labSize = new System.Windows.Forms.Label();
			this.labOpacity = new System.Windows.Forms.Label();
			this.labColor = new System.Windows.Forms.Label();
			this.pnlColor = new System.Windows.Forms.Panel();
			this.labFont = new System.Windows.Forms.Label();
			this.labText = new System.Windows.Forms.Label();
			this.btnVariable = new System.Windows.Forms.Button();
			this.cmsVariable = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.systemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.machineNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cPUNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cPUSpeedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cPUCoresToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.oSVersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.oSPlatformToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.totalRAMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dsmaxVersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dsmaxVersionPreciseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.titleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sceneNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.frameNoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renderTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.rendererNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.widthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.heightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pixelAspectRatioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gammaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.startTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.endTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activeElementToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.rendererToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cmbParamNames = new System.Windows.Forms.ToolStripComboBox();
			this.maxScriptToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.labShadowAngle = new System.Windows.Forms.Label();
			this.pnlShadowColor = new System.Windows.Forms.Panel();
			this.labShadowColor = new System.Windows.Forms.Label();
			this.labShadowOpacity = new System.Windows.Forms.Label();
			this.labShadowDistance = new System.Windows.Forms.Label();
			this.chkShadow = new System.Windows.Forms.CheckBox();
			this.labGlowWidth = new System.Windows.Forms.Label();
			this.pnlGlowColor = new System.Windows.Forms.Panel();
			this.labTextLayerGlowColor = new System.Windows.Forms.Label();
			this.labGlowOpacity = new System.Windows.Forms.Label();
			this.chkGlow = new System.Windows.Forms.CheckBox();
			this.labStrokeWidth = new System.Windows.Forms.Label();
			this.pnlStrokeColor = new System.Windows.Forms.Panel();
			this.labTextLayerStrokeColor = new System.Windows.Forms.Label();
			this.labStrokeOpacity = new System.Windows.Forms.Label();
			this.chkStroke = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.spnShadowOpacity = new VFBPlus2.Controls.Spinner();
			this.spnShadowAngle = new VFBPlus2.Controls.Spinner();
			this.spnGlowWidth = new VFBPlus2.Controls.Spinner();
			this.spnGlowOpacity = new VFBPlus2.Controls.Spinner();
			this.spnStrokeOpacity = new VFBPlus2.Controls.Spinner();
			this.spnStrokeWidth = new VFBPlus2.Controls.Spinner();
			this.spnShadowDistance = new VFBPlus2.Controls.Spinner();
			this.chkUnderline = new VFBPlus2.Controls.CheckButton();
			this.spnSize = new VFBPlus2.Controls.Spinner();
			this.spnOpacity = new VFBPlus2.Controls.Spinner();
			this.chkItalic = new VFBPlus2.Controls.CheckButton();
			this.chkBold = new VFBPlus2.Controls.CheckButton();
			this.cmbFonts = new VFBPlus2.Controls.MaxComboBox();
			this.tbText = new VFBPlus2.Controls.MaxTextBox();
			this.cmsVariable.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.spnShadowOpacity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnShadowAngle)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnGlowWidth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnGlowOpacity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnStrokeOpacity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnStrokeWidth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnShadowDistance)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnOpacity)).BeginInit();
			this.SuspendLayout();
			// 
			// labSize
			// 
			this.labSize.AutoSize = true;
			this.labSize.Location = Dpi.Scale(new System.Drawing.Point(78, 60));
			this.labSize.Name = "labSize";
			this.labSize.Size = Dpi.Scale(new System.Drawing.Size(27, 13));
			this.labSize.TabIndex = 54;
			this.labSize.Text = "Size";
			// 
			// labOpacity
			// 
			this.labOpacity.AutoSize = true;
			this.labOpacity.Location = Dpi.Scale(new System.Drawing.Point(230, 60));
			this.labOpacity.Name = "labOpacity";
			this.labOpacity.Size = Dpi.Scale(new System.Drawing.Size(43, 13));
			this.labOpacity.TabIndex = 53;
			this.labOpacity.Text = "Opacity";
			// 
			// labColor
			// 
			this.labColor.AutoSize = true;
			this.labColor.Location = Dpi.Scale(new System.Drawing.Point(168, 60));
			this.labColor.Name = "labColor";
			this.labColor.Size = Dpi.Scale(new System.Drawing.Size(31, 13));
			this.labColor.TabIndex = 52;
			this.labColor.Text = "Color";
			// 
			// pnlColor
			// 
			this.pnlColor.BackColor = System.Drawing.Color.Black;
			this.pnlColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlColor.Location = Dpi.Scale(new System.Drawing.Point(205, 57));
			this.pnlColor.Name = "pnlColor";
			this.pnlColor.Size = Dpi.Scale(new System.Drawing.Size(20, 21));
			this.pnlColor.TabIndex = 50;
			this.pnlColor.Click += new System.EventHandler(this.pnlColor_Click);
			// 
			// labFont
			// 
			this.labFont.AutoSize = true;
			this.labFont.Location = Dpi.Scale(new System.Drawing.Point(6, 34));
			this.labFont.Name = "labFont";
			this.labFont.Size = Dpi.Scale(new System.Drawing.Size(28, 13));
			this.labFont.TabIndex = 45;
			this.labFont.Text = "Font";
			// 
			// labText
			// 
			this.labText.AutoSize = true;
			this.labText.Location = Dpi.Scale(new System.Drawing.Point(6, 8));
			this.labText.Name = "labText";
			this.labText.Size = Dpi.Scale(new System.Drawing.Size(28, 13));
			this.labText.TabIndex = 44;
			this.labText.Text = "Text";
			// 
			// btnVariable
			// 
			this.btnVariable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnVariable.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", Dpi.Scale(6.75F), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnVariable.Location = Dpi.Scale(new System.Drawing.Point(302, 5));
			this.btnVariable.Margin = new System.Windows.Forms.Padding(0);
			this.btnVariable.Name = "btnVariable";
			this.btnVariable.Size = Dpi.Scale(new System.Drawing.Size(20, 20));
			this.btnVariable.TabIndex = 86;
			this.btnVariable.Text = "%";
			this.btnVariable.UseVisualStyleBackColor = true;
			this.btnVariable.Click += new System.EventHandler(this.btnVariable_Click);
			// 
			// cmsVariable
			// 
			this.cmsVariable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.systemToolStripMenuItem,
				this.imageToolStripMenuItem,
				this.rendererToolStripMenuItem,
				this.maxScriptToolStripMenuItem});
			this.cmsVariable.Name = "cmsVariable";
			this.cmsVariable.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.cmsVariable.ShowImageMargin = false;
			this.cmsVariable.Size = Dpi.Scale(new System.Drawing.Size(164, 114));
			this.cmsVariable.Opening += new System.ComponentModel.CancelEventHandler(this.cmsVariable_Opening);
			// 
			// systemToolStripMenuItem
			// 
			this.systemToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.machineNameToolStripMenuItem,
				this.cPUNameToolStripMenuItem,
				this.cPUSpeedToolStripMenuItem,
				this.cPUCoresToolStripMenuItem,
				this.oSVersionToolStripMenuItem,
				this.oSPlatformToolStripMenuItem,
				this.totalRAMToolStripMenuItem,
				this.dsmaxVersionToolStripMenuItem,
				this.dsmaxVersionPreciseToolStripMenuItem});
			this.systemToolStripMenuItem.Name = "systemToolStripMenuItem";
			this.systemToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.systemToolStripMenuItem.Text = "System";
			this.systemToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.systemToolStripMenuItem_DropDownItemClicked);
			// 
			// machineNameToolStripMenuItem
			// 
			this.machineNameToolStripMenuItem.Name = "machineNameToolStripMenuItem";
			this.machineNameToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.machineNameToolStripMenuItem.Tag = "PCName";
			this.machineNameToolStripMenuItem.Text = "Computer Name";
			// 
			// cPUNameToolStripMenuItem
			// 
			this.cPUNameToolStripMenuItem.Name = "cPUNameToolStripMenuItem";
			this.cPUNameToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.cPUNameToolStripMenuItem.Tag = "CPUType";
			this.cPUNameToolStripMenuItem.Text = "CPU Type";
			// 
			// cPUSpeedToolStripMenuItem
			// 
			this.cPUSpeedToolStripMenuItem.Name = "cPUSpeedToolStripMenuItem";
			this.cPUSpeedToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.cPUSpeedToolStripMenuItem.Tag = "CPUSpeed";
			this.cPUSpeedToolStripMenuItem.Text = "CPU Speed";
			// 
			// cPUCoresToolStripMenuItem
			// 
			this.cPUCoresToolStripMenuItem.Name = "cPUCoresToolStripMenuItem";
			this.cPUCoresToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.cPUCoresToolStripMenuItem.Tag = "CPUNumCores";
			this.cPUCoresToolStripMenuItem.Text = "CPU Cores";
			// 
			// oSVersionToolStripMenuItem
			// 
			this.oSVersionToolStripMenuItem.Name = "oSVersionToolStripMenuItem";
			this.oSVersionToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.oSVersionToolStripMenuItem.Tag = "OSVersion";
			this.oSVersionToolStripMenuItem.Text = "OS Version";
			// 
			// oSPlatformToolStripMenuItem
			// 
			this.oSPlatformToolStripMenuItem.Name = "oSPlatformToolStripMenuItem";
			this.oSPlatformToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.oSPlatformToolStripMenuItem.Tag = "OSPlatform";
			this.oSPlatformToolStripMenuItem.Text = "OS Platform";
			// 
			// totalRAMToolStripMenuItem
			// 
			this.totalRAMToolStripMenuItem.Name = "totalRAMToolStripMenuItem";
			this.totalRAMToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.totalRAMToolStripMenuItem.Tag = "TotalRAM";
			this.totalRAMToolStripMenuItem.Text = "Total RAM";
			// 
			// dsmaxVersionToolStripMenuItem
			// 
			this.dsmaxVersionToolStripMenuItem.Name = "dsmaxVersionToolStripMenuItem";
			this.dsmaxVersionToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.dsmaxVersionToolStripMenuItem.Tag = "MaxRelease";
			this.dsmaxVersionToolStripMenuItem.Text = "3dsmax Release";
			// 
			// dsmaxVersionPreciseToolStripMenuItem
			// 
			this.dsmaxVersionPreciseToolStripMenuItem.Name = "dsmaxVersionPreciseToolStripMenuItem";
			this.dsmaxVersionPreciseToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.dsmaxVersionPreciseToolStripMenuItem.Tag = "MaxVersion";
			this.dsmaxVersionPreciseToolStripMenuItem.Text = "3dsmax Version";
			// 
			// imageToolStripMenuItem
			// 
			this.imageToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.imageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.titleToolStripMenuItem,
				this.sceneNameToolStripMenuItem,
				this.viewNameToolStripMenuItem,
				this.frameNoToolStripMenuItem,
				this.renderTimeToolStripMenuItem,
				this.rendererNameToolStripMenuItem,
				this.widthToolStripMenuItem,
				this.heightToolStripMenuItem,
				this.pixelAspectRatioToolStripMenuItem,
				this.gammaToolStripMenuItem,
				this.startTimeToolStripMenuItem,
				this.endTimeToolStripMenuItem,
				this.activeElementToolStripMenuItem});
			this.imageToolStripMenuItem.Name = "imageToolStripMenuItem";
			this.imageToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.imageToolStripMenuItem.Text = "Image";
			this.imageToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.imageToolStripMenuItem_DropDownItemClicked);
			// 
			// titleToolStripMenuItem
			// 
			this.titleToolStripMenuItem.Name = "titleToolStripMenuItem";
			this.titleToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.titleToolStripMenuItem.Tag = "Title";
			this.titleToolStripMenuItem.Text = "Title";
			// 
			// sceneNameToolStripMenuItem
			// 
			this.sceneNameToolStripMenuItem.Name = "sceneNameToolStripMenuItem";
			this.sceneNameToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.sceneNameToolStripMenuItem.Tag = "MaxFilename";
			this.sceneNameToolStripMenuItem.Text = "Scene name";
			// 
			// viewNameToolStripMenuItem
			// 
			this.viewNameToolStripMenuItem.Name = "viewNameToolStripMenuItem";
			this.viewNameToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.viewNameToolStripMenuItem.Tag = "View";
			this.viewNameToolStripMenuItem.Text = "View name";
			// 
			// frameNoToolStripMenuItem
			// 
			this.frameNoToolStripMenuItem.Name = "frameNoToolStripMenuItem";
			this.frameNoToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.frameNoToolStripMenuItem.Tag = "Frame";
			this.frameNoToolStripMenuItem.Text = "Frame no.";
			// 
			// renderTimeToolStripMenuItem
			// 
			this.renderTimeToolStripMenuItem.Name = "renderTimeToolStripMenuItem";
			this.renderTimeToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.renderTimeToolStripMenuItem.Tag = "RenderTimeString";
			this.renderTimeToolStripMenuItem.Text = "Render Time";
			// 
			// rendererNameToolStripMenuItem
			// 
			this.rendererNameToolStripMenuItem.Name = "rendererNameToolStripMenuItem";
			this.rendererNameToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.rendererNameToolStripMenuItem.Tag = "RendererName";
			this.rendererNameToolStripMenuItem.Text = "Renderer Name";
			// 
			// widthToolStripMenuItem
			// 
			this.widthToolStripMenuItem.Name = "widthToolStripMenuItem";
			this.widthToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.widthToolStripMenuItem.Tag = "Width";
			this.widthToolStripMenuItem.Text = "Width";
			// 
			// heightToolStripMenuItem
			// 
			this.heightToolStripMenuItem.Name = "heightToolStripMenuItem";
			this.heightToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.heightToolStripMenuItem.Tag = "Height";
			this.heightToolStripMenuItem.Text = "Height";
			// 
			// pixelAspectRatioToolStripMenuItem
			// 
			this.pixelAspectRatioToolStripMenuItem.Name = "pixelAspectRatioToolStripMenuItem";
			this.pixelAspectRatioToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.pixelAspectRatioToolStripMenuItem.Tag = "PixelAspect";
			this.pixelAspectRatioToolStripMenuItem.Text = "Pixel Aspect Ratio";
			// 
			// gammaToolStripMenuItem
			// 
			this.gammaToolStripMenuItem.Name = "gammaToolStripMenuItem";
			this.gammaToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.gammaToolStripMenuItem.Tag = "OriginalGamma";
			this.gammaToolStripMenuItem.Text = "Gamma";
			// 
			// startTimeToolStripMenuItem
			// 
			this.startTimeToolStripMenuItem.Name = "startTimeToolStripMenuItem";
			this.startTimeToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.startTimeToolStripMenuItem.Tag = "RenderStartTime";
			this.startTimeToolStripMenuItem.Text = "Start Time";
			// 
			// endTimeToolStripMenuItem
			// 
			this.endTimeToolStripMenuItem.Name = "endTimeToolStripMenuItem";
			this.endTimeToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.endTimeToolStripMenuItem.Tag = "RenderEndTime";
			this.endTimeToolStripMenuItem.Text = "End Time";
			// 
			// activeElementToolStripMenuItem
			// 
			this.activeElementToolStripMenuItem.Name = "activeElementToolStripMenuItem";
			this.activeElementToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
			this.activeElementToolStripMenuItem.Tag = "ActiveElement";
			this.activeElementToolStripMenuItem.Text = "Active Element";
			// 
			// rendererToolStripMenuItem
			// 
			this.rendererToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.rendererToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.cmbParamNames});
			this.rendererToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.rendererToolStripMenuItem.Name = "rendererToolStripMenuItem";
			this.rendererToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.rendererToolStripMenuItem.Text = "Renderer";
			this.rendererToolStripMenuItem.DropDownOpening += new System.EventHandler(this.rendererToolStripMenuItem_DropDownOpening);
			// 
			// cmbParamNames
			// 
			this.cmbParamNames.AutoSize = false;
			this.cmbParamNames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbParamNames.DropDownWidth = 350;
			this.cmbParamNames.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.cmbParamNames.Name = "cmbParamNames";
			this.cmbParamNames.Size = new System.Drawing.Size(161, 23);
			this.cmbParamNames.SelectedIndexChanged += new System.EventHandler(this.cmbParamNames_SelectedIndexChanged);
			this.cmbParamNames.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbParamNames_KeyDown);
			// 
			// maxScriptToolStripMenuItem
			// 
			this.maxScriptToolStripMenuItem.Name = "maxScriptToolStripMenuItem";
			this.maxScriptToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.maxScriptToolStripMenuItem.Text = "MAXScript Expression";
			this.maxScriptToolStripMenuItem.Click += new System.EventHandler(this.maxScriptToolStripMenuItem_Click);
			// 
			// labShadowAngle
			// 
			this.labShadowAngle.AutoSize = true;
			this.labShadowAngle.Location = Dpi.Scale(new System.Drawing.Point(82, 169));
			this.labShadowAngle.Name = "labShadowAngle";
			this.labShadowAngle.Size = Dpi.Scale(new System.Drawing.Size(34, 13));
			this.labShadowAngle.TabIndex = 102;
			this.labShadowAngle.Text = "Angle";
			// 
			// pnlShadowColor
			// 
			this.pnlShadowColor.BackColor = System.Drawing.Color.Black;
			this.pnlShadowColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlShadowColor.Enabled = false;
			this.pnlShadowColor.Location = Dpi.Scale(new System.Drawing.Point(205, 167));
			this.pnlShadowColor.Name = "pnlShadowColor";
			this.pnlShadowColor.Size = Dpi.Scale(new System.Drawing.Size(20, 20));
			this.pnlShadowColor.TabIndex = 100;
			this.pnlShadowColor.Click += new System.EventHandler(this.pnlShadowColor_Click);
			// 
			// labShadowColor
			// 
			this.labShadowColor.AutoSize = true;
			this.labShadowColor.Location = Dpi.Scale(new System.Drawing.Point(171, 169));
			this.labShadowColor.Name = "labShadowColor";
			this.labShadowColor.Size = Dpi.Scale(new System.Drawing.Size(31, 13));
			this.labShadowColor.TabIndex = 101;
			this.labShadowColor.Text = "Color";
			// 
			// labShadowOpacity
			// 
			this.labShadowOpacity.AutoSize = true;
			this.labShadowOpacity.Location = Dpi.Scale(new System.Drawing.Point(231, 169));
			this.labShadowOpacity.Name = "labShadowOpacity";
			this.labShadowOpacity.Size = Dpi.Scale(new System.Drawing.Size(43, 13));
			this.labShadowOpacity.TabIndex = 99;
			this.labShadowOpacity.Text = "Opacity";
			// 
			// labShadowDistance
			// 
			this.labShadowDistance.AutoSize = true;
			this.labShadowDistance.Location = Dpi.Scale(new System.Drawing.Point(82, 193));
			this.labShadowDistance.Name = "labShadowDistance";
			this.labShadowDistance.Size = Dpi.Scale(new System.Drawing.Size(35, 13));
			this.labShadowDistance.TabIndex = 98;
			this.labShadowDistance.Text = "Offset";
			// 
			// chkShadow
			// 
			this.chkShadow.Location = Dpi.Scale(new System.Drawing.Point(8, 162));
			this.chkShadow.Name = "chkShadow";
			this.chkShadow.Size = Dpi.Scale(new System.Drawing.Size(65, 33));
			this.chkShadow.TabIndex = 97;
			this.chkShadow.Text = "Drop Shadow";
			this.chkShadow.UseVisualStyleBackColor = true;
			// 
			// labGlowWidth
			// 
			this.labGlowWidth.AutoSize = true;
			this.labGlowWidth.Location = Dpi.Scale(new System.Drawing.Point(82, 137));
			this.labGlowWidth.Name = "labGlowWidth";
			this.labGlowWidth.Size = Dpi.Scale(new System.Drawing.Size(35, 13));
			this.labGlowWidth.TabIndex = 96;
			this.labGlowWidth.Text = "Width";
			// 
			// pnlGlowColor
			// 
			this.pnlGlowColor.BackColor = System.Drawing.Color.Black;
			this.pnlGlowColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlGlowColor.Enabled = false;
			this.pnlGlowColor.Location = Dpi.Scale(new System.Drawing.Point(205, 135));
			this.pnlGlowColor.Name = "pnlGlowColor";
			this.pnlGlowColor.Size = Dpi.Scale(new System.Drawing.Size(20, 20));
			this.pnlGlowColor.TabIndex = 92;
			this.pnlGlowColor.Click += new System.EventHandler(this.pnlGlowColor_Click);
			// 
			// labTextLayerGlowColor
			// 
			this.labTextLayerGlowColor.AutoSize = true;
			this.labTextLayerGlowColor.Location = Dpi.Scale(new System.Drawing.Point(171, 137));
			this.labTextLayerGlowColor.Name = "labTextLayerGlowColor";
			this.labTextLayerGlowColor.Size = Dpi.Scale(new System.Drawing.Size(31, 13));
			this.labTextLayerGlowColor.TabIndex = 95;
			this.labTextLayerGlowColor.Text = "Color";
			// 
			// labGlowOpacity
			// 
			this.labGlowOpacity.AutoSize = true;
			this.labGlowOpacity.Location = Dpi.Scale(new System.Drawing.Point(231, 137));
			this.labGlowOpacity.Name = "labGlowOpacity";
			this.labGlowOpacity.Size = Dpi.Scale(new System.Drawing.Size(43, 13));
			this.labGlowOpacity.TabIndex = 94;
			this.labGlowOpacity.Text = "Opacity";
			// 
			// chkGlow
			// 
			this.chkGlow.AutoSize = true;
			this.chkGlow.Location = Dpi.Scale(new System.Drawing.Point(8, 136));
			this.chkGlow.Name = "chkGlow";
			this.chkGlow.Size = Dpi.Scale(new System.Drawing.Size(50, 17));
			this.chkGlow.TabIndex = 93;
			this.chkGlow.Text = "Glow";
			this.chkGlow.UseVisualStyleBackColor = true;
			// 
			// labStrokeWidth
			// 
			this.labStrokeWidth.AutoSize = true;
			this.labStrokeWidth.Location = Dpi.Scale(new System.Drawing.Point(82, 105));
			this.labStrokeWidth.Name = "labStrokeWidth";
			this.labStrokeWidth.Size = Dpi.Scale(new System.Drawing.Size(35, 13));
			this.labStrokeWidth.TabIndex = 91;
			this.labStrokeWidth.Text = "Width";
			// 
			// pnlStrokeColor
			// 
			this.pnlStrokeColor.BackColor = System.Drawing.Color.Black;
			this.pnlStrokeColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlStrokeColor.Enabled = false;
			this.pnlStrokeColor.Location = Dpi.Scale(new System.Drawing.Point(205, 103));
			this.pnlStrokeColor.Name = "pnlStrokeColor";
			this.pnlStrokeColor.Size = Dpi.Scale(new System.Drawing.Size(20, 20));
			this.pnlStrokeColor.TabIndex = 87;
			this.pnlStrokeColor.Click += new System.EventHandler(this.pnlStrokeColor_Click);
			// 
			// labTextLayerStrokeColor
			// 
			this.labTextLayerStrokeColor.AutoSize = true;
			this.labTextLayerStrokeColor.Location = Dpi.Scale(new System.Drawing.Point(171, 105));
			this.labTextLayerStrokeColor.Name = "labTextLayerStrokeColor";
			this.labTextLayerStrokeColor.Size = Dpi.Scale(new System.Drawing.Size(31, 13));
			this.labTextLayerStrokeColor.TabIndex = 90;
			this.labTextLayerStrokeColor.Text = "Color";
			// 
			// labStrokeOpacity
			// 
			this.labStrokeOpacity.AutoSize = true;
			this.labStrokeOpacity.Location = Dpi.Scale(new System.Drawing.Point(231, 105));
			this.labStrokeOpacity.Name = "labStrokeOpacity";
			this.labStrokeOpacity.Size = Dpi.Scale(new System.Drawing.Size(43, 13));
			this.labStrokeOpacity.TabIndex = 89;
			this.labStrokeOpacity.Text = "Opacity";
			// 
			// chkStroke
			// 
			this.chkStroke.AutoSize = true;
			this.chkStroke.Location = Dpi.Scale(new System.Drawing.Point(8, 104));
			this.chkStroke.Name = "chkStroke";
			this.chkStroke.Size = Dpi.Scale(new System.Drawing.Size(57, 17));
			this.chkStroke.TabIndex = 88;
			this.chkStroke.Text = "Stroke";
			this.chkStroke.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = Dpi.Scale(new System.Drawing.Point(7, 81));
			this.label1.Name = "label1";
			this.label1.Size = Dpi.Scale(new System.Drawing.Size(69, 17));
			this.label1.TabIndex = 110;
			this.label1.Text = "Text Effects";
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.SystemColors.ControlText;
			this.panel1.Location = Dpi.Scale(new System.Drawing.Point(7, 96));
			this.panel1.Name = "panel1";
			this.panel1.Size = Dpi.Scale(new System.Drawing.Size(318, 2));
			this.panel1.TabIndex = 111;
			// 
			// spnShadowOpacity
			// 
			this.spnShadowOpacity.DecimalPlaces = 2;
			this.spnShadowOpacity.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnShadowOpacity.FloatValue = 100F;
			this.spnShadowOpacity.Increment = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnShadowOpacity.IntValue = 100;
			this.spnShadowOpacity.Location = Dpi.Scale(new System.Drawing.Point(279, 169));
			this.spnShadowOpacity.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
			this.spnShadowOpacity.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnShadowOpacity.Name = "spnShadowOpacity";
			this.spnShadowOpacity.Size = Dpi.Scale(new System.Drawing.Size(45, 16));
			this.spnShadowOpacity.TabIndex = 109;
			this.spnShadowOpacity.Value = new decimal(new int[] { 100, 0, 0, 0 });
			// 
			// spnShadowAngle
			// 
			this.spnShadowAngle.DecimalPlaces = 2;
			this.spnShadowAngle.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnShadowAngle.FloatValue = 0F;
			this.spnShadowAngle.Increment = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnShadowAngle.IntValue = 0;
			this.spnShadowAngle.Location = Dpi.Scale(new System.Drawing.Point(120, 169));
			this.spnShadowAngle.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
			this.spnShadowAngle.Minimum = new decimal(new int[] { 9999, 0, 0, -2147483648 });
			this.spnShadowAngle.Name = "spnShadowAngle";
			this.spnShadowAngle.Size = Dpi.Scale(new System.Drawing.Size(45, 16));
			this.spnShadowAngle.TabIndex = 108;
			this.spnShadowAngle.Value = new decimal(new int[] { 0, 0, 0, 0 });
			// 
			// spnGlowWidth
			// 
			this.spnGlowWidth.DecimalPlaces = 2;
			this.spnGlowWidth.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnGlowWidth.FloatValue = 24F;
			this.spnGlowWidth.Increment = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnGlowWidth.IntValue = 24;
			this.spnGlowWidth.Location = Dpi.Scale(new System.Drawing.Point(120, 137));
			this.spnGlowWidth.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
			this.spnGlowWidth.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnGlowWidth.Name = "spnGlowWidth";
			this.spnGlowWidth.Size = Dpi.Scale(new System.Drawing.Size(45, 16));
			this.spnGlowWidth.TabIndex = 106;
			this.spnGlowWidth.Value = new decimal(new int[] { 24, 0, 0, 0 });
			// 
			// spnGlowOpacity
			// 
			this.spnGlowOpacity.DecimalPlaces = 2;
			this.spnGlowOpacity.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnGlowOpacity.FloatValue = 100F;
			this.spnGlowOpacity.Increment = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnGlowOpacity.IntValue = 100;
			this.spnGlowOpacity.Location = Dpi.Scale(new System.Drawing.Point(279, 137));
			this.spnGlowOpacity.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
			this.spnGlowOpacity.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnGlowOpacity.Name = "spnGlowOpacity";
			this.spnGlowOpacity.Size = Dpi.Scale(new System.Drawing.Size(45, 16));
			this.spnGlowOpacity.TabIndex = 105;
			this.spnGlowOpacity.Value = new decimal(new int[] { 100, 0, 0, 0 });
			// 
			// spnStrokeOpacity
			// 
			this.spnStrokeOpacity.DecimalPlaces = 2;
			this.spnStrokeOpacity.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnStrokeOpacity.FloatValue = 100F;
			this.spnStrokeOpacity.Increment = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnStrokeOpacity.IntValue = 100;
			this.spnStrokeOpacity.Location = Dpi.Scale(new System.Drawing.Point(279, 105));
			this.spnStrokeOpacity.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
			this.spnStrokeOpacity.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnStrokeOpacity.Name = "spnStrokeOpacity";
			this.spnStrokeOpacity.Size = Dpi.Scale(new System.Drawing.Size(45, 16));
			this.spnStrokeOpacity.TabIndex = 104;
			this.spnStrokeOpacity.Value = new decimal(new int[] { 100, 0, 0, 0 });
			// 
			// spnStrokeWidth
			// 
			this.spnStrokeWidth.DecimalPlaces = 2;
			this.spnStrokeWidth.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnStrokeWidth.FloatValue = 3F;
			this.spnStrokeWidth.Increment = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnStrokeWidth.IntValue = 3;
			this.spnStrokeWidth.Location = Dpi.Scale(new System.Drawing.Point(120, 105));
			this.spnStrokeWidth.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
			this.spnStrokeWidth.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnStrokeWidth.Name = "spnStrokeWidth";
			this.spnStrokeWidth.Size = Dpi.Scale(new System.Drawing.Size(45, 16));
			this.spnStrokeWidth.TabIndex = 103;
			this.spnStrokeWidth.Value = new decimal(new int[] { 3, 0, 0, 0 });
			// 
			// spnShadowDistance
			// 
			this.spnShadowDistance.DecimalPlaces = 2;
			this.spnShadowDistance.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnShadowDistance.FloatValue = 100F;
			this.spnShadowDistance.Increment = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnShadowDistance.IntValue = 100;
			this.spnShadowDistance.Location = Dpi.Scale(new System.Drawing.Point(120, 193));
			this.spnShadowDistance.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
			this.spnShadowDistance.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnShadowDistance.Name = "spnShadowDistance";
			this.spnShadowDistance.Size = Dpi.Scale(new System.Drawing.Size(45, 16));
			this.spnShadowDistance.TabIndex = 107;
			this.spnShadowDistance.Value = new decimal(new int[] { 100, 0, 0, 0 });
			// 
			// chkUnderline
			// 
			this.chkUnderline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkUnderline.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkUnderline.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.chkUnderline.FlatAppearance.BorderSize = 0;
			this.chkUnderline.FrameOnMouseOverOnly = true;
			this.chkUnderline.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkUnderline.Font = new System.Drawing.Font("Microsoft Sans Serif", Dpi.Scale(8.25F), System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkUnderline.Location = Dpi.Scale(new System.Drawing.Point(301, 31));
			this.chkUnderline.Margin = new System.Windows.Forms.Padding(0);
			this.chkUnderline.Name = "chkUnderline";
			this.chkUnderline.Size = Dpi.Scale(new System.Drawing.Size(21, 21));
			this.chkUnderline.TabIndex = 49;
			this.chkUnderline.Text = "U";
			this.chkUnderline.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkUnderline.UseVisualStyleBackColor = true;
			this.chkUnderline.Click += new System.EventHandler(this.chkUnderline_Click);
			// 
			// spnSize
			// 
			this.spnSize.DecimalPlaces = 1;
			this.spnSize.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnSize.FloatValue = 16F;
			this.spnSize.Increment = new decimal(new int[] { 5, 0, 0, 65536 });
			this.spnSize.IntValue = 16;
			this.spnSize.Location = Dpi.Scale(new System.Drawing.Point(111, 60));
			this.spnSize.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
			this.spnSize.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnSize.Name = "spnSize";
			this.spnSize.Size = Dpi.Scale(new System.Drawing.Size(52, 16));
			this.spnSize.TabIndex = 78;
			this.spnSize.Value = new decimal(new int[] { 16, 0, 0, 0 });
			this.spnSize.ValueChanged += new System.EventHandler(this.spnSize_ValueChanged);
			// 
			// spnOpacity
			// 
			this.spnOpacity.DecimalPlaces = 2;
			this.spnOpacity.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnOpacity.FloatValue = 100F;
			this.spnOpacity.Increment = new decimal(new int[] { 1, 0, 0, 0 });
			this.spnOpacity.IntValue = 100;
			this.spnOpacity.Location = Dpi.Scale(new System.Drawing.Point(279, 60));
			this.spnOpacity.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
			this.spnOpacity.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
			this.spnOpacity.Name = "spnOpacity";
			this.spnOpacity.Size = Dpi.Scale(new System.Drawing.Size(45, 16));
			this.spnOpacity.TabIndex = 77;
			this.spnOpacity.Value = new decimal(new int[] { 100, 0, 0, 0 });
			this.spnOpacity.ValueChanged += new System.EventHandler(this.spnOpacity_ValueChanged);
			// 
			// chkItalic
			// 
			this.chkItalic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkItalic.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkItalic.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.chkItalic.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkItalic.FlatAppearance.BorderSize = 0;
			this.chkItalic.FrameOnMouseOverOnly = true;
			this.chkItalic.Font = new System.Drawing.Font("Microsoft Sans Serif", Dpi.Scale(8.25F), System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkItalic.Location = Dpi.Scale(new System.Drawing.Point(280, 31));
			this.chkItalic.Margin = new System.Windows.Forms.Padding(0);
			this.chkItalic.Name = "chkItalic";
			this.chkItalic.Size = Dpi.Scale(new System.Drawing.Size(21, 21));
			this.chkItalic.TabIndex = 48;
			this.chkItalic.Text = "i ";
			this.chkItalic.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkItalic.UseVisualStyleBackColor = true;
			this.chkItalic.Click += new System.EventHandler(this.chkItalic_Click);
			// 
			// chkBold
			// 
			this.chkBold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkBold.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkBold.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.chkBold.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkBold.FlatAppearance.BorderSize = 0;
			this.chkBold.FrameOnMouseOverOnly = true;
			this.chkBold.Font = new System.Drawing.Font("Microsoft Sans Serif", Dpi.Scale(8.25F), System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkBold.Location = Dpi.Scale(new System.Drawing.Point(259, 31));
			this.chkBold.Margin = new System.Windows.Forms.Padding(0);
			this.chkBold.Name = "chkBold";
			this.chkBold.Size = Dpi.Scale(new System.Drawing.Size(21, 21));
			this.chkBold.TabIndex = 47;
			this.chkBold.Text = "B";
			this.chkBold.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkBold.UseVisualStyleBackColor = true;
			this.chkBold.Click += new System.EventHandler(this.chkBold_Click);
			// 
			// cmbFonts
			// 
			this.cmbFonts.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbFonts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFonts.FormattingEnabled = true;
			this.cmbFonts.Location = Dpi.Scale(new System.Drawing.Point(40, 31));
			this.cmbFonts.Name = "cmbFonts";
			this.cmbFonts.Size = Dpi.Scale(new System.Drawing.Size(216, 21));
			this.cmbFonts.TabIndex = 46;
			this.cmbFonts.SelectedIndexChanged += new System.EventHandler(this.cmbFonts_SelectedIndexChanged);
			// 
			// tbText
			// 
			this.tbText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbText.Location = Dpi.Scale(new System.Drawing.Point(40, 5));
			this.tbText.Margin = new System.Windows.Forms.Padding(0);
			this.tbText.Name = "tbText";
			this.tbText.Size = Dpi.Scale(new System.Drawing.Size(261, 20));
			this.tbText.TabIndex = 43;
			this.tbText.TextChanged += new System.EventHandler(this.tbText_TextChanged);
			// 
			// TextLayerPanel
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.spnShadowOpacity);
			this.Controls.Add(this.spnShadowAngle);
			this.Controls.Add(this.spnGlowWidth);
			this.Controls.Add(this.spnGlowOpacity);
			this.Controls.Add(this.spnStrokeOpacity);
			this.Controls.Add(this.spnStrokeWidth);
			this.Controls.Add(this.spnShadowDistance);
			this.Controls.Add(this.labShadowAngle);
			this.Controls.Add(this.pnlShadowColor);
			this.Controls.Add(this.chkShadow);
			this.Controls.Add(this.labShadowOpacity);
			this.Controls.Add(this.labShadowColor);
			this.Controls.Add(this.labGlowWidth);
			this.Controls.Add(this.pnlGlowColor);
			this.Controls.Add(this.labShadowDistance);
			this.Controls.Add(this.labTextLayerGlowColor);
			this.Controls.Add(this.labGlowOpacity);
			this.Controls.Add(this.chkGlow);
			this.Controls.Add(this.labStrokeWidth);
			this.Controls.Add(this.pnlStrokeColor);
			this.Controls.Add(this.labTextLayerStrokeColor);
			this.Controls.Add(this.labStrokeOpacity);
			this.Controls.Add(this.chkStroke);
			this.Controls.Add(this.btnVariable);
			this.Controls.Add(this.chkUnderline);
			this.Controls.Add(this.spnSize);
			this.Controls.Add(this.labSize);
			this.Controls.Add(this.spnOpacity);
			this.Controls.Add(this.labOpacity);
			this.Controls.Add(this.chkItalic);
			this.Controls.Add(this.pnlColor);
			this.Controls.Add(this.labColor);
			this.Controls.Add(this.chkBold);
			this.Controls.Add(this.cmbFonts);
			this.Controls.Add(this.labFont);
			this.Controls.Add(this.labText);
			this.Controls.Add(this.tbText);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "TextLayerPanel";
			this.Size = Dpi.Scale(new System.Drawing.Size(330, 217));
			this.cmsVariable.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.spnShadowOpacity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnShadowAngle)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnGlowWidth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnGlowOpacity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnStrokeOpacity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnStrokeWidth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnShadowDistance)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnOpacity)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// Container that owns cmsVariable; it is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private VFBPlus2.Controls.Spinner spnSize;
		private VFBPlus2.Controls.Spinner spnOpacity;
		private System.Windows.Forms.Label labSize;
		private System.Windows.Forms.Label labOpacity;
		private System.Windows.Forms.Label labColor;
		private System.Windows.Forms.Panel pnlColor;
		private VFBPlus2.Controls.CheckButton chkUnderline;
		private VFBPlus2.Controls.CheckButton chkItalic;
		private VFBPlus2.Controls.CheckButton chkBold;
		private VFBPlus2.Controls.MaxComboBox cmbFonts;
		private System.Windows.Forms.Label labFont;
		private System.Windows.Forms.Label labText;
		private VFBPlus2.Controls.MaxTextBox tbText;
		private System.Windows.Forms.Button btnVariable;
		private System.Windows.Forms.ContextMenuStrip cmsVariable;
		private System.Windows.Forms.ToolStripMenuItem systemToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cPUNameToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cPUSpeedToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cPUCoresToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem oSVersionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem totalRAMToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem imageToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem titleToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sceneNameToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem rendererToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewNameToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem frameNoToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderTimeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem machineNameToolStripMenuItem;
		/// <summary>
		/// Combo hosted inside the Renderer submenu. Its items are rebuilt each time that submenu
		/// opens, and its list window is registered with Root while the submenu is open.
		/// </summary>
		private System.Windows.Forms.ToolStripComboBox cmbParamNames;
		private System.Windows.Forms.ToolStripMenuItem rendererNameToolStripMenuItem;
		private VFBPlus2.Controls.Spinner spnShadowOpacity;
		private VFBPlus2.Controls.Spinner spnShadowAngle;
		private VFBPlus2.Controls.Spinner spnShadowDistance;
		private VFBPlus2.Controls.Spinner spnGlowWidth;
		private VFBPlus2.Controls.Spinner spnGlowOpacity;
		private VFBPlus2.Controls.Spinner spnStrokeOpacity;
		private VFBPlus2.Controls.Spinner spnStrokeWidth;
		private System.Windows.Forms.Label labShadowAngle;
		private System.Windows.Forms.Panel pnlShadowColor;
		private System.Windows.Forms.Label labShadowColor;
		private System.Windows.Forms.Label labShadowOpacity;
		private System.Windows.Forms.Label labShadowDistance;
		private System.Windows.Forms.CheckBox chkShadow;
		private System.Windows.Forms.Label labGlowWidth;
		private System.Windows.Forms.Panel pnlGlowColor;
		private System.Windows.Forms.Label labTextLayerGlowColor;
		private System.Windows.Forms.Label labGlowOpacity;
		private System.Windows.Forms.CheckBox chkGlow;
		private System.Windows.Forms.Label labStrokeWidth;
		private System.Windows.Forms.Panel pnlStrokeColor;
		private System.Windows.Forms.Label labTextLayerStrokeColor;
		private System.Windows.Forms.Label labStrokeOpacity;
		private System.Windows.Forms.CheckBox chkStroke;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ToolStripMenuItem dsmaxVersionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem widthToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem heightToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pixelAspectRatioToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gammaToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem dsmaxVersionPreciseToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem oSPlatformToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem startTimeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem endTimeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem activeElementToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem maxScriptToolStripMenuItem;
	}
}
