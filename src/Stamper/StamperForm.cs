/*
 * A dockable floating window that edits the stamp layers held in Root.VFB.StampingInfo. The grid
 * has one row per layer, and row i is Layers[i]. The handlers for add, clone, delete, reorder,
 * load, merge and save change that list, then rebuild the grid with PopulateLayersList and repaint
 * Root.VFB. Selection is kept in step both ways: grid selection is copied into each layer's
 * Selected flag, and UpdateSelection copies the flags back with the grid handler detached. The
 * shared alignment and offset controls and the per-type settings panel follow the current
 * selection, while the Enabled checkbox drives StampingInfo.Global.Active through UpdateUI.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using VFBPlus2.Controls;

namespace VFBPlus2.Stamper
{
    //- Main Window

    public class StamperForm : FloatingWindow
    {
        /// <summary>
        /// One settings panel per layer type is created in the constructor and swapped into
        /// pnlLayerSettings as needed; InitColors checks each for null, so it also works before
        /// they exist.
        /// </summary>
        TextLayerPanel textLayerPanel;
		RectLayerPanel rectLayerPanel;
		ImageLayerPanel imageLayerPanel;

        /// <summary>
        /// Grid row indexes are used directly as indexes into this list, so after any change to the
        /// list the grid must be rebuilt to keep the two aligned.
        /// </summary>
        internal List<StamperLayer> Layers
        {
            get { return Root.VFB.StampingInfo.Layers; }
        }

        //-

        public StamperForm()
        {
            this.AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();

            //-

            StartPosition = FormStartPosition.Manual;
            Location = new Point(-2000, -200);

            // Index 0 is "Text Layer", so with no change by the user add_Click creates a text
            // layer.
            cmbLayerType.SelectedIndex = 0;
            textLayerPanel = new TextLayerPanel(this);
            rectLayerPanel = new RectLayerPanel(this);
            imageLayerPanel = new ImageLayerPanel(this);
			//-

			AlwaysOnTop = false;
			enabledInRender = true;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Text = Resources.StamperTitle;
			// Sets size and minimum size to the same scaled value, replacing the 360x385 minimum
			// from InitializeComponent.
			Size = MinimumSize = Dpi.Scale(new Size(360, 400));
			allowedDock = DockType.Left | DockType.Right;
            defaultDock = DockType.Right;

            // Shows whole numbers in place of the two decimal places set in InitializeComponent;
            // offsets are read and written through IntValue.
            spnLayerOffsetX.DecimalPlaces = spnLayerOffsetY.DecimalPlaces = 0;


            //-

            if (DesignMode)
                return;

            //-

            btnLoad.Image = Root.IconProvider.GetIcon(32);
            btnSave.Image = Root.IconProvider.GetIcon(16);
            btnMerge.Image = Root.IconProvider.GetIcon(54);
            btnNew.Image = Root.IconProvider.GetIcon(51);
            btnClone.Image = Root.IconProvider.GetIcon(52);
            btnDelete.Image = Root.IconProvider.GetIcon(53);

            btnLoad.FrameOnMouseOverOnly = btnSave.FrameOnMouseOverOnly = btnMerge.FrameOnMouseOverOnly = btnNew.FrameOnMouseOverOnly = btnClone.FrameOnMouseOverOnly = btnDelete.FrameOnMouseOverOnly = true;

			//-

			if (Root.Settings.useDefaultStamp && System.IO.File.Exists(Root.Settings.defaultStampPath))
			{
				// Any failure while loading the default stamp is swallowed, so the window still
				// opens; in that case Active is not set.
				try
				{
					StampingInfo.Global.LoadFromFile(Root.Settings.defaultStampPath, false);
					StampingInfo.Global.Active = true;
				}
				catch { }
			}
			else
			{
				// The checkbox starts checked, so unchecking it here raises
				// chkActive_CheckedChanged, which sets Global.Active to false and runs UpdateUI.
				chkActive.Checked = false;
			}
		}

		//-

		internal override void InitColors()
		{
			// Base colors are applied first, then each existing layer panel refreshes its own
			// colors.
			base.InitColors();

			if (textLayerPanel != null)
				textLayerPanel.UpdateInterfaceColors();

			if (imageLayerPanel != null)
				imageLayerPanel.UpdateInterfaceColors();

			if (rectLayerPanel != null)
				rectLayerPanel.UpdateInterfaceColors();
		}

		//-

		private void PopulateLayersList()
        {
			// Theme colors are reapplied on each rebuild, so the grid follows the current window
			// colors.
			layersGV.DefaultCellStyle.BackColor = Root.WindowColor;
			layersGV.DefaultCellStyle.ForeColor = Root.WindowTextColor;

			// RowCount is set to one row per layer, and the loop then rewrites the checkbox, color
			// and name cells of every row.
			layersGV.RowCount = Root.VFB.StampingInfo.Layers.Count;

            for (int i = 0; i < layersGV.RowCount; i++)
            {
                var L = Layers[i];
                layersGV.Rows[i].Cells[0].Value = L.Enabled;

                var c = L.GetIconColor();
                layersGV.Rows[i].Cells[1].Style.BackColor = layersGV.Rows[i].Cells[1].Style.SelectionBackColor = c;

                // A layer with a null or empty name is listed as "[EMPTY]".
                layersGV.Rows[i].Cells[2].Value = (String.IsNullOrEmpty(L.name)) ? "[EMPTY]" : L.name;
            }
		}

		//-

		//- Shared Layer Properties

		static ContentAlignment IntToContentAlignment(int theInt)
        {
            // Maps the combo index to an alignment in row order, from top-left to bottom-right,
            // matching the items of cmbLayerAlign; for example, 4 gives MiddleCenter. Any other
            // value, including -1 from a cleared combo, gives TopLeft.
            ContentAlignment theAlignment = ContentAlignment.TopLeft;

            switch (theInt)
            {
                case 1: theAlignment = ContentAlignment.TopCenter; break;
                case 2: theAlignment = ContentAlignment.TopRight; break;
                case 3: theAlignment = ContentAlignment.MiddleLeft; break;
                case 4: theAlignment = ContentAlignment.MiddleCenter; break;
                case 5: theAlignment = ContentAlignment.MiddleRight; break;
                case 6: theAlignment = ContentAlignment.BottomLeft; break;
                case 7: theAlignment = ContentAlignment.BottomCenter; break;
                case 8: theAlignment = ContentAlignment.BottomRight; break;
            }
            return theAlignment;
        }

        /// <summary>
        /// The inverse of IntToContentAlignment: TopLeft and any unlisted value give 0, so a round
        /// trip keeps every one of the nine alignments.
        /// </summary>
        static int ContentAlignmentToInt(ContentAlignment theAlignment)
        {
            switch (theAlignment)
            {
                case ContentAlignment.TopCenter: return 1;
                case ContentAlignment.TopRight: return 2;
                case ContentAlignment.MiddleLeft: return 3;
                case ContentAlignment.MiddleCenter: return 4;
                case ContentAlignment.MiddleRight: return 5;
                case ContentAlignment.BottomLeft: return 6;
                case ContentAlignment.BottomCenter: return 7;
                case ContentAlignment.BottomRight: return 8;
                default: return 0;
            }
        }

		//-

		protected override void OnClosing(CancelEventArgs e)
        {
            // Clearing the selection raises SelectionChanged, which clears every layer's Selected
            // flag before editing mode ends.
            layersGV.ClearSelection();
            Root.VFB.editingStamping = false;
            base.OnClosing(e);
        }

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// Editing mode is set on show and on activation; OnClosing clears it, and UpdateUI
			// sets it to match the checkbox.
			if (!this.DesignMode)
				Root.VFB.editingStamping = true;

			// The grid is rebuilt on each show, so it reflects layer changes made while the window
			// was hidden.
			PopulateLayersList();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			if (!this.DesignMode)
				Root.VFB.editingStamping = true;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			Root.Toolbar.Update();
		}

		private void chkActive_CheckedChanged(object sender, EventArgs e)
		{
			// This writes the checkbox into Global.Active; UpdateUI then reads Active back and
			// sets all controls from it.
			StampingInfo.Global.Active = chkActive.Checked;
			UpdateUI();
		}

		internal void UpdateUI()
		{
			// The handler is detached while Checked is set, so the sync does not call
			// chkActive_CheckedChanged again.
			chkActive.CheckedChanged -= chkActive_CheckedChanged;
			chkActive.Checked = StampingInfo.Global.Active;
			chkActive.CheckedChanged += chkActive_CheckedChanged;

			// Every child control other than chkActive follows the checkbox; the next line then
			// narrows the controls that need a selected row.
			foreach (Control C in Controls)
				if (C != chkActive)
					C.Enabled = chkActive.Checked;

			btnDelete.Enabled = btnClone.Enabled = spnLayerOffsetX.Enabled = spnLayerOffsetY.Enabled = cmbLayerAlign.Enabled = chkActive.Checked && layersGV.SelectedRows.Count > 0;

            Root.Toolbar.UpdateStamperandCCIcons();
            // Editing mode follows the checkbox, so unchecking it ends editing even while the
            // window stays open.
            Root.VFB.editingStamping = chkActive.Checked;
            Root.VFB.Invalidate();

        }

        //
        // Add

        private void add_Click(object sender, EventArgs e)
        {
            Type t = null;

            // The index order matches the items of cmbLayerType: 0 is text, 1 is rectangle and 2
            // is image.
            switch (cmbLayerType.SelectedIndex)
            {
                case 0: t = typeof(StamperTextLayer); break;
                case 1: t = typeof(StamperRectangleLayer); break;
                case 2: t = typeof(StamperImageLayer); break;
            }

            Root.VFB.StampingInfo.Add(t);

            //-

            PopulateLayersList();
            layersGV.ClearSelection();
            // Selecting row 0 raises SelectionChanged, which updates the layer flags, the shared
            // controls and the settings panel.
            layersGV.Rows[0].Selected = true; //select the new one
            Root.VFB.Invalidate();
        }

        //- Multi-Select Sync

        private void btnClone_Click(object sender, EventArgs e)
        {
            // Only the layer of SelectedRows[0] is cloned; the clone button is enabled only while
            // a row is selected.
            Root.VFB.StampingInfo.Clone(Layers[layersGV.SelectedRows[0].Index]);
            PopulateLayersList();
            Root.VFB.Invalidate();
        }

        /// <summary>
        /// Pushes the selected layers' alignment and offset into the shared controls; the
        /// value-change handlers are detached so that these writes do not flow back into the
        /// layers.
        /// </summary>
        internal void UpdateCommonProperties()
        {
            var SI = layersGV.SelectedRows;
            // Alignment and offset can be edited only while at least one row is selected.
            spnLayerOffsetX.Enabled = spnLayerOffsetY.Enabled = cmbLayerAlign.Enabled = SI.Count > 0;

            cmbLayerAlign.SelectedIndexChanged -= cmbLayerAlign_SelectedIndexChanged;
            spnLayerOffsetX.ValueChanged -= spnLayerOffsetX_ValueChanged;
            spnLayerOffsetY.ValueChanged -= spnLayerOffsetY_ValueChanged;

            if (SI.Count > 0)
            {
                var FL = Layers[SI[0].Index];
                var a = FL.Alignment;
                var oX = FL.Offset.X;
                var oY = FL.Offset.Y;

                // The controls show the first layer's values; with several rows selected, a
                // control is cleared when any selected layer differs from the first.
                cmbLayerAlign.SelectedIndex = ContentAlignmentToInt(a);
                spnLayerOffsetX.IntValue = oX;
                spnLayerOffsetY.IntValue = oY;
                // For example, with offsets (5,3) and (5,8) selected, X shows 5 and Y is cleared.
                for (int r = 1; r < SI.Count; r++)
                {
                    var L = Layers[SI[r].Index];
                    if (L.Alignment != a)
                        cmbLayerAlign.SelectedIndex = -1;
                    if (L.Offset.X != oX)
                        spnLayerOffsetX.Clear();
                    if (L.Offset.Y != oY)
                        spnLayerOffsetY.Clear();
                }
            }
            else
            {
                // With nothing selected, all three shared controls are cleared.
                cmbLayerAlign.SelectedIndex = -1;
                spnLayerOffsetX.Clear();
                spnLayerOffsetY.Clear();
            }

            //-

            cmbLayerAlign.SelectedIndexChanged += cmbLayerAlign_SelectedIndexChanged;
            spnLayerOffsetX.ValueChanged += spnLayerOffsetX_ValueChanged;
            spnLayerOffsetY.ValueChanged += spnLayerOffsetY_ValueChanged;
        }

        private void UpdatePropertiesPanelType()
        {
            // Counts the selected layers by type. A type's panel is shown only when every selected
            // layer has that type; for example, 2 text layers and 1 image layer give total 3 but
            // textCount 2, so the panel area is cleared.
            btnDelete.Enabled = btnClone.Enabled = layersGV.SelectedRows.Count > 0;

            int total = layersGV.SelectedRows.Count;
            if (total > 0)
            {
                int textCount = 0;
                int rectCount = 0;
                int imageCount = 0;
                foreach (DataGridViewRow R in layersGV.SelectedRows)
                {
                    if (Layers[R.Index] is StamperTextLayer)
                        textCount++;
                    else if (Layers[R.Index] is StamperRectangleLayer)
                        rectCount++;
                    else if (Layers[R.Index] is StamperImageLayer)
                        imageCount++;
                }

                if (textCount == total)
                {
                    // The panel is swapped in only when it is not already shown; UpdatePanel
                    // refreshes its contents either way.
                    if (!pnlLayerSettings.Controls.Contains(textLayerPanel))
                    {
                        pnlLayerSettings.Controls.Clear();
                        pnlLayerSettings.Controls.Add(textLayerPanel);
                    }
                    textLayerPanel.UpdatePanel();
                }
                else if (rectCount == total)
                {
                    if (!pnlLayerSettings.Controls.Contains(rectLayerPanel))
                    {
                        pnlLayerSettings.Controls.Clear();
                        pnlLayerSettings.Controls.Add(rectLayerPanel);
                    }
                    rectLayerPanel.UpdatePanel();
                }
                else if (imageCount == total)
                {
                    if (!pnlLayerSettings.Controls.Contains(imageLayerPanel))
                    {
                        pnlLayerSettings.Controls.Clear();
                        pnlLayerSettings.Controls.Add(imageLayerPanel);
                    }
                    imageLayerPanel.UpdatePanel();
                }
                else
                {
                    pnlLayerSettings.Controls.Clear();
                }
            }
            else
            {
                pnlLayerSettings.Controls.Clear();
            }
        }

        private void layersGV_SelectionChanged(object sender, EventArgs e)
        {
            // Copies the grid selection into each layer's Selected flag, then refreshes the shared
            // controls and the settings panel, and repaints.
            foreach (DataGridViewRow R in layersGV.Rows)
                Layers[R.Index].Selected = R.Selected;
            UpdateCommonProperties();
            UpdatePropertiesPanelType();
            Root.VFB.Invalidate();
        }

        internal void UpdateSelection()
        {
            // Detached so that setting R.Selected row by row does not run
            // layersGV_SelectionChanged, which would copy the half-updated grid back over flags
            // not yet read.
            layersGV.SelectionChanged -= layersGV_SelectionChanged;
            foreach (DataGridViewRow R in layersGV.Rows)
                R.Selected = Layers[R.Index].Selected;
            UpdateCommonProperties();
            UpdatePropertiesPanelType();
            layersGV.SelectionChanged += layersGV_SelectionChanged;
        }

        internal void Toggle()
        {
            // Flipping Checked runs chkActive_CheckedChanged, which updates Global.Active and then
            // UpdateUI.
            chkActive.Checked = !chkActive.Checked;
        }

        //-

        private void layersGV_MouseClick(object sender, MouseEventArgs e)
        {
            var hit = layersGV.HitTest(e.Location.X, e.Location.Y);
            // A click on empty grid space clears the selection.
            if (hit.Equals(DataGridView.HitTestInfo.Nowhere))
            {
                layersGV.ClearSelection();
                return;
            }


            // Column 3 is the ▲ button: it swaps the layer with the one above it, and the top row
            // cannot move. For example, clicking row 2 swaps Layers[1] and Layers[2], and the
            // selection moves to row 1.
            if (hit.ColumnIndex == 3)
            {
                int i = hit.RowIndex;
                if (i == 0)
                    return;

                var T = Layers[i - 1];
                Layers[i - 1] = Layers[i];
                Layers[i] = T;

                // Moves the mouse pointer up one row, so it stays over the ▲ button of the layer
                // that moved and a second click moves it again.
                Cursor.Position = Cursor.Position - new Size(0, layersGV.Rows[0].Height);

                PopulateLayersList();
                layersGV.Rows[i - 1].Selected = true;
                layersGV.Rows[i].Selected = false;
            }
            else if (hit.ColumnIndex == 4) 
            {
                int i = hit.RowIndex;
                // Column 4 is the ▼ button: it mirrors the ▲ case, and the last row cannot move
                // down.
                if (i == layersGV.RowCount - 1)
                    return;

                var T = Layers[i + 1];
                Layers[i + 1] = Layers[i];
                Layers[i] = T;

                Cursor.Position = Cursor.Position + new Size(0, layersGV.Rows[0].Height);

                PopulateLayersList();
                layersGV.Rows[i + 1].Selected = true;
                layersGV.Rows[i].Selected = false;
            }
        }

        //

        private void layersGV_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {

            // The checkbox column is read-only and edits are programmatic, so the Enabled state is
            // toggled here on mouse down: the cell value is flipped and then copied into the
            // layer.
            if (e.ColumnIndex == 0)
            {
                layersGV.Rows[e.RowIndex].Cells[0].Value = !(bool)layersGV.Rows[e.RowIndex].Cells[0].Value;
                Layers[e.RowIndex].Enabled = (bool)layersGV.Rows[e.RowIndex].Cells[0].Value;
                Root.VFB.Invalidate();
            }
        }
		
		//

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Detached while rows are removed, so SelectionChanged does not run for each removal.
            // Each selected layer is removed from StampingInfo and its row from the grid, which
            // keeps row indexes matched to the list. The handler is then called once to resync the
            // flags and panels.
            layersGV.SelectionChanged -= layersGV_SelectionChanged;
            foreach (DataGridViewRow R in layersGV.SelectedRows)
            {
                var L = Layers[R.Index];
                Root.VFB.StampingInfo.Remove(L);
                layersGV.Rows.Remove(R);
            }
            layersGV.SelectionChanged += layersGV_SelectionChanged;

            //-

            layersGV_SelectionChanged(layersGV, EventArgs.Empty);
            Root.VFB.Invalidate();
        }

        private void btnMerge_Click(object sender, EventArgs e)
        {
            // Same path as Load, but passes merge as true to LoadFromFile.
            LoadOrMergeStamp(null, true);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveStamp(null);
        }

        //-

        internal bool SaveStamp(string filename)
        {
            //Save

            if (String.IsNullOrEmpty(filename))
            {
                // With no filename, the user is asked for one; cancelling returns false.
                filename = Helpers.GetSaveFilename(FileCategory.Stamper);
                if (String.IsNullOrEmpty(filename))
                    return false;
            }

            //-

            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filename)))
                return false;

            // Reached only when the target folder exists; otherwise false is returned and nothing
            // is written.
            Root.VFB.StampingInfo.SaveToFile(filename);
            return true;
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            LoadOrMergeStamp(null, false);
        }

        internal bool LoadOrMergeStamp(string filename, bool merge)
        {
            //Load

            if (String.IsNullOrEmpty(filename))
            {
                // With no filename, the user is asked for one; a cancelled dialog or a missing
                // file returns false.
                filename = Helpers.GetOpenFilename(FileCategory.Stamper);
            }
            if (String.IsNullOrEmpty(filename) || !System.IO.File.Exists(filename))
                return false;

            //-

            layersGV.ClearSelection();
            // Clearing the selection first runs SelectionChanged, which clears the layers'
            // Selected flags before the list is loaded into.
            try
            {
                Root.VFB.StampingInfo.LoadFromFile(filename, merge);
            }
            catch
            {
                // The layers may have changed before the failure, so the list is rebuilt.
                PopulateLayersList();
                // A load failure shows an error and returns false, and does not repaint.
                MessageBoxExt.ShowError(Resources.StamperInfoInvalid);
                return false;
            }

            PopulateLayersList();
            Root.VFB.Invalidate();
            return true;
        }

        /// <summary>
        /// The same steps as a load, but with no dialog and no error handling, so an exception from
        /// LoadFromString reaches the caller.
        /// </summary>
        internal void LoadFromXMLString(string xmlString)
        {
            layersGV.ClearSelection();
            Root.VFB.StampingInfo.LoadFromString(xmlString);
            PopulateLayersList();
            Root.VFB.Invalidate();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.layersGV = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColorCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TextCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ButtonUp = new System.Windows.Forms.DataGridViewButtonColumn();
            this.ButtonDown = new System.Windows.Forms.DataGridViewButtonColumn();
            this.cmbLayerType = new VFBPlus2.Controls.MaxComboBox();
            this.btnNew = new VFBPlus2.Controls.MaxButton();
            this.btnSave = new VFBPlus2.Controls.MaxButton();
            this.btnMerge = new VFBPlus2.Controls.MaxButton();
            this.btnDelete = new VFBPlus2.Controls.MaxButton();
            this.labLayerAlign = new System.Windows.Forms.Label();
            this.cmbLayerAlign = new VFBPlus2.Controls.MaxComboBox();
            this.labTextLayerOffset = new System.Windows.Forms.Label();
            this.pnlLayerSettings = new System.Windows.Forms.Panel();
            this.btnClone = new VFBPlus2.Controls.MaxButton();
            this.btnLoad = new VFBPlus2.Controls.MaxButton();
            this.spnLayerOffsetY = new VFBPlus2.Controls.Spinner();
            this.spnLayerOffsetX = new VFBPlus2.Controls.Spinner();
            this.chkActive = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.layersGV)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnLayerOffsetY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnLayerOffsetX)).BeginInit();
            this.SuspendLayout();
            // 
            // layersGV
            // 
            this.layersGV.AllowUserToAddRows = false;
            this.layersGV.AllowUserToDeleteRows = false;
            this.layersGV.AllowUserToResizeColumns = false;
            this.layersGV.AllowUserToResizeRows = false;
            this.layersGV.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.layersGV.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.layersGV.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.layersGV.ColumnHeadersVisible = false;
            this.layersGV.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.ColorCol,
            this.TextCol,
            this.ButtonUp,
            this.ButtonDown});
            this.layersGV.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.layersGV.EnableHeadersVisualStyles = false;
            this.layersGV.Location = new System.Drawing.Point(6, Dpi.Scale(36));
            this.layersGV.Name = "layersGV";
            this.layersGV.RowHeadersVisible = false;
            this.layersGV.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.layersGV.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.layersGV.ShowEditingIcon = false;
            this.layersGV.Size = Dpi.Scale(new System.Drawing.Size(332, 63));
            this.layersGV.TabIndex = 1;
            this.layersGV.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.layersGV_CellMouseDown);
            this.layersGV.SelectionChanged += new System.EventHandler(this.layersGV_SelectionChanged);
            this.layersGV.MouseClick += new System.Windows.Forms.MouseEventHandler(this.layersGV_MouseClick);
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Column1.Frozen = true;
            this.Column1.HeaderText = "Enabled";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.Width = Dpi.Scale(20);
            // 
            // ColorCol
            // 
            this.ColorCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ColorCol.Frozen = true;
            this.ColorCol.HeaderText = "Color";
            this.ColorCol.Name = "ColorCol";
            this.ColorCol.ReadOnly = true;
            this.ColorCol.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ColorCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColorCol.Width = Dpi.Scale(20);
            // 
            // TextCol
            // 
            this.TextCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.TextCol.HeaderText = "Text";
            this.TextCol.Name = "TextCol";
            this.TextCol.ReadOnly = true;
            // 
            // ButtonUp
            // 
            this.ButtonUp.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Segoe UI", Dpi.Scale(9F));
            this.ButtonUp.DefaultCellStyle = dataGridViewCellStyle5;
            this.ButtonUp.FillWeight = 0.1F;
            this.ButtonUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ButtonUp.HeaderText = "ButtonUp";
            this.ButtonUp.MinimumWidth = Dpi.Scale(20);
            this.ButtonUp.Name = "ButtonUp";
            this.ButtonUp.Text = "▲";
            this.ButtonUp.UseColumnTextForButtonValue = true;
            // 
            // ButtonDown
            // 
            this.ButtonDown.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Segoe UI", Dpi.Scale(9F));
            this.ButtonDown.DefaultCellStyle = dataGridViewCellStyle6;
            this.ButtonDown.FillWeight = 0.1F;
            this.ButtonDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ButtonDown.HeaderText = "ButtonDown";
            this.ButtonDown.MinimumWidth = Dpi.Scale(20);
            this.ButtonDown.Name = "ButtonDown";
            this.ButtonDown.Text = "▼";
            this.ButtonDown.UseColumnTextForButtonValue = true;
            // 
            // cmbLayerType
            // 
            this.cmbLayerType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.cmbLayerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLayerType.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cmbLayerType.FormattingEnabled = true;
            this.cmbLayerType.Items.AddRange(new object[] {
            "Text Layer",
            "Rectangle Layer",
            "Image Layer"});
            this.cmbLayerType.Location = new System.Drawing.Point(Dpi.Scale(157), 8);
            this.cmbLayerType.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.cmbLayerType.Name = "cmbLayerType";
            this.cmbLayerType.Size = Dpi.Scale(new System.Drawing.Size(110, 28));
            this.cmbLayerType.TabIndex = 3;
            // 
            // btnNew
            // 
            this.btnNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNew.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNew.Location = new System.Drawing.Point(Dpi.Scale(267), 8);
            this.btnNew.Margin = new System.Windows.Forms.Padding(0);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = Dpi.Scale(new System.Drawing.Size(24, 22));
            this.btnNew.TabIndex = 4;
            this.toolTip1.SetToolTip(this.btnNew, "New Layer");
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new System.EventHandler(this.add_Click);
            // 
            // btnSave
            // 
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSave.Location = new System.Drawing.Point(Dpi.Scale(72), 8);
            this.btnSave.Margin = new System.Windows.Forms.Padding(0);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = Dpi.Scale(new System.Drawing.Size(24, 22));
            this.btnSave.TabIndex = 5;
            this.toolTip1.SetToolTip(this.btnSave, "Save Stamp...");
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnMerge
            // 
            this.btnMerge.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMerge.Location = new System.Drawing.Point(Dpi.Scale(120), 8);
            this.btnMerge.Margin = new System.Windows.Forms.Padding(0);
            this.btnMerge.Name = "btnMerge";
            this.btnMerge.Size = Dpi.Scale(new System.Drawing.Size(24, 22));
            this.btnMerge.TabIndex = 6;
            this.toolTip1.SetToolTip(this.btnMerge, "Merge Stamp...");
            this.btnMerge.UseVisualStyleBackColor = false;
            this.btnMerge.Click += new System.EventHandler(this.btnMerge_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.Enabled = false;
            this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDelete.Location = new System.Drawing.Point(Dpi.Scale(315), 8);
            this.btnDelete.Margin = new System.Windows.Forms.Padding(0);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = Dpi.Scale(new System.Drawing.Size(24, 22));
            this.btnDelete.TabIndex = 8;
            this.toolTip1.SetToolTip(this.btnDelete, "Delete Layer");
            this.btnDelete.UseVisualStyleBackColor = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // labLayerAlign
            // 
            this.labLayerAlign.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labLayerAlign.AutoSize = true;
            this.labLayerAlign.Location = new System.Drawing.Point(6, Dpi.Scale(107));
            this.labLayerAlign.Name = "labLayerAlign";
            this.labLayerAlign.Size = Dpi.Scale(new System.Drawing.Size(44, 20));
            this.labLayerAlign.TabIndex = 13;
            this.labLayerAlign.Text = "Align";
            // 
            // cmbLayerAlign
            // 
            this.cmbLayerAlign.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbLayerAlign.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLayerAlign.FormattingEnabled = true;
            this.cmbLayerAlign.Items.AddRange(new object[] {
            "Top Left",
            "Top Center",
            "Top Right",
            "Middle Left",
            "Middle Center",
            "Middle Right",
            "Bottom Left",
            "Bottom Center",
            "Bottom Right"});
            this.cmbLayerAlign.Location = Dpi.Scale(new System.Drawing.Point(42, 104));
            this.cmbLayerAlign.Name = "cmbLayerAlign";
            this.cmbLayerAlign.Size = Dpi.Scale(new System.Drawing.Size(144, 28));
            this.cmbLayerAlign.TabIndex = 14;
            this.cmbLayerAlign.SelectedIndexChanged += new System.EventHandler(this.cmbLayerAlign_SelectedIndexChanged);
            // 
            // labTextLayerOffset
            // 
            this.labTextLayerOffset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labTextLayerOffset.AutoSize = true;
            this.labTextLayerOffset.Location = Dpi.Scale(new System.Drawing.Point(198, 107));
            this.labTextLayerOffset.Name = "labTextLayerOffset";
            this.labTextLayerOffset.Size = Dpi.Scale(new System.Drawing.Size(53, 20));
            this.labTextLayerOffset.TabIndex = 16;
            this.labTextLayerOffset.Text = "Offset";
            // 
            // pnlLayerSettings
            // 
            this.pnlLayerSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlLayerSettings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLayerSettings.Location = new System.Drawing.Point(6, Dpi.Scale(130));
            this.pnlLayerSettings.Name = "pnlLayerSettings";
            this.pnlLayerSettings.Size = Dpi.Scale(new System.Drawing.Size(332, 215));
            this.pnlLayerSettings.TabIndex = 7;
            // 
            // btnClone
            // 
            this.btnClone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClone.Enabled = false;
            this.btnClone.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClone.Location = new System.Drawing.Point(Dpi.Scale(291), 8);
            this.btnClone.Margin = new System.Windows.Forms.Padding(0);
            this.btnClone.Name = "btnClone";
            this.btnClone.Size = Dpi.Scale(new System.Drawing.Size(24, 22));
            this.btnClone.TabIndex = 46;
            this.toolTip1.SetToolTip(this.btnClone, "Duplicate Layer");
            this.btnClone.UseVisualStyleBackColor = false;
            this.btnClone.Click += new System.EventHandler(this.btnClone_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLoad.Location = new System.Drawing.Point(Dpi.Scale(96), 8);
            this.btnLoad.Margin = new System.Windows.Forms.Padding(0);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = Dpi.Scale(new System.Drawing.Size(24, 22));
            this.btnLoad.TabIndex = 47;
            this.toolTip1.SetToolTip(this.btnLoad, "Load Stamp...");
            this.btnLoad.UseVisualStyleBackColor = false;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // spnLayerOffsetY
            // 
            this.spnLayerOffsetY.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.spnLayerOffsetY.DecimalPlaces = 2;
            this.spnLayerOffsetY.DefaultValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spnLayerOffsetY.FloatValue = 0F;
            this.spnLayerOffsetY.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spnLayerOffsetY.IntValue = 0;
            this.spnLayerOffsetY.Location = Dpi.Scale(new System.Drawing.Point(290, 105));
            this.spnLayerOffsetY.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.spnLayerOffsetY.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.spnLayerOffsetY.Name = "spnLayerOffsetY";
            this.spnLayerOffsetY.Size = Dpi.Scale(new System.Drawing.Size(48, 16));
            this.spnLayerOffsetY.TabIndex = 45;
            this.spnLayerOffsetY.TabStop = false;
            this.spnLayerOffsetY.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spnLayerOffsetY.ValueChanged += new System.EventHandler(this.spnLayerOffsetY_ValueChanged);
            // 
            // spnLayerOffsetX
            // 
            this.spnLayerOffsetX.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.spnLayerOffsetX.DecimalPlaces = 2;
            this.spnLayerOffsetX.DefaultValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spnLayerOffsetX.FloatValue = 0F;
            this.spnLayerOffsetX.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spnLayerOffsetX.IntValue = 0;
            this.spnLayerOffsetX.Location = Dpi.Scale(new System.Drawing.Point(236, 105));
            this.spnLayerOffsetX.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.spnLayerOffsetX.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.spnLayerOffsetX.Name = "spnLayerOffsetX";
            this.spnLayerOffsetX.Size = Dpi.Scale(new System.Drawing.Size(48, 16));
            this.spnLayerOffsetX.TabIndex = 43;
            this.spnLayerOffsetX.TabStop = false;
            this.spnLayerOffsetX.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spnLayerOffsetX.ValueChanged += new System.EventHandler(this.spnLayerOffsetX_ValueChanged);
            // 
            // chkActive
            // 
            this.chkActive.AutoSize = true;
            this.chkActive.Checked = true;
            this.chkActive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkActive.Location = new System.Drawing.Point(6, 11);
            this.chkActive.Name = "chkActive";
            this.chkActive.Size = Dpi.Scale(new System.Drawing.Size(94, 24));
            this.chkActive.TabIndex = 48;
            this.chkActive.Text = "Enabled";
            this.chkActive.UseVisualStyleBackColor = true;
            this.chkActive.CheckedChanged += new System.EventHandler(this.chkActive_CheckedChanged);
            // 
            // StamperForm
            // 
            this.ClientSize = Dpi.Scale(new System.Drawing.Size(346, 351));
            this.Controls.Add(this.chkActive);
            this.Controls.Add(this.btnLoad);
            this.Controls.Add(this.btnClone);
            this.Controls.Add(this.spnLayerOffsetY);
            this.Controls.Add(this.spnLayerOffsetX);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnMerge);
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.cmbLayerType);
            this.Controls.Add(this.pnlLayerSettings);
            this.Controls.Add(this.layersGV);
            this.Controls.Add(this.cmbLayerAlign);
            this.Controls.Add(this.labLayerAlign);
            this.Controls.Add(this.labTextLayerOffset);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = Dpi.Scale(new System.Drawing.Size(360, 385));
            this.Name = "StamperForm";
            this.ShowIcon = false;
            this.Text = "VFB+ Stamper";
            ((System.ComponentModel.ISupportInitialize)(this.layersGV)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnLayerOffsetY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnLayerOffsetX)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

		private MaxComboBox cmbLayerType;
        private MaxButton btnNew;
        private MaxButton btnSave;
        private MaxButton btnMerge;
        private MaxButton btnDelete;
        private Label labLayerAlign;
        private MaxComboBox cmbLayerAlign;
        private Label labTextLayerOffset;
        private Panel pnlLayerSettings;
        private Spinner spnLayerOffsetX;
        private Spinner spnLayerOffsetY;
        internal DataGridView layersGV;
        private MaxButton btnClone;
        private IContainer components;
        private MaxButton btnLoad;
        private DataGridViewCheckBoxColumn Column1;
        private DataGridViewTextBoxColumn ColorCol;
        private DataGridViewTextBoxColumn TextCol;
        private DataGridViewButtonColumn ButtonUp;
        private DataGridViewButtonColumn ButtonDown;
        private CheckBox chkActive;
        private System.Windows.Forms.ToolTip toolTip1;

        private void cmbLayerAlign_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Detached, so zeroing the spinners does not zero the offsets of every selected layer.
            spnLayerOffsetX.ValueChanged -= spnLayerOffsetX_ValueChanged;
            spnLayerOffsetY.ValueChanged -= spnLayerOffsetY_ValueChanged;
            foreach (DataGridViewRow R in layersGV.SelectedRows)
            {
                var L = Layers[R.Index];

                // Each selected layer whose alignment changes gets offset (0,0), and the spinners
                // are zeroed to match; layers already at that alignment keep their offsets.
                var a = IntToContentAlignment(cmbLayerAlign.SelectedIndex);
                if (L.Alignment != a)
                {
                    L.Alignment = a;
                    spnLayerOffsetX.Value = decimal.Zero;
                    spnLayerOffsetY.Value = decimal.Zero;
                    L.Offset = new Point(0, 0);
                }
            }
            // The handlers are reattached only after all selected layers have been updated.
            spnLayerOffsetX.ValueChanged += spnLayerOffsetX_ValueChanged;
            spnLayerOffsetY.ValueChanged += spnLayerOffsetY_ValueChanged;
            Root.VFB.Invalidate();
        }

        /// <summary>
        /// Writes the spinner's X into every selected layer and keeps each layer's own Y; for
        /// example, (5,3) and (7,8) with X set to 2 become (2,3) and (2,8).
        /// </summary>
        private void spnLayerOffsetX_ValueChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow R in layersGV.SelectedRows)
            {
                var L = Layers[R.Index];
                L.Offset = new Point(spnLayerOffsetX.IntValue, L.Offset.Y);
            }
            Root.VFB.Invalidate();
        }

        /// <summary>
        /// Mirrors the X handler: sets Y for every selected layer and keeps each layer's own X.
        /// </summary>
        private void spnLayerOffsetY_ValueChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow R in layersGV.SelectedRows)
            {
                var L = Layers[R.Index];
                L.Offset = new Point(L.Offset.X, spnLayerOffsetY.IntValue);
            }
            Root.VFB.Invalidate();
        }

        public override void Show()
        {
            // The window is shown with the main window's Wrapper as its owner.
            base.Show(Root.MainWindow.Wrapper);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container (the tooltip) before the base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
