/*
 * A settings panel edits rectangle stamp layers. Each control's change handler writes its value
 * into every layer whose row is selected in the owner form's layer grid, then invalidates the main
 * view once so it redraws. Colour and opacity changes also refresh the icon cell of each affected
 * row. UpdatePanel fills the controls from the selected layers with the handlers detached, and
 * blanks any field on which those layers differ. The second part holds the plain type used for XML
 * serialization of stamper state, plus helpers that turn a Color into "R,G,B" text and back.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace VFBPlus2.Stamper
{
	public class RectLayerPanel : StamperPanel
	{
		#region Data

		#region Persisted data
		private System.ComponentModel.IContainer components;

		private VFBPlus2.Controls.Spinner spnAngle;
		private VFBPlus2.Controls.Spinner spnEndOpacity;
		private VFBPlus2.Controls.Spinner spnStartOpacity;
		private VFBPlus2.Controls.Spinner spnHeight;
		private VFBPlus2.Controls.Spinner spnWidth;
		private System.Windows.Forms.Label labAngle;
		private System.Windows.Forms.Label labEndOpacity;
		private System.Windows.Forms.Label labStartOpacity;
		private System.Windows.Forms.Label labEndColor;
		private System.Windows.Forms.Label labStartColor;
		private System.Windows.Forms.Panel pnlEndColor;
		private System.Windows.Forms.Panel pnlStartColor;
		private System.Windows.Forms.Label labHeight;
		private System.Windows.Forms.Label labWidth;
		#endregion

		/// <summary>
		/// Resolved through Root on every access, so a grid row index N is used directly as
		/// Layers[N].
		/// </summary>
		private List<StamperLayer> Layers { get { return Root.VFB.StampingInfo.Layers; } }

		internal DataGridView layersGV;
		internal StamperForm stamperForm;

		#endregion

		public RectLayerPanel(StamperForm owner)
		{
			InitializeComponent();
			this.Dock = DockStyle.Fill;

			stamperForm = owner;
			// Keeps a reference to the owner's grid, so the handlers read the same selection the
			// form displays.
			layersGV = owner.layersGV;
		}

		private void spnWidth_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow dr in layersGV.SelectedRows)
			{
				// Each selected row must map to a StamperRectangleLayer, because the as cast gives
				// null for any other layer type.
				StamperRectangleLayer layer = Layers[dr.Index] as StamperRectangleLayer;
				layer.Width = spnWidth.IntValue;
			}
			// Invalidate is called once after the loop rather than once per layer.
			Root.VFB.Invalidate();
		}

		private void spnHeight_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow dr in layersGV.SelectedRows)
			{
				StamperRectangleLayer layer = Layers[dr.Index] as StamperRectangleLayer;
				layer.Height = spnHeight.IntValue;
			}
			Root.VFB.Invalidate();
		}

		private void pnlStartColor_Click(object sender, EventArgs e)
		{
			Color color = pnlStartColor.BackColor;
			// PickColor edits color through the ref argument. When it returns false, neither the
			// swatch nor any layer is changed.
			if (Helpers.PickColor(ref color, Point.Empty, "Select Start Color"))
			{
				pnlStartColor.BackColor = color;
				foreach (DataGridViewRow dr in layersGV.SelectedRows)
				{
					StamperRectangleLayer layer = Layers[dr.Index] as StamperRectangleLayer;
					layer.StartColor = color;					
					// Column 1 shows the layer's icon colour. Setting SelectionBackColor as well
					// keeps that colour visible while the row stays selected.
					dr.Cells[1].Style.BackColor = dr.Cells[1].Style.SelectionBackColor = layer.GetIconColor();
				}
				Root.VFB.Invalidate();
			}
		}

		private void pnlEndColor_Click(object sender, EventArgs e)
		{
			Color color = pnlEndColor.BackColor;
			if (Helpers.PickColor(ref color, Point.Empty, "Select End Color"))
			{
				pnlEndColor.BackColor = color;
				foreach (DataGridViewRow dr in layersGV.SelectedRows)
				{
					StamperRectangleLayer layer = Layers[dr.Index] as StamperRectangleLayer;
					layer.EndColor = color;
					dr.Cells[1].Style.BackColor = dr.Cells[1].Style.SelectionBackColor = layer.GetIconColor();
				}
				Root.VFB.Invalidate();
			}
		}

		private void spnStartOpacity_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow dr in layersGV.SelectedRows)
			{
				StamperRectangleLayer layer = Layers[dr.Index] as StamperRectangleLayer;
				layer.StartOpacity = spnStartOpacity.IntValue;
				// Opacity feeds into the icon colour, so the cell is refreshed here. The width,
				// height and angle handlers skip this step.
				dr.Cells[1].Style.BackColor = dr.Cells[1].Style.SelectionBackColor = layer.GetIconColor();
			}
			Root.VFB.Invalidate();
		}

		private void spnEndOpacity_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow dr in layersGV.SelectedRows)
			{
				StamperRectangleLayer layer = Layers[dr.Index] as StamperRectangleLayer;
				layer.EndOpacity = spnEndOpacity.IntValue;
				dr.Cells[1].Style.BackColor = dr.Cells[1].Style.SelectionBackColor = layer.GetIconColor();
			}
			Root.VFB.Invalidate();
		}

		private void spnAngle_ValueChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewRow dr in layersGV.SelectedRows)
			{
				StamperRectangleLayer layer = Layers[dr.Index] as StamperRectangleLayer;
				layer.Angle = spnAngle.IntValue;
			}
			Root.VFB.Invalidate();
		}

		internal void UpdatePanel()
		{
			// Setting the spinners below would raise ValueChanged and write the first layer's
			// values into every selected layer, so the handlers are detached first.
			spnWidth.ValueChanged -= new EventHandler(this.spnWidth_ValueChanged);
			spnHeight.ValueChanged -= new EventHandler(this.spnHeight_ValueChanged);
			spnStartOpacity.ValueChanged -= new EventHandler(spnStartOpacity_ValueChanged);
			spnEndOpacity.ValueChanged -= new EventHandler(spnEndOpacity_ValueChanged);
			spnAngle.ValueChanged -= new EventHandler(spnAngle_ValueChanged);

			// At least one row must be selected, since SelectedRows[0] throws on an empty
			// selection.
			StamperRectangleLayer layer = Layers[layersGV.SelectedRows[0].Index] as StamperRectangleLayer;
			spnWidth.IntValue = layer.Width;
			spnHeight.IntValue = layer.Height;
			pnlStartColor.BackColor = layer.StartColor;
			pnlEndColor.BackColor = layer.EndColor; 
			spnStartOpacity.IntValue = layer.StartOpacity;
			spnEndOpacity.IntValue = layer.EndOpacity;
			spnAngle.IntValue = layer.Angle;

			// Rows after the first are compared against the values loaded from the first row. For
			// example, with widths 100, 100 and 200, the third row clears spnWidth.
			for (int i = 1; i < layersGV.SelectedRows.Count; i++)
			{
				StamperRectangleLayer tmpLayer = Layers[layersGV.SelectedRows[i].Index] as StamperRectangleLayer;
				if (tmpLayer.Width != spnWidth.Value)
					spnWidth.Clear();
				
				if (tmpLayer.Height != spnHeight.Value)
					spnHeight.Clear();

				// Transparent marks the colour swatch as mixed across the selection.
				if (tmpLayer.StartColor != pnlStartColor.BackColor)
					pnlStartColor.BackColor = Color.Transparent;

				if (tmpLayer.EndColor != pnlEndColor.BackColor)
					pnlEndColor.BackColor = Color.Transparent;

				if (tmpLayer.StartOpacity != spnStartOpacity.Value)
					spnStartOpacity.Clear();

				if (tmpLayer.EndOpacity != spnEndOpacity.Value)
					spnEndOpacity.Clear();

				if (tmpLayer.Angle != spnAngle.Value)
					spnAngle.Clear();
			}

			// The handlers are attached again only after every control holds its loaded or cleared
			// value.
			spnWidth.ValueChanged += new EventHandler(this.spnWidth_ValueChanged);
			spnHeight.ValueChanged += new EventHandler(this.spnHeight_ValueChanged);
			spnStartOpacity.ValueChanged += new EventHandler(spnStartOpacity_ValueChanged);
			spnEndOpacity.ValueChanged += new EventHandler(spnEndOpacity_ValueChanged);
			spnAngle.ValueChanged += new EventHandler(spnAngle_ValueChanged);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer Generated Code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labAngle = new System.Windows.Forms.Label();
			this.labEndOpacity = new System.Windows.Forms.Label();
			this.labStartOpacity = new System.Windows.Forms.Label();
			this.labEndColor = new System.Windows.Forms.Label();
			this.labStartColor = new System.Windows.Forms.Label();
			this.pnlEndColor = new System.Windows.Forms.Panel();
			this.pnlStartColor = new System.Windows.Forms.Panel();
			this.labHeight = new System.Windows.Forms.Label();
			this.labWidth = new System.Windows.Forms.Label();
			this.spnAngle = new VFBPlus2.Controls.Spinner();
			this.spnEndOpacity = new VFBPlus2.Controls.Spinner();
			this.spnStartOpacity = new VFBPlus2.Controls.Spinner();
			this.spnHeight = new VFBPlus2.Controls.Spinner();
			this.spnWidth = new VFBPlus2.Controls.Spinner();
			((System.ComponentModel.ISupportInitialize)(this.spnAngle)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnEndOpacity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnStartOpacity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnHeight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spnWidth)).BeginInit();
			this.SuspendLayout();
			// 
			// labAngle
			// 
			this.labAngle.AutoSize = true;
			this.labAngle.Location = Dpi.Scale(new Point(9, 93));
			this.labAngle.Name = "labAngle";
			this.labAngle.Size = Dpi.Scale(new System.Drawing.Size(44, 17));
			this.labAngle.TabIndex = 28;
			this.labAngle.Text = "Angle";
			// 
			// labEndOpacity
			// 
			this.labEndOpacity.AutoSize = true;
			this.labEndOpacity.Location = Dpi.Scale(new Point(176, 68));
			this.labEndOpacity.Name = "labEndOpacity";
			this.labEndOpacity.Size = Dpi.Scale(new System.Drawing.Size(85, 17));
			this.labEndOpacity.TabIndex = 27;
			this.labEndOpacity.Text = "End Opacity";
			// 
			// labStartOpacity
			// 
			this.labStartOpacity.AutoSize = true;
			this.labStartOpacity.Location = Dpi.Scale(new Point(8, 67));
			this.labStartOpacity.Name = "labStartOpacity";
			this.labStartOpacity.Size = Dpi.Scale(new System.Drawing.Size(90, 17));
			this.labStartOpacity.TabIndex = 26;
			this.labStartOpacity.Text = "Start Opacity";
			// 
			// labEndColor
			// 
			this.labEndColor.AutoSize = true;
			this.labEndColor.Location = Dpi.Scale(new Point(176, 42));
			this.labEndColor.Name = "labEndColor";
			this.labEndColor.Size = Dpi.Scale(new System.Drawing.Size(70, 17));
			this.labEndColor.TabIndex = 25;
			this.labEndColor.Text = "End Color";
			// 
			// labStartColor
			// 
			this.labStartColor.AutoSize = true;
			this.labStartColor.Location = Dpi.Scale(new Point(8, 41));
			this.labStartColor.Name = "labStartColor";
			this.labStartColor.Size = Dpi.Scale(new System.Drawing.Size(75, 17));
			this.labStartColor.TabIndex = 23;
			this.labStartColor.Text = "Start Color";
			// 
			// pnlEndColor
			// 
			this.pnlEndColor.BackColor = System.Drawing.Color.Blue;
			this.pnlEndColor.Location = Dpi.Scale(new Point(277, 38));
			this.pnlEndColor.Name = "pnlEndColor";
			this.pnlEndColor.Size = Dpi.Scale(new System.Drawing.Size(50, 21));
			this.pnlEndColor.TabIndex = 24;
			this.pnlEndColor.Click += new System.EventHandler(this.pnlEndColor_Click);
			// 
			// pnlStartColor
			// 
			this.pnlStartColor.BackColor = System.Drawing.Color.Black;
			this.pnlStartColor.Location = Dpi.Scale(new Point(120, 37));
			this.pnlStartColor.Name = "pnlStartColor";
			this.pnlStartColor.Size = Dpi.Scale(new System.Drawing.Size(50, 21));
			this.pnlStartColor.TabIndex = 22;
			this.pnlStartColor.Click += new System.EventHandler(this.pnlStartColor_Click);
			// 
			// labHeight
			// 
			this.labHeight.AutoSize = true;
			this.labHeight.Location = Dpi.Scale(new Point(176, 14));
			this.labHeight.Name = "labHeight";
			this.labHeight.Size = Dpi.Scale(new System.Drawing.Size(49, 17));
			this.labHeight.TabIndex = 21;
			this.labHeight.Text = "Height";
			// 
			// labWidth
			// 
			this.labWidth.AutoSize = true;
			this.labWidth.Location = Dpi.Scale(new Point(8, 13));
			this.labWidth.Name = "labWidth";
			this.labWidth.Size = Dpi.Scale(new System.Drawing.Size(44, 17));
			this.labWidth.TabIndex = 20;
			this.labWidth.Text = "Width";
			// 
			// spnAngle
			// 
			this.spnAngle.DecimalPlaces = 0;
			this.spnAngle.DefaultValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnAngle.FloatValue = 0F;
			this.spnAngle.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.spnAngle.IntValue = 0;
			this.spnAngle.Location = Dpi.Scale(new Point(120, 94));
			this.spnAngle.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.spnAngle.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.spnAngle.Name = "spnAngle";
			this.spnAngle.Size = Dpi.Scale(new Size(50, 16));
			this.spnAngle.TabIndex = 33;
			this.spnAngle.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnAngle.ValueChanged += new System.EventHandler(this.spnAngle_ValueChanged);
			// 
			// spnEndOpacity
			// 
			this.spnEndOpacity.DecimalPlaces = 0;
			this.spnEndOpacity.DefaultValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnEndOpacity.FloatValue = 0F;
			this.spnEndOpacity.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.spnEndOpacity.IntValue = 0;
			this.spnEndOpacity.Location = Dpi.Scale(new Point(277, 68));
			this.spnEndOpacity.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.spnEndOpacity.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnEndOpacity.Name = "spnEndOpacity";
			this.spnEndOpacity.Size = Dpi.Scale(new Size(50, 16));
			this.spnEndOpacity.TabIndex = 32;
			this.spnEndOpacity.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnEndOpacity.ValueChanged += new System.EventHandler(this.spnEndOpacity_ValueChanged);
			// 
			// spnStartOpacity
			// 
			this.spnStartOpacity.DecimalPlaces = 0;
			this.spnStartOpacity.DefaultValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnStartOpacity.FloatValue = 100F;
			this.spnStartOpacity.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.spnStartOpacity.IntValue = 100;
			this.spnStartOpacity.Location = Dpi.Scale(new Point(120, 68));
			this.spnStartOpacity.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.spnStartOpacity.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnStartOpacity.Name = "spnStartOpacity";
			this.spnStartOpacity.Size = Dpi.Scale(new Size(50, 16));
			this.spnStartOpacity.TabIndex = 31;
			this.spnStartOpacity.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.spnStartOpacity.ValueChanged += new System.EventHandler(this.spnStartOpacity_ValueChanged);
			// 
			// spnHeight
			// 
			this.spnHeight.DecimalPlaces = 0;
			this.spnHeight.DefaultValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnHeight.FloatValue = 25F;
			this.spnHeight.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.spnHeight.IntValue = 25;
			this.spnHeight.Location = Dpi.Scale(new Point(277, 12));
			this.spnHeight.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.spnHeight.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.spnHeight.Name = "spnHeight";
			this.spnHeight.Size = Dpi.Scale(new Size(50, 16));
			this.spnHeight.TabIndex = 30;
			this.spnHeight.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
			this.spnHeight.ValueChanged += new System.EventHandler(this.spnHeight_ValueChanged);
			// 
			// spnWidth
			// 
			this.spnWidth.DecimalPlaces = 0;
			this.spnWidth.DefaultValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnWidth.FloatValue = 500F;
			this.spnWidth.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.spnWidth.IntValue = 500;
			this.spnWidth.Location = Dpi.Scale(new Point(120, 12));
			this.spnWidth.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.spnWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.spnWidth.Name = "spnWidth";
			this.spnWidth.Size = Dpi.Scale(new Size(50, 16));
			this.spnWidth.TabIndex = 29;
			this.spnWidth.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
			this.spnWidth.ValueChanged += new System.EventHandler(this.spnWidth_ValueChanged);
			// 
			// RectLayerPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.None;
			this.Controls.Add(this.spnAngle);
			this.Controls.Add(this.spnEndOpacity);
			this.Controls.Add(this.spnStartOpacity);
			this.Controls.Add(this.spnHeight);
			this.Controls.Add(this.spnWidth);
			this.Controls.Add(this.labAngle);
			this.Controls.Add(this.labEndOpacity);
			this.Controls.Add(this.labStartOpacity);
			this.Controls.Add(this.labEndColor);
			this.Controls.Add(this.labStartColor);
			this.Controls.Add(this.pnlEndColor);
			this.Controls.Add(this.pnlStartColor);
			this.Controls.Add(this.labHeight);
			this.Controls.Add(this.labWidth);
			this.Name = "RectLayerPanel";
			this.Size = Dpi.Scale(new System.Drawing.Size(330, 217));
			((System.ComponentModel.ISupportInitialize)(this.spnAngle)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnEndOpacity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnStartOpacity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnHeight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spnWidth)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}

	#region Startup/Shutdown serialization classes

	/// <summary>
	/// Both members are public fields so that XmlSerializer can write and read them.
	/// </summary>
	public class SerializableStamperInfo
	{
		public bool Active;
		public StamperLayer[] Layers;
	}

	internal static class StamperSerialization
	{
		/// <summary>
		/// Special method for XML serialization of a Color object
		/// </summary>
		/// <param name="col"></param>
		/// <returns></returns>
		internal static string SerializeColor(Color col)
		{
			// Alpha is dropped, so Color.FromArgb(128, 10, 20, 30) becomes "10,20,30".
			return col.R.ToString() + "," + col.G.ToString() + "," + col.B.ToString();
		}

		/// <summary>
		/// Special method for derializing a color that was persisted in XML
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		internal static Color DeSerialiazeColor(string str)
		{
			// Pieces are not trimmed, but int.Parse accepts surrounding whitespace.
			string[] pieces = str.Split(new string[] { "," }, StringSplitOptions.None );

			try
			{
				// Alpha is always set to 255. Input with too few pieces, such as "10,20", fails on
				// pieces[2] and returns Black. A component of 300 makes FromArgb throw, which also
				// returns Black.
				return Color.FromArgb(255, int.Parse(pieces[0]), int.Parse(pieces[1]), int.Parse(pieces[2]));
			}
			catch
			{
				return Color.Black;
			}
			
		}
	}
	#endregion
}
