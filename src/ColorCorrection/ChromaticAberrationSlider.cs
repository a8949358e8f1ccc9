/*
 * Adds three small R, G and B toggle buttons to a ParameterSlider, placed just left of its spinner
 * and read or set through UseR, UseG and UseB. Any toggle raises ChannelsChanged, and ResetValue
 * turns all three on with a single event before resetting the base value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;
namespace VFBPlus2.ColorCorrection
{
    internal class ChromaticAberrationSlider : ParameterSlider
    {
        CheckButton chkG;
        CheckButton chkB;
        CheckButton chkR;
        public ChromaticAberrationSlider(float min, float max, float step, float def, float sliderMin, float sliderMax) : base(min, max, step, def, sliderMin, sliderMax)
        {
            AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();
            // This runs after InitializeComponent because chkR must already exist; the one
            // pixel-unit Font is shared by all three buttons.
            Font smallFont = new Font(chkR.Font.FontFamily, Dpi.Scale(7.5f), GraphicsUnit.Pixel);
            chkR.Font = chkG.Font = chkB.Font = smallFont;
        }
        /// <summary>
        /// The buttons fill slots of h+1 px that end at spinner1's left edge; with h = 15 that puts
        /// R at spinner1.Left-48, G at -32 and B at -16.
        /// </summary>
        private void InitializeComponent()
        {
            int h = Dpi.Scale(15);
            chkR = new CheckButton();
            chkG = new CheckButton();
            chkB = new CheckButton();
            ((System.ComponentModel.ISupportInitialize)spinner1).BeginInit();
            SuspendLayout();
            slider1.Size = new Size(89, 16);

            chkR.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            chkR.Appearance = Appearance.Button;
            chkR.FlatAppearance.BorderSize = 0;
            chkR.FlatStyle = FlatStyle.Flat;
            chkR.Location = new Point(spinner1.Left - (h + 1) * 3, 1);
            chkR.Margin = new Padding(0);
            chkR.Name = "chkR";
            chkR.Size = new Size(h, h);
            chkR.TabIndex = 2;
            chkR.Text = "R";
            chkR.TextAlign = ContentAlignment.MiddleCenter;
            chkR.UseVisualStyleBackColor = false;
            chkR.CheckedChanged += chkR_CheckedChanged;

            chkG.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            chkG.Appearance = Appearance.Button;
            chkG.FlatAppearance.BorderSize = 0;
            chkG.FlatStyle = FlatStyle.Flat;
            chkG.Location = new Point(spinner1.Left - (h + 1) * 2, 1);
            chkG.Margin = new Padding(0);
            chkG.Name = "chkG";
            chkG.Size = new Size(h, h);
            chkG.TabIndex = 3;
            chkG.Text = "G";
            chkG.TextAlign = ContentAlignment.MiddleCenter;
            chkG.UseVisualStyleBackColor = false;
            chkG.CheckedChanged += chkG_CheckedChanged;

            chkB.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            chkB.Appearance = Appearance.Button;
            chkB.FlatAppearance.BorderSize = 0;
            chkB.FlatStyle = FlatStyle.Flat;
            chkB.Location = new Point(spinner1.Left - (h + 1) * 1, 1);
            chkB.Margin = new Padding(0);
            chkB.Name = "chkB";
            chkB.Size = new Size(h, h);
            chkB.TabIndex = 4;
            chkB.Text = "B";
            chkB.TextAlign = ContentAlignment.MiddleCenter;
            chkB.UseVisualStyleBackColor = false;
            chkB.CheckedChanged += chkB_CheckedChanged;

            AutoScaleDimensions = new SizeF(6F, 13F);
            Controls.Add(chkB);
            Controls.Add(chkG);
            Controls.Add(chkR);
            Name = "ChromaticAberrationSlider";
            Controls.SetChildIndex(slider1, 0);
            Controls.SetChildIndex(spinner1, 0);
            Controls.SetChildIndex(chkR, 0);
            Controls.SetChildIndex(chkG, 0);
            Controls.SetChildIndex(chkB, 0);
            ((System.ComponentModel.ISupportInitialize)spinner1).EndInit();
            ResumeLayout(false);
        }

        public bool UseR
        {
            get { return chkR.Checked; }
            set { chkR.Checked = value; }
        }

        void chkR_CheckedChanged(object sender, EventArgs e)
        {
            OnChannelsChanged();
        }

        public bool UseG
        {
            get { return chkG.Checked; }
            set { chkG.Checked = value; }
        }

        void chkG_CheckedChanged(object sender, EventArgs e)
        {
            OnChannelsChanged();
        }

        public bool UseB
        {
            get { return chkB.Checked; }
            set { chkB.Checked = value; }
        }

        void chkB_CheckedChanged(object sender, EventArgs e)
        {
            OnChannelsChanged();
        }
        /// <summary>
        /// While this is true, OnChannelsChanged raises nothing, which lets ResetValue set three
        /// channels quietly.
        /// </summary>
        bool ignoreCheckEvents = false;
        public event EventHandler ChannelsChanged;
        void OnChannelsChanged()
        {
            if(!ignoreCheckEvents && ChannelsChanged != null)
                ChannelsChanged(this, EventArgs.Empty);
        }

        public override void ResetValue()
        {
            // All channels are switched back on with one ChannelsChanged, not one per channel.
            ignoreCheckEvents = true;
            UseR = UseG = UseB = true;
            ignoreCheckEvents = false;
            OnChannelsChanged();
            base.ResetValue();
        }
    }
}
