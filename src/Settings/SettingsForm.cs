/*
 * Shows a preferences dialog in which a tree on the left picks one of eleven settings pages, and
 * the chosen page fills the right panel. Every page reads its values from Root.Settings when the
 * form is built. Only Ok writes the pages back, stores the open page and the window bounds, saves,
 * and signals the change. Each tree node's tag holds a page index as a string, so it must match
 * that page's position in pages, and a tag of -1 marks a header with no page. The first page to
 * open comes from the saved setting or from the int constructor, and it is loaded in OnShown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
	public class SettingsForm : FloatingWindow
	{
		/// <summary>
		/// Indexed by the tree node tags, so the Gamma node's tag "10" picks the last entry.
		/// </summary>
		SettingsPage[] pages;
		// -1 until a page is loaded, so the first selection of any page loads it.
		int currentPage = -1;
		int firstPage;

		public SettingsForm() :base()
		{
			suppressClosing = false;
			this.StartPosition = FormStartPosition.CenterParent;

			InitializeComponent();

			this.Text = Resources.VFBPlusTitle + Resources.VFBPlusVersion +" Preferences";

			pages = new SettingsPage[] 
			{   
                new GeneralSettings(), 
				new DisplaySettings(),
				new CCSettings(), 
				new HistorySettings(), 
				new OutputSettings(),
				new StamperSettings(),
				new ExternalSettings(),				
				new VraySettings(), 
				new AdvancedSettings(),
				new AboutSettings(),
                new GammaSettings()
			};

			tvPrefs.ExpandAll();

			Read();

			firstPage = Root.Settings.lastSettingsPage;

			if (Root.Settings.PreferencesBounds != Rectangle.Empty)
			{
				StartPosition = FormStartPosition.Manual;
				this.Bounds = Root.Settings.PreferencesBounds;
			}
		}

		/// <summary>
		/// this() runs first and sets firstPage from the saved setting, so the index given here
		/// replaces it.
		/// </summary>
		public SettingsForm(int pageIndex) : this()
		{
			firstPage = pageIndex;
		}

		/// <summary>
		/// Searches depth-first and compares tags as strings, so tag 10 is found under the Color
		/// Correction node. A null collection starts the search at the tree root, and the method
		/// returns null when no node matches.
		/// </summary>
		TreeNode GetNodeByTag(TreeNodeCollection nodes, int tag)
		{
			string stag = tag.ToString();
			if (nodes == null)
				nodes = tvPrefs.Nodes;

			foreach (TreeNode nd in nodes)
			{
				if (nd.Tag.ToString() == stag)
					return nd;

				TreeNode child = GetNodeByTag(nd.Nodes, tag);
				if (child != null)
					return child;
			}
			return null;
		}

		internal void Read()
		{
			foreach (SettingsPage page in pages)
				page.Read();
		}

		internal void LoadPage(int index)
		{
			currentPage = index;
			labTitle.Text = tvPrefs.SelectedNode.Text;

			// Clearing only detaches the previous page, so that page keeps its edited values until
			// Ok writes them.
			pnlPage.Controls.Clear();

			pages[index].Dock = DockStyle.Fill;
			pnlPage.Controls.Add(pages[index]);		
		}

		private void tvPrefs_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (tvPrefs.SelectedNode == null)
				return;

			int page = int.Parse((string)tvPrefs.SelectedNode.Tag);

			// Skips the header node tagged -1 and reselection of the page already open.
			if (page == currentPage || page < 0)
				return;
			
			LoadPage(page);
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			foreach (SettingsPage page in pages)
				page.Write();
			
			// Stays -1 if no page was ever loaded, so the next opening of the form selects no
			// page.
			Root.Settings.lastSettingsPage = currentPage;
			Root.Settings.PreferencesBounds = Bounds;
			
			Root.Settings.Save();
			Root.OnSettingsChanged();
            Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnReset_Click(object sender, EventArgs e)
		{
			DialogResult rslt = MessageBoxExt.ShowMessage(Resources.SettingsReset, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
			if (rslt == DialogResult.OK)
			{
				// The fresh settings are saved at once with both eula flags kept set, and then
				// Read refreshes every page from them.
				Root.Settings = new SettingsClass();
                Root.Settings.eulaApproved = true;
                Root.Settings.eulaApproved28 = true;
				Root.Settings.Save();
				Read();
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			if (firstPage > -1)
			{
				// Selecting the node fires AfterSelect only when the selection changes, so LoadPage
				// is called here as well.
				tvPrefs.SelectedNode = GetNodeByTag(null, firstPage);
				tvPrefs.SelectedNode.EnsureVisible();
				LoadPage(firstPage);			
			}
		}

		private void lnkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
            try
            {
                System.Diagnostics.Process.Start("http://www.vfbplus-help.example/VFBPlusHelp/");
            }
            catch (Exception ex)
            {
                MessageBoxExt.ShowError("Failed to launch website. Exception: " + ex);
            }
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				// Pages not on show are detached, so the form does not dispose them.
				foreach (SettingsPage page in pages)
					page.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tvPrefs = new System.Windows.Forms.TreeView();
            System.Windows.Forms.TreeNode ndGeneral = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndDisplay = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndGamma = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndCC = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndHistory = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndOutput = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndStamper = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndExt = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndVray = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndRender = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndAdvanced = new System.Windows.Forms.TreeNode();
            System.Windows.Forms.TreeNode ndAbout = new System.Windows.Forms.TreeNode();
            this.pnlPage = new System.Windows.Forms.Panel();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.labTitle = new System.Windows.Forms.Label();
            this.btnReset = new System.Windows.Forms.Button();
            this.lnkHelp = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // tvPrefs
            // 
            this.tvPrefs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tvPrefs.Location = global::VFBPlus2.Dpi.Scale(new System.Drawing.Point(16, 15));
            this.tvPrefs.Margin = new System.Windows.Forms.Padding(4);
            this.tvPrefs.Name = "tvPrefs";
            ndGeneral.Name = "ndGeneral";
            ndGeneral.Tag = "0";
            ndGeneral.Text = "General";
            ndDisplay.Name = "ndDisplay";
            ndDisplay.Tag = "1";
            ndDisplay.Text = "Display";
            ndGamma.Name = "ndGamma";
            ndGamma.Tag = "10";
            ndGamma.Text = "Gamma";
            ndCC.Name = "ndCC";
            ndCC.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ndGamma});
            ndCC.Tag = "2";
            ndCC.Text = "Color Correction";
            ndHistory.Name = "ndHistory";
            ndHistory.Tag = "3";
            ndHistory.Text = "History";
            ndOutput.Name = "ndOutput";
            ndOutput.Tag = "4";
            ndOutput.Text = "Output";
            ndStamper.Name = "ndStamper";
            ndStamper.Tag = "5";
            ndStamper.Text = "Stamper";
            ndExt.Name = "ndExt";
            ndExt.Tag = "6";
            ndExt.Text = "External Programs";
            ndVray.Name = "ndVray";
            ndVray.Tag = "7";
            ndVray.Text = "V-Ray";
            ndRender.Name = "ndRender";
            ndRender.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ndVray});
            ndRender.Tag = "-1";
            ndRender.Text = "Renderer Specific";
            ndAdvanced.Name = "ndAdvanced";
            ndAdvanced.Tag = "8";
            ndAdvanced.Text = "Advanced";
            ndAbout.Name = "ndAbout";
            ndAbout.Tag = "9";
            ndAbout.Text = "About VFB+";
            this.tvPrefs.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ndGeneral,
            ndDisplay,
            ndCC,
            ndHistory,
            ndOutput,
            ndStamper,
            ndExt,
            ndRender,
            ndAdvanced,
            ndAbout});
            this.tvPrefs.Size = global::VFBPlus2.Dpi.Scale(new System.Drawing.Size(180, 361));
            this.tvPrefs.TabIndex = 0;
            this.tvPrefs.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPrefs_AfterSelect);
            // 
            // pnlPage
            // 
            this.pnlPage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlPage.Location = global::VFBPlus2.Dpi.Scale(new System.Drawing.Point(205, 50));
            this.pnlPage.Margin = new System.Windows.Forms.Padding(4);
            this.pnlPage.Name = "pnlPage";
            this.pnlPage.Size = global::VFBPlus2.Dpi.Scale(new System.Drawing.Size(407, 326));
            this.pnlPage.TabIndex = 1;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = global::VFBPlus2.Dpi.Scale(new System.Drawing.Point(421, 384));
            this.btnOk.Margin = new System.Windows.Forms.Padding(4);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = global::VFBPlus2.Dpi.Scale(new System.Drawing.Size(93, 31));
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = false;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = global::VFBPlus2.Dpi.Scale(new System.Drawing.Point(523, 384));
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = global::VFBPlus2.Dpi.Scale(new System.Drawing.Size(93, 31));
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // labTitle
            // 
            this.labTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labTitle.BackColor = System.Drawing.SystemColors.Highlight;
            this.labTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labTitle.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.labTitle.Location = global::VFBPlus2.Dpi.Scale(new System.Drawing.Point(205, 16));
            this.labTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labTitle.Name = "labTitle";
            this.labTitle.Size = global::VFBPlus2.Dpi.Scale(new System.Drawing.Size(408, 31));
            this.labTitle.TabIndex = 4;
            this.labTitle.Text = "Title";
            this.labTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnReset
            // 
            this.btnReset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnReset.Location = global::VFBPlus2.Dpi.Scale(new System.Drawing.Point(17, 384));
            this.btnReset.Margin = new System.Windows.Forms.Padding(4);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = global::VFBPlus2.Dpi.Scale(new System.Drawing.Size(118, 31));
            this.btnReset.TabIndex = 5;
            this.btnReset.Text = "Reset all to default";
            this.btnReset.UseVisualStyleBackColor = false;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // lnkHelp
            // 
            this.lnkHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lnkHelp.AutoSize = true;
            this.lnkHelp.Location = global::VFBPlus2.Dpi.Scale(new System.Drawing.Point(142, 393));
            this.lnkHelp.Name = "lnkHelp";
            this.lnkHelp.Size = global::VFBPlus2.Dpi.Scale(new System.Drawing.Size(71, 13));
            this.lnkHelp.TabIndex = 6;
            this.lnkHelp.TabStop = true;
            this.lnkHelp.Text = "Online Help...";
            this.lnkHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkHelp_LinkClicked);
            // 
            // SettingsForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = global::VFBPlus2.Dpi.Scale(new System.Drawing.Size(629, 440));
            this.Controls.Add(this.lnkHelp);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.labTitle);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.pnlPage);
            this.Controls.Add(this.tvPrefs);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = global::VFBPlus2.Dpi.Scale(new System.Drawing.Size(634, 480));
            this.Name = "SettingsForm";
            this.Text = "Preferences";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView tvPrefs;
		private System.Windows.Forms.Panel pnlPage;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label labTitle;
		private System.Windows.Forms.Button btnReset;
		private System.Windows.Forms.LinkLabel lnkHelp;
	}
}
