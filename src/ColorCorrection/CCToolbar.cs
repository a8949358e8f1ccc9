/*
 * Shows a row of toggle and icon buttons that edit the color-correction info held by a CCHostForm
 * and report each edit to listeners through events. The per-image (unique) versus global toggle,
 * cam link, sRGB, clamp display, copy/paste through a static buffer, save/load to file and reset
 * all act on that one info object. ColorInfoChanged carries the info listeners should now use,
 * while ColorInfoInvalidated means the current info was changed in place. Cam link and clamp
 * states are written to Root.Settings when toggled. UpdateUI pulls the checkbox states back from
 * the info without raising these events.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.ColorCorrection
{
	public partial class CCToolbar : UserControl, IVfbPlusControl
	{
		private CCHostForm host;

		internal event EventHandler CamLinkStateChanged;
		private void OnCamLinkStateChanged()
		{
			if( CamLinkStateChanged != null )
				CamLinkStateChanged( this, EventArgs.Empty );
		}
		internal event EventHandler ResetAll;
		internal event EventHandler ColorInfoInvalidated;
		private void OnColorInfoInvalidated()
		{
			if( ColorInfoInvalidated != null )
				ColorInfoInvalidated( this, EventArgs.Empty );
		}
		internal event EventHandler<ColorInfoEventArgs> ColorInfoChanged;
		private void OnColorInfoChanged( ColorInfo newInfo )
		{
			if( ColorInfoChanged != null )
				ColorInfoChanged( this, new ColorInfoEventArgs( newInfo ) );
		}


		public CCToolbar( CCHostForm host )
		{
			this.host = host;
			InitializeComponent();

			#region Checkbuttons
			chkUnique = new CheckButton();
			chkCamLink = new CheckButton();
			chkSRGB = new CheckButton();
			chkClamp = new CheckButton();

			chkUnique.Text = Resources.CCToolbarUnique;
			// Initial states are set before the CheckedChanged handlers are attached, so loading
			// them from settings does not save settings or raise events.
			chkClamp.Checked = Root.Settings.showClamped;
			chkCamLink.Checked = Root.Settings.camLink;

			chkSRGB.CheckedChanged += chkSRGB_CheckedChanged;
			chkUnique.CheckedChanged += chkUnique_CheckedChanged;
			chkClamp.CheckedChanged += chkClamp_CheckedChanged;
			chkCamLink.CheckedChanged += chkCamLink_CheckedChanged;
			#endregion

			btnCopy = new MaxButton();
			btnPaste = new MaxButton();
			btnSave = new MaxButton();
			btnLoad = new MaxButton();
			btnReset = new MaxButton();
			btnPaste.Enabled = false;

			// Docked controls keep the width from these bounds while their height follows the
			// toolbar, and the Fill control ignores them.
			int h = Dpi.Scale(20);
			chkUnique.Bounds = new Rectangle( 0, 0, 10, h );
			chkSRGB.Bounds = new Rectangle( 3 * 11, 0, Dpi.Scale(27), h );

			chkCamLink.Bounds = new Rectangle( 3 * h, 0, h, h );
			btnCopy.Bounds = new Rectangle( 4 * h, 0, h, h );
			btnPaste.Bounds = new Rectangle( 5 * h, 0, h, h );
			btnReset.Bounds = new Rectangle( 3 * h, 0, h, h );
			chkClamp.Bounds = new Rectangle( h * 6, 0, h, h );
			btnSave.Bounds = new Rectangle( h * 7, 0, h, h );
			btnLoad.Bounds = new Rectangle( h * 8, 0, h, h );

			btnCopy.Click += btnCopy_Click;
			btnPaste.Click += btnPaste_Click;
			btnSave.Click += btnSave_Click;
			btnLoad.Click += btnLoad_Click;
			btnReset.Click += btnReset_Click;

			btnReset.Image = Root.IconProvider.GetIcon( 83 );
			btnCopy.Image = Root.IconProvider.GetIcon( 74 );
			btnPaste.Image = Root.IconProvider.GetIcon( 76 );
			btnLoad.Image = Root.IconProvider.GetIcon( 31 );
			btnSave.Image = Root.IconProvider.GetIcon( 30 );
			chkClamp.Image = Root.IconProvider.GetIcon( 37 );
			chkSRGB.Image = Root.IconProvider.GetIcon( 66 );
			chkCamLink.Image = Root.IconProvider.GetIcon( 77 );

			btnReset.Dock = DockStyle.Right;
			btnLoad.Dock = DockStyle.Right;
			btnSave.Dock = DockStyle.Right;
			btnPaste.Dock = DockStyle.Right;
			btnCopy.Dock = DockStyle.Right;
			chkClamp.Dock = DockStyle.Right;
			chkSRGB.Dock = DockStyle.Right;
			chkCamLink.Dock = DockStyle.Right;
			chkUnique.Dock = DockStyle.Fill;

			toolTip.SetToolTip( btnLoad, Resources.CCToolbarLoadTT );
			toolTip.SetToolTip( btnSave, Resources.CCToolbarSaveTT );
			toolTip.SetToolTip( btnReset, Resources.CCToolbarResetTT );
			toolTip.SetToolTip( btnCopy, Resources.CCToolbarCopyTT );
			toolTip.SetToolTip( btnPaste, Resources.CCToolbarPasteTT );
			toolTip.SetToolTip( chkClamp, Resources.CCToolbarClampTT );
			toolTip.SetToolTip( chkUnique, Resources.CCToolbarUniqueTT );
			toolTip.SetToolTip( chkSRGB, Resources.CCToolbarSRGB );
			toolTip.SetToolTip( chkCamLink, Resources.CCToolbarCamLinkTT );

			btnCopy.FrameOnMouseOverOnly = btnPaste.FrameOnMouseOverOnly =
				btnSave.FrameOnMouseOverOnly = btnLoad.FrameOnMouseOverOnly =
				btnReset.FrameOnMouseOverOnly = true;

			chkUnique.FrameOnMouseOverOnly = chkCamLink.FrameOnMouseOverOnly =
				chkSRGB.FrameOnMouseOverOnly = chkClamp.FrameOnMouseOverOnly = true;

			// Docking is laid out in reverse order of this list, so btnReset sits at the far right
			// and the Fill control chkUnique takes whatever width is left.
			this.Controls.AddRange( new Control[] {
				chkUnique, chkCamLink, chkSRGB, chkClamp, btnCopy, btnPaste,
				btnSave, btnLoad, btnReset
			} );
		}

		#region Camlink
		public bool IsCamLinkActive
		{
			get { return this.chkCamLink.Checked; }
			set
			{
				// Assigns only on a real change, so setting the current value never reaches
				// chkCamLink_CheckedChanged.
				if( this.chkCamLink.Checked != value )
					this.chkCamLink.Checked = value;
			}
		}
		private void chkCamLink_CheckedChanged( object sender, EventArgs e )
		{
			// The setting is always saved, but listeners and the other windows are refreshed only
			// while the global info is in use.
			Root.Settings.camLink = this.chkCamLink.Checked;
			Root.Settings.Save();
			if( !( this.chkUnique.Checked ) )
			{
				OnCamLinkStateChanged();
				Root.CCHostForm.UpdateUI(); // Sync checkboxes
				Root.Toolbar.UpdateStamperandCCIcons();
				Root.VFB.OnColorCorrectionChanged();
			}
		}
		#endregion

		#region Copy and Paste Buttons
		void btnCopy_Click( object sender, EventArgs e )
		{
			// The buffer gets a clone rather than CCInfo itself, and the paste button only becomes
			// enabled after a copy from this toolbar.
			ColorInfo.ClipboardBuffer = this.CCInfo.Clone() as ColorInfo;
			this.btnPaste.Enabled = true;
			this.btnPaste.Image = Root.IconProvider.GetIcon( 75 );
		}

		void btnPaste_Click( object sender, EventArgs e )
		{
			// Paste overwrites the existing instance and then announces that same instance.
			this.CCInfo.CopyFrom( ColorInfo.ClipboardBuffer );
			OnColorInfoChanged( this.CCInfo );
		}
		#endregion

		#region Interface
		public void UpdateInterfaceColors()
		{
			this.BackColor = Root.BackColor;
			this.ForeColor = Root.ForeColor;
		}
		#endregion

		#region Default
		void btnReset_Click( object sender, EventArgs e )
		{
			if( MessageBoxExt.ShowMessage( Resources.CCToolbarResetWarning,
				MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation ) == DialogResult.OK )
			{
				// If sRGB was checked, this runs chkSRGB_CheckedChanged and raises
				// ColorInfoInvalidated before ResetAll is raised.
				chkSRGB.Checked = false;
				if( ResetAll != null ) ResetAll( this, EventArgs.Empty );
			}
		}
		#endregion

		#region Save CC Info
		internal bool SaveCCFile( string filename )
		{
			// Null or empty asks the user. Returns false on cancel, a missing folder or a file that
			// cannot be written.
			if( String.IsNullOrEmpty( filename ) )
			{
				filename = Helpers.GetSaveFilename( FileCategory.ColorInfo );
			}
			if( String.IsNullOrEmpty( filename ) || !Directory.Exists( Path.GetDirectoryName( filename ) ) )
				return false;

			try
			{
				this.CCInfo.SaveToFile( filename );
			}
			catch
			{
				// Any failure while writing returns false without a message, whereas a failed load
				// shows an error.
				return false;
			}
			return true;
		}

		void btnSave_Click( object sender, EventArgs e )
		{
			SaveCCFile( null );
		}
		#endregion

		#region Load CC
		internal bool LoadCCFile( string filename )
		{
			// Null or empty opens a file dialog, and a cancelled dialog returns false.
			if( String.IsNullOrEmpty( filename ) )
			{
				filename = Helpers.GetOpenFilename( FileCategory.ColorInfo );
				if( String.IsNullOrEmpty( filename ) )
					return false;
			}

			// A path that does not exist returns false quietly, and only a file that fails to
			// parse shows an error.
			if( !File.Exists( filename ) )
				return false;

			try
			{
				CCInfo.LoadFromFile( filename );
			}
			catch
			{
				MessageBoxExt.ShowError( Resources.CCInfoInvalid );
				return false;
			}
			// Loaded into the existing instance, as a paste is, and announced the same way.
			OnColorInfoChanged( this.CCInfo );
			return true;
		}

		void btnLoad_Click( object sender, EventArgs e )
		{
			LoadCCFile( String.Empty );
		}
		#endregion

		#region Unique
		void chkUnique_CheckedChanged( object sender, EventArgs e )
		{
			ColorInfo newInfo;
			// Checking the box gives listeners a fresh clone of the current info. Unchecking
			// raises CamLinkStateChanged first and then hands over the shared ColorInfo.Global.
			// Neither branch replaces host.CCInfo here.
			if( this.chkUnique.Checked )
			{
				// unique
				newInfo = this.CCInfo.Clone() as ColorInfo;
			}
			else
			{
				OnCamLinkStateChanged();
				// global
				newInfo = ColorInfo.Global;
			}
			OnColorInfoChanged( newInfo );
		}
		#endregion

		#region SRGB
		void chkSRGB_CheckedChanged( object sender, EventArgs e )
		{
			// Returns early when the info already matches, so no invalidation is raised for a
			// state that has not changed.
			if( CCInfo.SRGB == chkSRGB.Checked ) return;

			this.CCInfo.SRGB = chkSRGB.Checked;

			OnColorInfoInvalidated();
		}
		#endregion

		#region Clamp
		void chkClamp_CheckedChanged( object sender, EventArgs e )
		{
			Root.Settings.showClamped = chkClamp.Checked;

			// Invalidation is raised before the setting is saved.
			OnColorInfoInvalidated();
			Root.Settings.Save();
		}
		#endregion

		/// <summary>
		/// Syncs this UI, doesn't sync VFB values
		/// </summary>
		internal void UpdateUI()
		{
			// Detached while syncing, because setting chkUnique from CCInfo would otherwise clone
			// the info and announce it as new. Each removal is paired with the later re-add, so
			// the handlers are never attached twice.
			chkUnique.CheckedChanged -= chkUnique_CheckedChanged;
			chkSRGB.CheckedChanged -= chkSRGB_CheckedChanged;

			chkUnique.Checked = this.CCInfo.IsUnique();
			chkSRGB.Checked = this.CCInfo.SRGB;

			chkUnique.CheckedChanged += chkUnique_CheckedChanged;
			chkSRGB.CheckedChanged += chkSRGB_CheckedChanged;
		}

		#region Properties
		/// <summary>
		/// Read from the host on every access, so it always reflects whichever instance the host
		/// holds at the time.
		/// </summary>
		ColorInfo CCInfo { get { return host.CCInfo; } }
		public bool IsUnique
		{
			get { return chkUnique.Checked; }
			set
			{
				// A real change goes through chkUnique_CheckedChanged and raises the same events
				// as a click.
				if( chkUnique.Checked != value ) chkUnique.Checked = value;
			}
		}
		#endregion
	}
}
