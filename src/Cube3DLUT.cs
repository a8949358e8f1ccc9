/*
 * Reads a 3D lookup-table text file into a float table and passes it to native code, alongside a
 * dialog that collects feedback text. ParseCube3DLUTFile scans lines, checks the domain and size
 * entries, gathers three floats per data line, then calls Initialize. Initialize pads the grid and
 * calls Set_LUT, which pins the table and stores the handle that Create3DLUT returns. FeedbackForm
 * starts out cancelled and fills its text fields only on a successful submit.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VFBPlus2 {
	public class Cube3DLUT {
		public string Name;
		public string Filename;
		public int Size;
		internal float[] table;
		/// <summary>
		/// Holds the value Create3DLUT returned; each Set_LUT call replaces it.
		/// </summary>
		internal int lutHandle;

		[DllImport("VFBPlus2.dlx", EntryPoint = "Create3DLUT")]
		private static extern unsafe int Create3DLUT(int p0, float* p1);

		public Cube3DLUT() {}

		/// <summary>
		/// Builds a (size+1)^3 grid, repeating the last sample along each axis, so values needs at
		/// least size^3*3 floats with the third coordinate varying fastest. With size 2, 27 points
		/// (81 floats) are written, and r=2 reads from rf=1.
		/// </summary>
		public void Initialize(int size, float[] values) {
			int size1 = size + 1;
			table = new float[size1 * size1 * size1 * 3];
			Size = size;
			int index = 0;
			for(int r = 0; r < size1; r++) {
				int rf = r == size ? r - 1 : r;
				for(int g = 0; g <= size; g++) {
					int gf = g == size ? g - 1 : g;
					for(int b = 0; b <= size; b++) {
						int bf = b == size ? b - 1 : b;
						// Example with size 2 and rf=1, gf=0, bf=1: (1 + 0 + 4) * 3 = 15.
						int valueIndex = ((bf + gf * size + rf * size * size) * 3);
						table[index] = values[valueIndex];
						table[index + 1] = values[valueIndex + 1];
						table[index + 2] = values[valueIndex + 2];
						index += 3;
					}
				}
			}
			Set_LUT();
		}

		public unsafe void Set_LUT() {
			// The array is pinned only while the native call runs.
			fixed (float* t = table) {
				lutHandle = Create3DLUT(Size, t);
			}
		}
	}

	public class FeedbackForm: Controls.FloatingWindow {
		internal bool cancelled;
		internal string actualText;
		internal string expectedText;
		internal string senderText;
		internal string receiverText;
		/// <summary>
		/// If both the actual and expected boxes are empty, the form stays open and nothing is
		/// recorded.
		/// </summary>
		private void OnSubmitClick(object sender, EventArgs e) {
			if(string.IsNullOrEmpty(actualTextBox.Text) && string.IsNullOrEmpty(expectedTextBox.Text)) {
				return;
			}
			cancelled = false;
			actualText = actualTextBox.Text;
			expectedText = expectedTextBox.Text;
			senderText = sendersTextBox.Text;
			receiverText = receiversTextBox.Text;
			Close();
		}

		private void OnCancelClick(object sender, EventArgs e) {
			cancelled = true;
			Close();
		}

		private void OnInfoLinkClick(object sender, EventArgs e) {
			MessageBox.Show(av.pg(), av.qo());
		}
		private IContainer components;
		private Button submitButton;
		private Button cancelButton;
		private Label headerLabel;
		private Controls.MaxTextBox actualTextBox;
		private Controls.MaxTextBox expectedTextBox;
		private Label receiversLabel;
		private Label expectedLabel;
		private Label sendersLabel;
		private LinkLabel infoLinkLabel;
		internal Controls.MaxTextBox receiversTextBox;
		internal Controls.MaxTextBox sendersTextBox;

		public FeedbackForm() {
			InitializeComponent();
			StartPosition = FormStartPosition.CenterParent;
			// Closing by any route other than submit reports a cancel.
			cancelled = true;
		}

		protected override void Dispose(bool disposing) {
			if((disposing) && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			submitButton = new Button();
			cancelButton = new Button();
			headerLabel = new Label();
			actualTextBox = new Controls.MaxTextBox();
			expectedTextBox = new Controls.MaxTextBox();
			receiversLabel = new Label();
			receiversTextBox = new Controls.MaxTextBox();
			expectedLabel = new Label();
			sendersTextBox = new Controls.MaxTextBox();
			sendersLabel = new Label();
			infoLinkLabel = new LinkLabel();
			this.SuspendLayout();
			submitButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			submitButton.FlatStyle = FlatStyle.Popup;
			submitButton.Location = new Point(279, 404);
			submitButton.Name = bm.yc(-5542496);
			submitButton.Size = new Size(80, 25);
			submitButton.TabIndex = 0;
			submitButton.Text = bm.yc(-5542478);
			submitButton.UseVisualStyleBackColor = false;
			submitButton.Click += new EventHandler(OnSubmitClick);
			cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			cancelButton.FlatStyle = FlatStyle.Popup;
			cancelButton.Location = new Point(365, 404);
			cancelButton.Name = bm.yc(-5544497);
			cancelButton.Size = new Size(80, 25);
			cancelButton.TabIndex = 1;
			cancelButton.Text = bm.yc(-5544481);
			cancelButton.UseVisualStyleBackColor = false;
			cancelButton.Click += new EventHandler(OnCancelClick);
			headerLabel.Location = new Point(12, 11);
			headerLabel.Name = bm.yc(-5542471);
			headerLabel.Size = new Size(433, 29);
			headerLabel.TabIndex = 13;
			headerLabel.Text = bm.yc(-5542518);
			actualTextBox.Anchor = (((AnchorStyles.Top | AnchorStyles.Left)
				| AnchorStyles.Right));
			actualTextBox.Location = new Point(12, 43);
			actualTextBox.Multiline = true;
			actualTextBox.Name = bm.yc(-5542613);
			actualTextBox.Size = new Size(433, 139);
			actualTextBox.TabIndex = 14;
			expectedTextBox.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
				| (AnchorStyles.Left | AnchorStyles.Right)));
			expectedTextBox.Location = new Point(12, 207);
			expectedTextBox.Multiline = true;
			expectedTextBox.Name = bm.yc(-5542604);
			expectedTextBox.Size = new Size(433, 149);
			expectedTextBox.TabIndex = 16;
			receiversLabel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			receiversLabel.AutoSize = true;
			receiversLabel.Location = new Point(169, 360);
			receiversLabel.Name = bm.yc(-5542648);
			receiversLabel.Size = new Size(202, 13);
			receiversLabel.TabIndex = 17;
			receiversLabel.Text = bm.yc(-5542635);
			receiversTextBox.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			receiversTextBox.Location = new Point(172, 376);
			receiversTextBox.Name = bm.yc(-5542581);
			receiversTextBox.Size = new Size(273, 20);
			receiversTextBox.TabIndex = 18;
			expectedLabel.Location = new Point(12, 188);
			expectedLabel.Name = bm.yc(-5542571);
			expectedLabel.Size = new Size(314, 29);
			expectedLabel.TabIndex = 15;
			expectedLabel.Text = bm.yc(-5542234);
			sendersTextBox.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left)
				| AnchorStyles.Right);
			sendersTextBox.Location = new Point(15, 376);
			sendersTextBox.Name = bm.yc(-5542261);
			sendersTextBox.Size = new Size(151, 20);
			sendersTextBox.TabIndex = 19;
			sendersLabel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			sendersLabel.AutoSize = true;
			sendersLabel.Location = new Point(12, 360);
			sendersLabel.Name = bm.yc(-5542252);
			sendersLabel.Size = new Size(84, 13);
			sendersLabel.TabIndex = 20;
			sendersLabel.Text = bm.yc(-5542175);
			infoLinkLabel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			infoLinkLabel.AutoSize = true;
			infoLinkLabel.Location = new Point(12, 410);
			infoLinkLabel.Name = bm.yc(-5542152);
			infoLinkLabel.Size = new Size(126, 13);
			infoLinkLabel.TabIndex = 21;
			infoLinkLabel.TabStop = true;
			infoLinkLabel.Text = bm.yc(-5542196);
			infoLinkLabel.Click += new EventHandler(OnInfoLinkClick);
			AutoScaleDimensions = new SizeF(6.0F, 13.0F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(457, 440);
			Controls.Add(infoLinkLabel);
			Controls.Add(sendersLabel);
			Controls.Add(sendersTextBox);
			Controls.Add(receiversTextBox);
			Controls.Add(receiversLabel);
			Controls.Add(expectedTextBox);
			Controls.Add(expectedLabel);
			Controls.Add(actualTextBox);
			Controls.Add(headerLabel);
			Controls.Add(cancelButton);
			Controls.Add(submitButton);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = bm.yc(-5542356);
			ShowIcon = false;
			SizeGripStyle = SizeGripStyle.Hide;
			Text = bm.yc(-5542397);
			TopMost = true;
			ResumeLayout(false);
			PerformLayout();
		}
	}

	public class LUT_Manager {
		public LUT_Manager() {}

		/// <summary>
		/// Drops empty pieces and skips the first piece, which is the keyword. With fewer than four
		/// pieces, all three values stay 0.
		/// </summary>
		public static float[] ParseDomain(string input) {
			float[] domain = new float[3];
			string[] strDomainGroup = input.Split(new string[] { bm.yc(-5540890) }, StringSplitOptions.RemoveEmptyEntries);
			if(strDomainGroup.Length >= 4) {
				domain[0] = float.Parse(strDomainGroup[1], CultureInfo.InvariantCulture);
				domain[1] = float.Parse(strDomainGroup[2], CultureInfo.InvariantCulture);
				domain[2] = float.Parse(strDomainGroup[3], CultureInfo.InvariantCulture);
			}
			return domain;
		}

		/// <summary>
		/// Skips lines that have the comment prefix or fewer than three characters. Data lines
		/// count only after the size line. With size 17, the table needs 17*17*17*3 = 14739 floats.
		/// </summary>
		public static Cube3DLUT ParseCube3DLUTFile(string filename) {
			if(!File.Exists(filename)) {
				throw new Exception(string.Format(av.qk(), filename));
			}
			Cube3DLUT LUT_Data = new Cube3DLUT();
			LUT_Data.Filename = filename;
			string[] strLines = File.ReadAllLines(filename);
			bool blnSizeFound = false;
			List<float> values = new List<float>();
			int nSize = 0;
			char[] RGBSplit = { ' ', '\t' };
			foreach(string strLine in strLines) {
				if(!strLine.StartsWith(bm.yc(-5541032)) && strLine.Length >= 3) {
					if(strLine.StartsWith(bm.yc(-5538656))) {
						// Takes the text after the first six characters and strips surrounding
						// quotes.
						LUT_Data.Name = strLine.Substring(6).Trim('\"');
					} else if(strLine.StartsWith(bm.yc(-5538644))) {
						float[] minDomain = ParseDomain(strLine);
						// The minimum must be exactly 0 on all three axes, and the maximum exactly
						// 1.
						if(minDomain[0] != 0f || minDomain[1] != 0f || minDomain[2] != 0f) {
							throw new Exception(av.qi());
						}
					} else if(strLine.StartsWith(bm.yc(-5538627))) {
						float[] maxDomain = ParseDomain(strLine);
						if(maxDomain[0] != 1.0f || maxDomain[1] != 1.0f || maxDomain[2] != 1.0f) {
							throw new Exception(av.qi());
						}
					} else if(strLine.StartsWith(bm.yc(-5538670))) {
						// Files containing this entry are rejected outright.
						throw new Exception(av.qh());
					} else if(strLine.StartsWith(bm.yc(-5538592))) {
						// Parses the text after the first twelve characters in the current
						// culture. A later size line overrides this one, but values gathered so
						// far are kept.
						nSize = int.Parse(strLine.Substring(12).Trim());
						blnSizeFound = true;
					} else if(blnSizeFound) {
						// The first three fields, separated by any run of spaces or tabs, must be
						// numbers and are stored in reverse order.
						string[] RGBGroup = strLine.Split(RGBSplit, StringSplitOptions.RemoveEmptyEntries);
						values.Add(float.Parse(RGBGroup[2], CultureInfo.InvariantCulture));
						values.Add(float.Parse(RGBGroup[1], CultureInfo.InvariantCulture));
						values.Add(float.Parse(RGBGroup[0], CultureInfo.InvariantCulture));
					}
				}
			}
			if(!blnSizeFound) {
				throw new Exception(av.qj());
			}
			if(values.Count != nSize * nSize * nSize * 3) {
				throw new Exception(string.Format(av.qn(), nSize * nSize * nSize * 3, values.Count));
			}
			LUT_Data.Initialize(nSize, values.ToArray());
			return LUT_Data;
		}
	}
}
