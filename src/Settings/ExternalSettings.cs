/*
 * Edits the external application list on a working copy of Root.Settings.Apps. Read copies the
 * array into WorkingApps and fills the list view. New, edit and delete change only WorkingApps and
 * then rebuild every row, so row indices always match list indices. Write stores the copy as the
 * new array and has the toolbar rebuild its menu. Edit and delete act on the single selected row,
 * reached from buttons or a right-click menu that both need a selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
	internal class ExternalSettings : SettingsPage
	{
		private ListView lvApps;
		private MaxButton btnNew;
		private IContainer components;
		private ContextMenuStrip menu;
		private ToolStripMenuItem deleteToolStripMenuItem;
		private ToolStripMenuItem editToolStripMenuItem;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
        private Button btnEdit;
        private Button btnRemove;
        private CheckBox chkPhotoshop;

		/// <summary>
		/// Copying the list copies only references, so adding, removing or replacing entries leaves
		/// Root.Settings.Apps untouched until Write.
		/// </summary>
		private List<ExternalApplication> WorkingApps;

        public ExternalSettings()
		{
			this.InitializeComponent();
		}

		internal override void Read()
		{
			this.chkPhotoshop.Checked = Root.Settings.showPhotoshopIfAvailable;

			// don't mess with the original values
			this.WorkingApps = new List<ExternalApplication>(Root.Settings.Apps);

			this.Update_LV();
		}

		internal override void Write()
		{
			Root.Settings.showPhotoshopIfAvailable = this.chkPhotoshop.Checked;
			Root.Settings.Apps = this.WorkingApps.ToArray();

			// Runs after Apps is replaced, so the menu is built from the new list.
			Root.Toolbar.UpdateExternalApplicationsMenu();
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.lvApps = new ListView();
			this.columnHeader2 = new ColumnHeader();
			this.columnHeader3 = new ColumnHeader();
			this.btnNew = new MaxButton();
			this.menu = new ContextMenuStrip(this.components);
			this.editToolStripMenuItem = new ToolStripMenuItem();
			this.deleteToolStripMenuItem = new ToolStripMenuItem();
			this.btnEdit = new MaxButton();
			this.btnRemove = new MaxButton();
			this.chkPhotoshop = new CheckBox();
			this.menu.SuspendLayout();
			this.SuspendLayout();
			// 
			// lvApps
			// 
			this.lvApps.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvApps.Columns.AddRange(new ColumnHeader[] { this.columnHeader2, this.columnHeader3 });
			this.lvApps.FullRowSelect = true;
			this.lvApps.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.lvApps.HideSelection = false;
			this.lvApps.Location = new Point(3, 58);
			this.lvApps.Margin = new Padding(3, 0, 3, 3);
			this.lvApps.MultiSelect = false;
			this.lvApps.Name = "lvApps";
			this.lvApps.Size = new Size(294, 179);
			this.lvApps.TabIndex = 0;
			this.lvApps.UseCompatibleStateImageBehavior = false;
			this.lvApps.View = View.Details;
			this.lvApps.SelectedIndexChanged += new EventHandler(this.lvApps_SelectedIndexChanged);
			this.lvApps.MouseClick += new MouseEventHandler(this.lvApps_MouseClick);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Name";
			this.columnHeader2.Width = 85;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Description";
			this.columnHeader3.Width = 204;
			// 
			// btnNew
			// 
			this.btnNew.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnNew.Location = new Point(117, 33);
			this.btnNew.Margin = new Padding(0, 3, 0, 0);
			this.btnNew.Name = "btnNew";
			this.btnNew.Size = new Size(60, 25);
			this.btnNew.TabIndex = 1;
			this.btnNew.Text = "New...";
			this.btnNew.UseVisualStyleBackColor = false;
			this.btnNew.Click += new EventHandler(this.button1_Click);
			// 
			// menu
			// 
			this.menu.Items.AddRange(new ToolStripItem[] { this.editToolStripMenuItem, this.deleteToolStripMenuItem });
			this.menu.Name = "menu";
			this.menu.Size = new Size(153, 70);
			// 
			// editToolStripMenuItem
			// 
			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			this.editToolStripMenuItem.Size = new Size(152, 22);
			this.editToolStripMenuItem.Text = "Edit...";
			this.editToolStripMenuItem.Click += new EventHandler(this.editToolStripMenuItem_Click);
			// 
			// deleteToolStripMenuItem
			// 
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new Size(152, 22);
			this.deleteToolStripMenuItem.Text = "Delete";
			this.deleteToolStripMenuItem.Click += new EventHandler(this.deleteToolStripMenuItem_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnEdit.Enabled = false;
			this.btnEdit.Location = new Point(177, 33);
			this.btnEdit.Margin = new Padding(0, 3, 0, 0);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new Size(60, 25);
			this.btnEdit.TabIndex = 2;
			this.btnEdit.Text = "Edit...";
			this.btnEdit.UseVisualStyleBackColor = false;
			this.btnEdit.Click += new EventHandler(this.btnEdit_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnRemove.Enabled = false;
			this.btnRemove.Location = new Point(237, 33);
			this.btnRemove.Margin = new Padding(0, 3, 0, 0);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new Size(60, 25);
			this.btnRemove.TabIndex = 3;
			this.btnRemove.Text = "Remove";
			this.btnRemove.UseVisualStyleBackColor = false;
			this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
			// 
			// chkPhotoshop
			// 
			this.chkPhotoshop.AutoSize = true;
			this.chkPhotoshop.Location = new Point(3, 3);
			this.chkPhotoshop.Name = "chkPhotoshop";
			this.chkPhotoshop.Size = new Size(295, 17);
			this.chkPhotoshop.TabIndex = 4;
			this.chkPhotoshop.Text = "Show default 'Send to Photoshop' button if PS is installed";
			this.chkPhotoshop.UseVisualStyleBackColor = true;
			// 
			// ExternalSettings
			// 
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.Controls.Add(this.chkPhotoshop);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.lvApps);
			this.Controls.Add(this.btnNew);
			this.Name = "ExternalSettings";
			this.Size = new Size(300, 240);
			this.menu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// cancel is okay
            using (NewExternalApp newApp = new NewExternalApp())
            {
                newApp.ShowDialog(this);

                if (newApp.NewApp != null)
                {
                    // Appended at the end, so it becomes the last row after the rebuild.
                    this.WorkingApps.Add(newApp.NewApp);

                    this.Update_LV();
                }
            }
		}

		/// <summary>
		/// Rows are added in WorkingApps order, which lets SelectedIndices[0] index WorkingApps
		/// directly.
		/// </summary>
		private void Update_LV()
		{
			this.lvApps.Items.Clear();

			foreach (ExternalApplication app in this.WorkingApps)
			{
				this.lvApps.Items.Add(new ListViewItem(new string[] { app.Name, app.GetDescriptionString() }));
			}
		}

		private void lvApps_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
			{
				return;
			}

			// No menu without a selection, because Edit and Delete read SelectedIndices[0].
			if (this.lvApps.SelectedItems.Count == 0)
			{
				return;
			}

			this.menu.Show(this.lvApps, e.Location);
		}

		private void EditApp()
		{
			using (NewExternalApp dialog = new NewExternalApp())
			{
				// The dialog starts from the selected entry. A non-null result replaces that entry
				// in place, keeping its position.
				dialog.NewApp = this.WorkingApps[this.lvApps.SelectedIndices[0]];

				dialog.ShowDialog(this);

				if (dialog.NewApp != null)
				{
					int index = this.lvApps.SelectedIndices[0];

					this.WorkingApps.RemoveAt(index);
					this.WorkingApps.Insert(index, dialog.NewApp);

					this.Update_LV();
				}
			}
		}

		private void DeleteApp()
		{
			if (MessageBoxExt.ShowMessage(Resources.NewAppDeleteWarning, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
			{
				// Runs only when the user confirms with OK.
				this.WorkingApps.RemoveAt(this.lvApps.SelectedIndices[0]);

				this.Update_LV();
			}
		}

		#region event handlers

		// context menu
		private void editToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditApp();
		}

		// buttons
		private void btnEdit_Click(object sender, EventArgs e)
		{
			this.EditApp();
		}
		private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.DeleteApp();
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			this.DeleteApp();
		}

		private void lvApps_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Both buttons share one state: enabled only while a row is selected.
			this.btnEdit.Enabled = this.btnRemove.Enabled = (this.lvApps.SelectedIndices.Count > 0);
		}

		#endregion
	}
}
