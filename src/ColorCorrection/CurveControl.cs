/*
 * Interactive editor for four tone curves (a white master and red, green and blue channels), drawn
 * over a gradient background and grid. The mouse handlers let the user pick, add, drag and
 * right-click remove points on the active curve only. Each edit raises Changed with that curve and
 * a flag asking for an image update, and mouse-up stores the curve points back into the active
 * CurvesInfo. Setting ActiveCurvesInfo or calling Reset pushes data into all four curves and
 * raises Changed once per curve, with the update flag true only for the last one. Points are
 * normalized to 0..1, with Y flipped so that 1 is the top of the control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

using System.Windows.Forms;

namespace VFBPlus2.ColorCorrection
{
    public class CurveControl : UserControl
    {
        /// <summary>
        /// The flag tells listeners whether to redraw the image; batch updates pass false for every
        /// curve but the last.
        /// </summary>
        internal delegate void CurveChangedHandler(Curve c, bool updateImage);
        internal event CurveChangedHandler Changed;

        /// <summary>
        /// The index of each curve matches its slot in CurvesInfo.Points in SetCurvesInfo,
        /// PersistToCurvesInfo and GetCurvesInfo.
        /// </summary>
        private Curve[] curves;
        private Curve activeCurve;
        /// <summary>
        /// Diameter in pixels of the point markers, used both to draw them and to hit-test them.
        /// </summary>
        public int ptSize;
        /// <summary>
        /// Index into activeCurve.Points of the point being dragged; -1 means no drag.
        /// </summary>
        private int dragging;
        /// <summary>
        /// Index of the marker under the cursor; -1 means none.
        /// </summary>
        private int hovering;
        /// <summary>
        /// Grid cells per axis; OnPaint draws gridLines + 1 lines in each direction.
        /// </summary>
        private double gridLines;
        private Pen gridPen;
        private Pen crosshairPen;
        private PointCompare comparer;
        private LinearGradientBrush bgBrush;
        /// <summary>
        /// Shows the dragged point as "X , Y" with two decimals.
        /// </summary>
        private string draggingText = "";
        const string comma = " , ";
        const string format = "F2";

        public CurvesInfo ActiveCurvesInfo
        {
            get
            {
                return activeCurvesInfo;
            }
            set
            {
                // The value must not be null, because SetCurvesInfo reads its Points for every
                // curve.
                activeCurvesInfo = value;
                SetCurvesInfo(activeCurvesInfo);
            }
        }

        private CurvesInfo activeCurvesInfo;
        internal bool IsDefault
        {
            get
            {
                // A missing info object counts as default.
                return activeCurvesInfo == null || activeCurvesInfo.IsDefault;
            }
        }

        public CurveControl()
        {
            comparer = new PointCompare();
            dragging = -1;
            gridLines = 4;
            this.gridPen = new Pen(Color.FromArgb(50, Color.White));

            ptSize = Dpi.Scale(10);

            crosshairPen = new Pen(this.ForeColor);
            this.crosshairPen.DashStyle = DashStyle.Dash;

            //create channels
            this.curves = new Curve[] 
                { 
                    new Curve(0, Color.White, Color.Gray )  ,
                    new Curve(1, Color.FromArgb(255, 0, 0), Color.FromArgb(128, 0, 0)), 
                    new Curve(2, Color.FromArgb(0, 255, 0), Color.FromArgb(0, 128, 0)), 
                    new Curve(3, Color.FromArgb(16, 64, 255), Color.FromArgb(8, 32, 128))
                };
            this.activeCurve = curves[0];

            this.SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // This binds the global info without loading its points into the curves; only the
            // ActiveCurvesInfo setter loads them.
            activeCurvesInfo = ColorInfo.Global.CurvesInfo;
            this.ResizeRedraw = true;

        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // The gradient brush is sized to the client rectangle, so it is rebuilt on every
            // layout.
            UpdateBGBrush();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left)
            {
                // Left-clicking an existing marker starts dragging it; clicking elsewhere adds a
                // point there and drags the new point, using the index returned by Add.
                int containedPoint = GetContainedPoint(e.Location);
                if (containedPoint > -1)
                { 
                    dragging = containedPoint;
                    draggingText = this.activeCurve.Points[this.dragging].X.ToString(format) + comma + this.activeCurve.Points[this.dragging].Y.ToString(format);
                    this.Refresh();
                }
                else
                {
                    dragging = activeCurve.Add(getPt(e.Location));
                    if (Changed != null) Changed(activeCurve, true);
                    this.Refresh();
                }
                
            }
        }

        private void PersistToCurvesInfo()
        {
            if (activeCurvesInfo != null)
            {
                // The fixed count of 4 matches the length of the curves array.
                for (int i = 0; i < 4; i++)
                    activeCurvesInfo.Points[i] = curves[i].Points;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (dragging > -1)
            {
                dragging = -1;
            }

            if (hovering > -1)
            {
                hovering = -1;
            }

            // A right-button release removes the marker under the cursor, searching from the last
            // point so the marker drawn on top wins.
            if (e.Button == MouseButtons.Right)
            {
                int hs = this.ptSize / 2;

                for (int i = activeCurve.Points.Count - 1; i >= 0; i--)
                {
                    // The box is centred on the point's pixel: at width 200 with X 0.25 and ptSize
                    // 10, its left edge is 50 - 5 = 45.
                    RectangleF rect = new RectangleF(this.activeCurve.Points[i].X * Width - hs, (1f - activeCurve.Points[i].Y) * Height - hs, ptSize, ptSize);
                    if (rect.Contains(e.Location))
                    {
                        this.activeCurve.Remove(i);
                        if (Changed != null)
                            Changed(activeCurve, true);
                        break;
                    }
                }
            }

            this.Refresh();
            // The points are saved after every mouse-up, including a plain left release that ends
            // a drag.
            PersistToCurvesInfo();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (dragging != -1)
            {
                // Set returns the point's index after the move, which may differ from the old
                // index; if it is negative, dragging takes that value and the drag ends.
                this.dragging = this.hovering = activeCurve.Set(dragging, getPt(e.Location));
                if (Changed != null)
                {
                    Changed(activeCurve, true);
                }
             
                if (hovering > -1)
                {
                    draggingText = this.activeCurve.Points[this.dragging].X.ToString(format) + comma + this.activeCurve.Points[this.dragging].Y.ToString(format);
                }
            }
            else
            {
                hovering = GetContainedPoint(e.Location);
            }

            this.Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            e.Graphics.FillRectangle(bgBrush, this.ClientRectangle);

            // The small epsilon keeps the last line inside the control: at width 200, 200 / 4.0001
            // * 4 truncates to 199 rather than 200.
            double gridX = this.Width / (gridLines + 0.0001);
            double gridY = this.Height / (gridLines + 0.0001);

            for (int i = 0; i <= gridLines; i++)
            {
                e.Graphics.DrawLine(gridPen, new Point(0, (int)(gridY * i)), new Point(this.Width, (int)(gridY * i)));
                e.Graphics.DrawLine(gridPen, new Point((int)(gridX * i), 0), new Point((int)(gridX * i), this.Height));
            }

            if (this.Enabled)
            {
                // Inactive curves are drawn first so the active curve paints over them.
                foreach (Curve curve in curves)
                { 
                    if (curve != activeCurve)
                    { 
                        PointF[] points = curve.PaintPoints(this.Width, this.Height);
                        e.Graphics.DrawLines(curve.InactivePen, points);
                    }
                }

                PointF[] activepoints = activeCurve.PaintPoints(this.Width, this.Height);
                e.Graphics.DrawLines(activeCurve.ForePen, activepoints);

                if (dragging > -1)
                {
                    // Converts the dragged point back to pixels, flipping Y, to place the
                    // crosshair.
                    int dragXPos = (int)(activeCurve.Points[dragging].X * this.Width), dragYpos = (int)((1f - activeCurve.Points[dragging].Y) * this.Height);
                    e.Graphics.DrawLine(crosshairPen, new Point(dragXPos, 0), new Point(dragXPos, this.Height));
                    e.Graphics.DrawLine(crosshairPen, new Point(0, dragYpos), new Point(this.Width, dragYpos));
                    e.Graphics.DrawString(draggingText, this.Font, activeCurve.ForeBrush, new Point(this.Width/2 - Dpi.Scale(29), this.Height - Dpi.Scale(15)));
                }


                RectangleF[] pointBounds = activeCurve.GetPointsDisplayBounds(this.Width, this.Height, this.ptSize);
                for (int i = 0; i < pointBounds.Length; i++)
                {
                    if (i == dragging)
                    {
                        e.Graphics.FillEllipse(activeCurve.ForeBrush, pointBounds[i]);
                    }
                    // A hovered marker swaps its fill and outline colours.
                    e.Graphics.FillEllipse((i == this.hovering ? activeCurve.BackBrush : activeCurve.ForeBrush), pointBounds[i]);
                    e.Graphics.DrawEllipse((i == this.hovering ? activeCurve.ForePen : activeCurve.BackPen), pointBounds[i]);
                    
                   
                }
            }
        }

        private void UpdateBGBrush()
        {
            // A gradient brush cannot be built from an empty rectangle, so a zero-sized control
            // keeps its old brush.
            if (ClientRectangle.Width <= 0 || ClientRectangle.Height <= 0) return;

            bgBrush?.Dispose();
            // The background follows the active curve's back colour, which is why SetActiveCurve
            // calls this method.
            this.bgBrush = new LinearGradientBrush(this.ClientRectangle, activeCurve.BackColor, Color.FromArgb(128, activeCurve.BackColor), 45f);
            this.bgBrush.SetSigmaBellShape(0.5f);

            crosshairPen?.Dispose();
            crosshairPen = new Pen(this.ForeColor);
            this.crosshairPen.DashStyle = DashStyle.Dash;
        }

        private PointF getPt(PointF inP)
        {
            // The mouse position is clamped to [0, Width - 1] and then scaled; at width 201, x 100
            // gives 0.5, and y 0 gives Y 1 after the flip.
            float x = Math.Min(Math.Max(0, inP.X), this.Width - 1) / (this.Width - 1);
            float y = 1f - Math.Min(Math.Max(0, inP.Y), this.Height - 1) / (this.Height - 1);
            return new PointF(x, y);
        }

        private void SetCurvesInfo(CurvesInfo info)
        {
            // info.Points must have at least as many entries as there are curves.
            for (int i = 0; i < curves.Length; i++)
            {
                curves[i].SetCurvePoints(info.Points[i]);
            }

            if (Changed != null)
            {
                for (int i = 0; i < curves.Length; i++)
                {
                    Changed(curves[i], i == curves.Length - 1); //refresh only on the last curve
                }
            }
            this.Invalidate();
        }

        /// <summary>
        /// Builds a snapshot from fresh list copies, so later edits to the curves do not change it.
        /// </summary>
        internal CurvesInfo GetCurvesInfo()
        {
            CurvesInfo info = new CurvesInfo();
            for (int i = 0; i < curves.Length; i++)
            {
                info.Points[i] = new List<PointF>(curves[i].Points);
            }

            return info;
        }

        /// <summary>
        /// Returns the first marker whose bounds contain the location, or -1 if none do.
        /// </summary>
        private int GetContainedPoint(Point location)
        {
            int index = -1;

            RectangleF[] points = activeCurve.GetPointsDisplayBounds(this.Width, this.Height, this.ptSize);

            for (int i = 0; i < activeCurve.Points.Count; i++)
            {
                if (points[i].Contains(location))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }


        /// <summary>
        /// The index must be 0 to 3; any other value throws when indexing curves.
        /// </summary>
        internal void SetActiveCurve(int index)
        {
            activeCurve = curves[index];
            UpdateBGBrush();
            this.Invalidate();
        }

        /// <summary>
        /// Resets every curve, requesting an image update only for the last one, then resets
        /// activeCurvesInfo, which must not be null here.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < curves.Length; i++)
            {
                curves[i].Reset();

                if (Changed != null)
                {
                    Changed(curves[i], i == curves.Length - 1);
                }
            }
            activeCurvesInfo.Reset();
            this.Invalidate();
        }

        public void SaveCurvesInfo(string fileName)
        {
            // Writes the serialized snapshot, replacing any existing file.
            File.WriteAllBytes(fileName, this.GetCurvesInfo().Serialize());
        }
    }

}

namespace VFBPlus2
{
    /// <summary>
    /// Each value is a distinct bit, so values can be combined; for example, Left | Top is 3.
    /// </summary>
    [Flags]
    public enum DockType
    {
        Left = 1,
        Top = 2,
        Right = 4,
        None = 8
    }
}
