using System.ComponentModel;

namespace VFBPlus2.Settings
{
	/// <summary>
	/// SettingsForm calls Read after building its pages and after a reset. It calls Write on every
	/// page when OK is pressed.
	/// </summary>
	public class SettingsPage: System.Windows.Forms.UserControl 
	{	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public SettingsPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// This does nothing here; each page overrides it.
		/// </summary>
		internal virtual void Read()
		{		
		}

		internal virtual void Write()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			// 
			// SettingsPage
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

		}
		#endregion
	}
}
