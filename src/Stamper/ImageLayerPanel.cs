/*
 * Edits the image layers selected in the stamper window's layer grid. Each control handler writes
 * its value into every selected layer and redraws the viewer. UpdatePanel fills the controls from
 * those layers through ShowValue, which detaches the control's handler while it writes, so loading
 * never writes back. The linked width/height and spacing handlers also refresh the partner spinner
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

using Rm = VFBPlus2.Stamper.Resources;

namespace VFBPlus2.Stamper
{
	// Edits the selected image layers; a spinner whose layers differ is shown cleared.
	public class ImageLayerPanel : StamperPanel
	{
		private PathLabel labFile;
		private MaxButton btnBrowse;
		private Spinner spnOpacity;
		private Spinner spnWidth;
		private Spinner spnHeight;
		private CheckBox chkLockAspect;
		private CheckBox chkTile;
		private Spinner spnSpacingWidth;
		private Spinner spnSpacingHeight;
		private CheckBox chkSpacingLock;

		/// <summary>
		/// The owner's grid, borrowed rather than created here; which rows are selected decides
		/// what every handler edits.
		/// </summary>
		internal DataGridView layersGV;
		internal StamperForm stamperForm;

		/// <summary>
		/// Read through Root on each access, so it follows whatever StampingInfo the viewer
		/// currently holds.
		/// </summary>
		private List<StamperLayer> Layers { get { return Root.VFB.StampingInfo.Layers; } }

		// Grid rows index Layers; every selected row is an image layer while the panel is shown.
		private List<StamperImageLayer> SelectedLayers
		{
			get
			{
				var list = new List<StamperImageLayer>();
				// Order follows SelectedRows, not the grid, so the layer treated as first
				// elsewhere is whichever row this collection lists first.
				foreach (DataGridViewRow dr in layersGV.SelectedRows)
					list.Add(Layers[dr.Index] as StamperImageLayer);
				return list;
			}
		}

		public ImageLayerPanel(StamperForm owner)
		{
			InitializeComponent();
			this.Dock = DockStyle.Fill;

			stamperForm = owner;
			layersGV = owner.layersGV;
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			int width = 0, height = 0;
			string filename = Helpers.GetImageOpenFilename(ref width, ref height);
			// An empty or null result leaves the layers and controls untouched.
			if (string.IsNullOrEmpty(filename))
				return;

			foreach (StamperImageLayer layer in SelectedLayers)
			{
				// The setter loads the bitmap and throws on a file it cannot read.
				try
				{
					layer.Filename = filename;
				}
				catch
				{
					MessageBoxExt.ShowError(Rm.StamperImageLayerError);
					// Stops at the first failing layer; layers already assigned keep the new file
					// and the rest keep their old one.
					break;
				}
			}
			// Reloads every control, so the label shows the first selected layer's file.
			UpdatePanel();
			Root.VFB.Invalidate();
		}

		private void spnOpacity_ValueChanged(object sender, EventArgs e)
		{
			foreach (StamperImageLayer layer in SelectedLayers)
				layer.Opacity = spnOpacity.IntValue;
			Root.VFB.Invalidate();
		}

		// A layer with a locked aspect (width / height) follows with its height.
		private void spnWidth_ValueChanged(object sender, EventArgs e)
		{
			foreach (StamperImageLayer layer in SelectedLayers)
			{
				layer.WidthP = spnWidth.IntValue;
				if (layer.LockAspect)
					layer.HeightP = Math.Max(1, (int)Math.Round(layer.WidthP / layer.Aspect));
			}
			// Detaching matters: if the height handler ran here it would copy the first layer's
			// height onto every selected layer.
			ShowValue(spnHeight, spnHeight_ValueChanged, l => l.HeightP);
			Root.VFB.Invalidate();
		}

		private void spnHeight_ValueChanged(object sender, EventArgs e)
		{
			foreach (StamperImageLayer layer in SelectedLayers)
			{
				layer.HeightP = spnHeight.IntValue;
				if (layer.LockAspect)
					layer.WidthP = Math.Max(1, (int)Math.Round(layer.HeightP * layer.Aspect));
			}
			ShowValue(spnWidth, spnWidth_ValueChanged, l => l.WidthP);
			Root.VFB.Invalidate();
		}

		private void chkLockAspect_CheckedChanged(object sender, EventArgs e)
		{
			foreach (StamperImageLayer layer in SelectedLayers)
				layer.LockAspect = chkLockAspect.Checked;
		}

		private void chkTile_CheckedChanged(object sender, EventArgs e)
		{
			foreach (StamperImageLayer layer in SelectedLayers)
				layer.Tile = chkTile.Checked;
			// Spacing only matters while tiling, so its controls are enabled only then.
			spnSpacingWidth.Enabled = spnSpacingHeight.Enabled = chkSpacingLock.Enabled = chkTile.Checked;
			// The Tile setter does not redraw by itself.
			Root.VFB.Invalidate();
		}

		private void spnSpacingWidth_ValueChanged(object sender, EventArgs e)
		{
			foreach (StamperImageLayer layer in SelectedLayers)
			{
				layer.SpacingWidth = spnSpacingWidth.IntValue;
				if (layer.SpacingLockAspect)
					layer.SpacingHeight = (int)Math.Round(layer.SpacingWidth / layer.SpacingAspect);
			}
			ShowValue(spnSpacingHeight, spnSpacingHeight_ValueChanged, l => l.SpacingHeight);
			Root.VFB.Invalidate();
		}

		private void spnSpacingHeight_ValueChanged(object sender, EventArgs e)
		{
			foreach (StamperImageLayer layer in SelectedLayers)
			{
				layer.SpacingHeight = spnSpacingHeight.IntValue;
				if (layer.SpacingLockAspect)
					layer.SpacingWidth = (int)Math.Round(layer.SpacingHeight * layer.SpacingAspect);
			}
			ShowValue(spnSpacingWidth, spnSpacingWidth_ValueChanged, l => l.SpacingWidth);
			Root.VFB.Invalidate();
		}

		private void chkSpacingLock_CheckedChanged(object sender, EventArgs e)
		{
			foreach (StamperImageLayer layer in SelectedLayers)
				layer.SpacingLockAspect = chkSpacingLock.Checked;
		}

		// Shows the first selected layer's value with the handler detached, cleared when they differ.
		private void ShowValue(Spinner spn, EventHandler handler, Func<StamperImageLayer, int> get)
		{
			// Needs at least one selected layer; with opacities 50, 50, 80 the spinner is set to
			// 50, then cleared because 80 differs.
			List<StamperImageLayer> layers = SelectedLayers;
			spn.ValueChanged -= handler;
			spn.IntValue = get(layers[0]);
			if (layers.Exists(l => get(l) != get(layers[0])))
				spn.Clear();
			spn.ValueChanged += handler;
		}

		/// <summary>
		/// Check boxes have no mixed state: the caller passes one value, and UpdatePanel passes the
		/// first layer's.
		/// </summary>
		private void ShowValue(CheckBox chk, EventHandler handler, bool value)
		{
			chk.CheckedChanged -= handler;
			chk.Checked = value;
			chk.CheckedChanged += handler;
		}

		// Loads the controls from the selected layers; at least one row must be selected.
		internal void UpdatePanel()
		{
			StamperImageLayer first = SelectedLayers[0];
			labFile.Text = first.Filename;
			ShowValue(spnOpacity, spnOpacity_ValueChanged, l => l.Opacity);
			ShowValue(spnWidth, spnWidth_ValueChanged, l => l.WidthP);
			ShowValue(spnHeight, spnHeight_ValueChanged, l => l.HeightP);
			ShowValue(spnSpacingWidth, spnSpacingWidth_ValueChanged, l => l.SpacingWidth);
			ShowValue(spnSpacingHeight, spnSpacingHeight_ValueChanged, l => l.SpacingHeight);
			ShowValue(chkLockAspect, chkLockAspect_CheckedChanged, first.LockAspect);
			ShowValue(chkTile, chkTile_CheckedChanged, first.Tile);
			ShowValue(chkSpacingLock, chkSpacingLock_CheckedChanged, first.SpacingLockAspect);
			// Follows only the first layer's Tile, like the check box above.
			spnSpacingWidth.Enabled = spnSpacingHeight.Enabled = chkSpacingLock.Enabled = first.Tile;
		}

		/// <summary>
		/// The handler is attached at creation; Minimum and Maximum bound every value the handlers
		/// receive.
		/// </summary>
		private Spinner NewSpinner(string name, int x, int y, int min, int max, EventHandler handler)
		{
			Spinner spn = new Spinner
			{
				Name = name,
				DecimalPlaces = 0,
				Increment = 1,
				Maximum = max,
				Minimum = min,
				Location = Dpi.Scale(new Point(x, y)),
				Size = Dpi.Scale(new Size(50, 16))
			};
			spn.ValueChanged += handler;
			return spn;
		}

		private Control NewLabel(string text, int x, int y)
		{
			return new Label { Text = text, AutoSize = true, Location = Dpi.Scale(new Point(x, y)) };
		}

		private void InitializeComponent()
		{
			labFile = new PathLabel
			{
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				AutoEllipsis = true,
				BorderStyle = BorderStyle.Fixed3D,
				TextAlign = ContentAlignment.MiddleLeft,
				Location = Dpi.Scale(new Point(60, 10)),
				Size = Dpi.Scale(new Size(236, 22))
			};
			btnBrowse = new MaxButton
			{
				Anchor = AnchorStyles.Top | AnchorStyles.Right,
				Text = "...",
				Location = Dpi.Scale(new Point(300, 10)),
				Size = Dpi.Scale(new Size(25, 22))
			};
			btnBrowse.Click += btnBrowse_Click;
			spnOpacity = NewSpinner("spnOpacity", 120, 42, 0, 100, spnOpacity_ValueChanged);
			spnWidth = NewSpinner("spnWidth", 120, 68, 1, 9999, spnWidth_ValueChanged);
			spnHeight = NewSpinner("spnHeight", 277, 68, 1, 9999, spnHeight_ValueChanged);
			chkLockAspect = new CheckBox { Text = "Lock aspect", AutoSize = true, Location = Dpi.Scale(new Point(8, 92)) };
			chkLockAspect.CheckedChanged += chkLockAspect_CheckedChanged;
			chkTile = new CheckBox { Text = "Tile", AutoSize = true, Location = Dpi.Scale(new Point(8, 118)) };
			chkTile.CheckedChanged += chkTile_CheckedChanged;
			spnSpacingWidth = NewSpinner("spnSpacingWidth", 120, 146, 0, 9999, spnSpacingWidth_ValueChanged);
			spnSpacingHeight = NewSpinner("spnSpacingHeight", 277, 146, 0, 9999, spnSpacingHeight_ValueChanged);
			chkSpacingLock = new CheckBox { Text = "Lock spacing aspect", AutoSize = true, Location = Dpi.Scale(new Point(8, 170)) };
			chkSpacingLock.CheckedChanged += chkSpacingLock_CheckedChanged;

			this.SuspendLayout();
			this.Controls.AddRange(new Control[] {
				NewLabel("Image", 8, 13), labFile, btnBrowse,
				NewLabel("Opacity", 8, 42), spnOpacity,
				NewLabel("Width %", 8, 68), spnWidth, NewLabel("Height %", 176, 68), spnHeight, chkLockAspect,
				chkTile,
				NewLabel("Spacing X", 8, 146), spnSpacingWidth, NewLabel("Spacing Y", 176, 146), spnSpacingHeight, chkSpacingLock
			});
			this.Name = "ImageLayerPanel";
			this.Size = Dpi.Scale(new Size(330, 217));
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
