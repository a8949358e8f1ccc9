using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace VFBPlus2.ColorCorrection
{
    /// <summary>
    /// Four tone curves indexed 0 to 3; the panel treats 0 as master and 1 to 3 as red, green and
    /// blue. Coordinates are fractions from 0 to 1.
    /// </summary>
    public class CurvesInfo : ICloneable
    {
        const int numCurves = 4;

        internal List<PointF>[] Points;

        public PointF[][] PointsArr
        {
            get
            {
                PointF[][] arr = new PointF[numCurves][];
                for (int i = 0; i < numCurves; i++)
                {
                    arr[i] = Points[i].ToArray();
                }
                return arr;
            }
            set
            {
                Points = new List<PointF>[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    Points[i] = new List<PointF>(value[i]);
                }
            }
        }

        /// <summary>
        /// Leaves all four lists null, so every slot must be filled before IsDefault, Clone or
        /// PointsArr reads them.
        /// </summary>
        internal CurvesInfo()
        {
            Points = new List<PointF>[numCurves];
        }
         
        /// <summary>
        /// True only when every curve is exactly the two-point line (0,0) to (1,1). An extra point
        /// on that line still counts as edited.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                for (int i = 0; i < numCurves; i++)
                {
                    if (Points[i].Count != 2)
                    {
                        return false;
                    }
                    else if (!(Points[i][0].X == 0f && Points[i][0].Y == 0f && Points[i][1].X == 1f && Points[i][1].Y == 1f))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private void Initialize()
        {
            for (int i = 0; i < numCurves; i++)
            {
                Points[i] = new List<PointF>(numCurves);
                Points[i].Add(new PointF(0, 0));
                Points[i].Add(new PointF(1, 1));
            }
        }

        internal CurvesInfo(bool initialize)
            : this()
        {
            Initialize();
        }

        public object Clone()
        {
            CurvesInfo clone = new CurvesInfo();
            clone.Points = new List<PointF>[numCurves];
            for (int i = 0; i < numCurves; i++)
            {
                clone.Points[i] = new List<PointF>(Points[i]);
            }
            return clone;
        }

        #region Serialization

        /// <summary>
        /// Each count and coordinate takes two bytes, a zero followed by the value, and each point
        /// is written Y first. A two-point identity curve is 00 02 00 00 00 00 00 FF 00 FF.
        /// </summary>
        internal byte[] Serialize()
        {
            //index 0-2 is a static 3 byte header + number of Curves (should be 4)
            //for each curve one byte forthe number of points followed by two bytes each:
            // the non-visible 255 value and a visible byte 0-255
            //00 04 00 04 [00 02 00 00 00 00 00 FF 00 FF]*numCurves

            List<byte> bytes = new List<byte>(30);
            bytes.AddRange(new byte[] { 0, 4, 0, (byte)Points.Length });
            for (int i = 0; i < Points.Length; i++)
            {
                bytes.Add(0);
                bytes.Add((byte)Points[i].Count);
                foreach (PointF point in Points[i])
                {
                    bytes.Add(0);
                    // Clamping before the cast keeps out-of-range values at 0 or 255. The cast
                    // truncates, so 0.5 becomes 127.
                    bytes.Add((byte)Math.Max(0, Math.Min(255, point.Y * 255)));
                    bytes.Add(0);
                    bytes.Add((byte)Math.Max(0, Math.Min(255, point.X * 255)));
                }
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// A missing file yields identity curves. A file shorter than its counts claim throws an
        /// IndexOutOfRangeException.
        /// </summary>
        internal static CurvesInfo FromFile(string fileName)
        {
            if(!File.Exists(fileName))
            {
                return new CurvesInfo(true);
            }
            byte[] bytes = File.ReadAllBytes(fileName);
            CurvesInfo curvesInfo = new CurvesInfo();
            // Index 5 is the low byte of the first curve's point count; the zero at index 4 is
            // skipped.
            int k = 5;
            //index 0-2 is a static 3 byte header + number of Curves (should be 4)
            //for each curve one byte forthe number of points followed by two bytes each:
            // the non-visible 255 value and a visible byte 0-255
            //00 04 00 04 [00 02 00 00 00 00 00 FF 00 FF]*numCurves
            for (int i = 0; i < Math.Min(numCurves,(int)bytes[3]); i++)
			{
                int numPoints = bytes[k];
                curvesInfo.Points[i] = new List<PointF>(numPoints);
                // Moves to the low byte of the first point's Y. Each point then advances 4, so
                // after the last point k lands on the next curve's count byte.
                k+=2;
                for (int j = 0; j < numPoints; j++)
                {
                    // Only the low bytes are read, so a saved 127 comes back as about 0.498, not
                    // 0.5. Points the save truncated onto the previous X are dropped.
                    if (j == 0 || bytes[k+2] != bytes[k-2])
                        curvesInfo.Points[i].Add(new PointF(bytes[k+2]/255f, bytes[k]/255f));
                    k+=4;
                }
		    }
            return curvesInfo;
        }
        #endregion

        internal void Reset()
        {
            Initialize();
        }
    }
}
