/*
 * Holds one set of color-correction and lens-effect settings, plus static shared instances: a
 * lazily built global set, a clipboard slot and a per-view container. Exposure, offset,
 * temperature, saturation and white balance are folded by UpdateColorMatrix into a packed
 * seven-value matrix. The four curves are sampled through CubicSpline into 10001-entry lookup
 * tables. A 3D LUT and an ICC transform are created from their file names through LutManager and
 * IccManager, and the replaced one is deleted once those managers report it unreferenced. Saving
 * and loading go through XmlSerializer, and a load deserializes into a temporary instance that
 * CopyFrom then applies, rebuilds, reloads and shows in the UI.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Runtime.InteropServices;

namespace VFBPlus2.ColorCorrection
{
    /// <summary>
    /// Static members hold the shared instances, and instance members hold one settings set;
    /// ICloneable is met by Clone further down.
    /// </summary>
    public class ColorInfo : ICloneable
    {

        /// <summary>
        /// Native entry point from VFBPlus2.dlx; in this class it is read only by the constructor,
        /// to seed gamma.
        /// </summary>
        [DllImport("VFBPlus2.dlx", EntryPoint = "GetCurrentGamma")]
        private static extern float GetCurrentGamma();

        /// <summary>
        /// 10001 entries let index i stand for input i * LUT_RATIO, so the tables cover 0 to 1
        /// inclusive in steps of 0.0001: index 0 is 0.0, 2500 is 0.25 and 10000 is 1.0.
        /// </summary>
        const int NUM_LUT_VALUES = 10001;
        const float LUT_RATIO = 1.0f / 10000.0f;

        /// <summary>
        /// The matrix UpdateColorMatrix yields at exposure 0, offset 0, temperature 0, saturation 1
        /// and white balance 1, 1, 1: exp is 1, every satComp is 0, so the pairs are (1, 0) and the
        /// offset is 0. ColorMatrix12 compares against it to report "no change".
        /// </summary>
        static float[] DefaultColorMatrix12 = new float[] { 1f, 0f, 1f, 0f, 1f, 0f, 0f };


        /// <summary>
        /// Created on first read of Global and kept for the process; IsUnique compares instances
        /// against it by reference.
        /// </summary>
        private static ColorInfo _global = null;
        internal static ColorInfo Global 
        { 
            get 
            {
                if (_global == null)
                    _global = new ColorInfo();
                return _global;
            } 
        }

        /// <summary>
        /// Plain static slot with no copying of its own, so whatever is stored here is shared with
        /// its setter's caller.
        /// </summary>
        private static ColorInfo clipboardBuffer = null;
        internal static ColorInfo ClipboardBuffer
        {
            get { return clipboardBuffer; }
            set { clipboardBuffer = value; }
        }

        /// <summary>
        /// Returns false for the global instance, and otherwise true unless ViewColorInfos reports
        /// that it already holds this instance.
        /// </summary>
        internal bool IsUnique()
        {
            if (this == Global)
                return false;
            else
                return !ColorInfo.ViewColorInfos.ContainsColorInfo(this);

        }

        /// <summary>
        /// Built on first read of ViewColorInfos, like Global.
        /// </summary>
        private static ColorInfoByViewContainer viewColorInfos;

        internal static ColorInfoByViewContainer ViewColorInfos
        {
            get
            {
                if (viewColorInfos == null)
                    viewColorInfos = new ColorInfoByViewContainer();
                return viewColorInfos;
            }
        }

        private CurvesInfo curvesInfo;
        private float exposure;
        private float offset;
        private float contrast;
        private float temperature;
        private float saturation;
        private float gamma;
        private bool matrixEnabled;
        private bool curvesEnabled;
        /// <summary>
        /// These four flags are cleared by the constructor and by each table's setter; this class
        /// never sets them true, that is left to users of RLUTValid and its siblings.
        /// </summary>
        private bool rLUTValid;
        private bool gLUTValid;
        private bool bLUTValid;
        private bool rgbLUTValid;

        private bool lutEnabled;
        private Cube3DLUT lut3D;
        private string lut3DFile;
        private bool lutisLog;

        private bool vignetteEnabled;
        private float vignetteIntensity;
        private float vignetteOffsetX;
        private float vignetteOffsetY;

        private float chromaticAberration;
        private bool chromaticRed;
        private bool chromaticGreen;
        private bool chromaticBlue;

        private bool sRGB;

        //LensFx
        private bool filtersEnabled;
        private float blurSharpen;
        private float bloomSize;
        private float bloomWeight;
        private float fireflyThresh;
        private float bloomThresh;
        private float noiseThresh;
        private bool dofEnabled;
        private bool dofHighQuality;
        private int apertureSides;
        private float apertureAngle;
        private float apertureRoundness;
        private float apertureBorder;
        private int zSourceType;
        private string zSourceName;
        private bool invertZ;
        private float zFocalPoint;
        private float defocusAmount;
        private float boostHighlights;

        private bool reverseLutOrder;

        private float whiteBalanceR;
        private float whiteBalanceG;
        private float whiteBalanceB;

        private bool tonemappingEnabled;
        private float tonemappingHighlights;
        private float tonemappingShadows;

        private string iccFilename;
        private int iccRenderingIntent;
        private bool iccCompensateBlackpoint;
        private bool iccEnabled;

        private float bloomSaturation;

        private float dofCompress;

        private int glareSourceType;
        private string glareSourceName;

        private float glareWeight;
        private float glareSize;
        private float glareThresh;
        private float glareAdditive;

        private float vignetteFalloff;

        private float lutWeight;
        private float iccWeight;

        //colors
        private float[] colorMatrix12;
        /// <summary>
        /// Curve lookup tables, indexed as described at NUM_LUT_VALUES; rgb_LUT is the master curve
        /// (curve index 0).
        /// </summary>
        private float[] r_LUT;
        private float[] g_LUT;
        private float[] b_LUT;
        private float[] rgb_LUT;

        /// <summary>
        /// Zero means no ICC transform is held; LoadIccProfile sets it and deletes the previous
        /// transform when it is no longer referenced.
        /// </summary>
        internal int IccTransformId;

        /// <summary>
        /// Leaves lutEnabled, filtersEnabled, tonemapping and ICC off and lut3DFile null, which
        /// Load3DLut treats the same as an empty path.
        /// </summary>
        internal ColorInfo()
        {
            matrixEnabled = false;
            curvesEnabled = false;
            vignetteEnabled = false;
            
            #region set defaults
            exposure = 0f;
            offset = 0f;
            contrast = 1f;
            saturation = 1f;
            temperature = 0f;
            // Taken from the native side at construction and stored without the 0.1 to 10 clamp
            // the Gamma setter applies.
            gamma = GetCurrentGamma();
            // A fresh array rather than DefaultColorMatrix12 itself, so writing into the array
            // that ColorMatrix12 returns cannot change the default it is compared with.
            colorMatrix12 = new float[] { 1f, 0f, 1f, 0f, 1f, 0f, 0f };

            vignetteIntensity = 0f;
            vignetteOffsetX = 0f;
            vignetteOffsetY = 0f;

            r_LUT = new float[NUM_LUT_VALUES];
            b_LUT = new float[NUM_LUT_VALUES];
            g_LUT = new float[NUM_LUT_VALUES];
            rgb_LUT = new float[NUM_LUT_VALUES];
            // Identity ramp, so an unedited table maps each input to itself: entry 5000 holds 0.5.
            for (int i = 0; i < NUM_LUT_VALUES; i++)
                r_LUT[i] = g_LUT[i] = b_LUT[i] = rgb_LUT[i] = i * LUT_RATIO;
            rLUTValid = false;
            gLUTValid = false;
            bLUTValid = false;
            rgbLUTValid = false;

            chromaticAberration = 0f;
            chromaticRed = chromaticGreen = chromaticBlue = true;
            sRGB = false;


            curvesInfo = new CurvesInfo(true);

            blurSharpen = 0f;

            bloomSize = 1f;
            bloomWeight = 0f;
            fireflyThresh = 0f;
            bloomThresh = 0f;
            noiseThresh = 0f;
            dofEnabled = false;

            apertureSides = 5;
            apertureAngle = 0f;
            apertureRoundness = 0.2f;
            apertureBorder = 0f;

            zSourceType = 0;
            zSourceName = string.Empty;
            invertZ = false;
            zFocalPoint = 0.5f;
            defocusAmount = 0f;
            boostHighlights = 0f;

            // Start false, the same state every aperture or Z-source setter leaves after a change.
            this.DoFApertureValid = false;
            this.DoFZSourceValid = false;

            this.reverseLutOrder = false;

            whiteBalanceR = 1f;
            whiteBalanceG = 1f;
            whiteBalanceB = 1f;

            tonemappingEnabled = false;
            tonemappingHighlights = tonemappingShadows = 0f;

            iccFilename = string.Empty;
            iccRenderingIntent = 0;
            iccCompensateBlackpoint = false;
            iccEnabled = false;

            bloomSaturation = 1f;

            dofHighQuality = false;
            dofCompress = 0f;

            glareWeight = 0f;
            glareThresh = 0f;
            glareSize = 1f;
            glareAdditive = 0.5f;
            glareSourceType = 0;
            glareSourceName = string.Empty;
            this.GlareSourceValid = false;

            vignetteFalloff = 0f;

            lutWeight = 1f;
            iccWeight = 1f;
            #endregion
        }

        public bool LUTEnabled
        {
            get { return lutEnabled; }
            set { lutEnabled = value; }
        }

        /// <summary>
        /// Loads with error reporting on, so a parse failure is shown in a message box.
        /// </summary>
        public void Load3DLut()
        {
            Load3DLut(false);
        }

        /// <summary>
        /// Replaces LUT3D from lut3DFile: a null or empty path clears it, and a parse failure also
        /// clears it and shows the error unless quiet is true. The previous Cube3DLUT is deleted
        /// only when LutManager.IsLutReferenced returns false for it, which matters because Clone
        /// shares the same instance between copies. The check runs after LUT3D has been replaced.
        /// </summary>
        public void Load3DLut(bool quiet)
        {
            var oldLut = this.LUT3D;

            //clear 
            if (string.IsNullOrEmpty(lut3DFile))
            {
                this.LUT3D = null;
            }
            else
            {
                try
                {
                    this.LUT3D = LutManager.ParseCube3DLUTFile(lut3DFile);
                }
                catch(Exception ex)
                {
                    if (!quiet)
                        MessageBoxExt.ShowError(Resources.ColorInfoLUTError + ex.Message);
                    this.LUT3D = null;
                }
            }

            if (oldLut != null)
                if (!LutManager.IsLutReferenced(oldLut))
                    oldLut.DeleteLUT();


            
        }


        /// <summary>
        /// Setting the path loads nothing; Load3DLut must run afterwards for LUT3D to follow it.
        /// </summary>
        public string LUT3DFile
        {
            get { return lut3DFile; }
            set { lut3DFile = value; }
        }

        internal Cube3DLUT LUT3D
        {
            get { return lut3D; }
            set { lut3D = value; }
        }

        public bool LUTisLogarithmic
        {
            get { return lutisLog; }
            set { lutisLog = value; }
        }


        /// <summary>
        /// Clamped to -10..10 and used as a power of two in the matrix, so 1 doubles the channel
        /// gains and -1 halves them. The change test compares the raw value, so storing 15 when 10
        /// is held still recomputes.
        /// </summary>
        public float Exposure
        {
            get { return exposure; }
            set
            {
                if (exposure != value)
                {
                    exposure = Math.Max(-10f, Math.Min(10f, value));
                    UpdateColorMatrix();
                }
            }
        }

        /// <summary>
        /// Clamped to -1..1 and stored as the seventh matrix value unchanged.
        /// </summary>
        public float Offset
        {
            get { return offset; }
            set
            {
                if (offset != value)
                {
                    offset = Math.Max(-1f, Math.Min(1f, value));
                    UpdateColorMatrix();
                }
            }
        }

        /// <summary>
        /// Clamped to 0..10; unlike its neighbours it does not rebuild the matrix, since contrast
        /// is not part of it.
        /// </summary>
        public float Contrast
        {
            get { return contrast; }
            set 
            {
                if (contrast != value)
                {
                    contrast = Math.Max(0f, Math.Min(10f, value));
                }
            }
        }

        /// <summary>
        /// Clamped to -10..10; at +10 and exposure 0 the channel gains before white balance become
        /// 0.6, 0.9 and 1.5.
        /// </summary>
        public float Temperature
        {
            get { return temperature; }
            set
            {
                if (temperature != value)
                {
                    temperature = Math.Max(-10f, Math.Min(10f, value));
                    UpdateColorMatrix();
                }
            }
        }

        /// <summary>
        /// Clamped to -10..10; 1 leaves colors unchanged and 0 gives the pure weighted-grey matrix
        /// traced in UpdateColorMatrix.
        /// </summary>
        public float Saturation
        {
            get { return saturation; }
            set
            {
                if (saturation != value)
                {
                    saturation = Math.Max(-10f, Math.Min(10f, value));
                    UpdateColorMatrix();
                }
            }
        }

        /// <summary>
        /// Clamped to 0.1..10 and kept out of the matrix, so changing it recomputes nothing here.
        /// </summary>
        public float Gamma
        {
            get { return gamma; }
            set { gamma = Math.Max(0.1f, Math.Min(10.0f, value)); }
        }


        /// <summary>
        /// Toggling does not recompute the matrix; the ColorMatrix12 getter reads this flag each
        /// time.
        /// </summary>
        public bool MatrixEnabled
        {
            get { return matrixEnabled; }
            set { matrixEnabled = value; }
        }


        public bool CurvesEnabled
        {
            get { return curvesEnabled; }
            set { curvesEnabled = value; }
        }



        internal bool RLUTValid
        {
            get { return rLUTValid; }
            set { rLUTValid = value; }
        }

        internal bool GLUTValid
        {
            get { return gLUTValid; }
            set { gLUTValid = value; }
        }

        internal bool BLUTValid
        {
            get { return bLUTValid; }
            set { bLUTValid = value; }
        }

        internal bool RGBLUTValid
        {
            get { return rgbLUTValid; }
            set { rgbLUTValid = value; }
        }

        /// <summary>
        /// Returns null when the matrix is off or when all seven values equal the defaults exactly,
        /// so a caller can skip the matrix step; otherwise it returns the live array, not a copy.
        /// </summary>
        internal float[] ColorMatrix12
        {
            get 
            {
                if (!matrixEnabled)
                    return null;

                for (int i = 0; i < 7; i++)
                {
                    if (colorMatrix12[i] != ColorInfo.DefaultColorMatrix12[i])
                        return colorMatrix12;
                }

                return null;
            }
        }

        /// <summary>
        /// Assigning a new table clears its valid flag; writing into the elements of the returned
        /// array does not.
        /// </summary>
        internal float[] R_LUT
        {
            get { return r_LUT; }
            set 
            { 
                r_LUT = value;
                rLUTValid = false;
            }
        }

        internal float[] G_LUT
        {
            get { return g_LUT; }
            set
            {
                g_LUT = value;
                gLUTValid = false;
            }
        }

        internal float[] B_LUT
        {
            get { return b_LUT; }
            set
            {
                b_LUT = value;
                bLUTValid = false;
            }
        }

        internal float[] RGB_LUT
        {
            get { return rgb_LUT; }
            set
            {
                rgb_LUT = value;
                rgbLUTValid = false;
            }
        }


        public CurvesInfo CurvesInfo
        {
            get { return curvesInfo; }
            set { curvesInfo = value; }
        }

        /// <summary>
        /// Rebuilds the four curve tables from CurvesInfo, sampled as the Curves panel's curves.
        /// </summary>
        internal void RebuildCurveLuts()
        {
            // Needs curvesInfo non-null with point sets at indices 0 to 3; each one is turned into
            // a spline and written into its table.
            for (int i = 0; i < 4; i++)
                SetCurveLut(i, new CubicSpline(curvesInfo.Points[i], 5000));
        }

        /// <summary>
        /// Curve index 0 is master and 1 to 3 are red, green and blue; any other index changes
        /// nothing. Each table is rebuilt at its current length.
        /// </summary>
        internal void SetCurveLut(int index, CubicSpline spline)
        {
            switch (index)
            {
                // Assigning through the properties clears the matching valid flag as well as
                // swapping the table.
                case 0: RGB_LUT = spline.GetLutValues(RGB_LUT.Length); break;
                case 1: R_LUT = spline.GetLutValues(R_LUT.Length); break;
                case 2: G_LUT = spline.GetLutValues(G_LUT.Length); break;
                case 3: B_LUT = spline.GetLutValues(B_LUT.Length); break;
            }
        }


        public bool VignetteEnabled
        {
            get { return vignetteEnabled; }
            set { vignetteEnabled = value; }
        }

        /// <summary>
        /// Intensity is clamped to 0..10 and both offsets to -1..1, so 1.5 becomes 1 and -3 becomes
        /// -1.
        /// </summary>
        public float VignetteIntensity
        {
            get { return vignetteIntensity; }
            set { vignetteIntensity = Math.Max(0f, Math.Min(10f, value)); }
        }

        public float VignetteOffsetX
        {
            get { return vignetteOffsetX; }
            set { vignetteOffsetX = Math.Max(-1f, Math.Min(1f, value)); }
        }

        public float VignetteOffsetY
        {
            get { return vignetteOffsetY; }
            set { vignetteOffsetY = Math.Max(-1f, Math.Min(1f, value)); }
        }

        /// <summary>
        /// Clamped to 0..10; the three channel flags are stored as given.
        /// </summary>
        public float ChromaticAberration
        {
            get { return chromaticAberration; }
            set { chromaticAberration = Math.Max(0f, Math.Min(10f, value)); }
        }

        public bool ChromaticRed
        {
            get { return chromaticRed; }
            set { chromaticRed = value; }
        }

        public bool ChromaticGreen
        {
            get { return chromaticGreen; }
            set { chromaticGreen = value; }
        }

        public bool ChromaticBlue
        {
            get { return chromaticBlue; }
            set { chromaticBlue = value; }
        }

        public bool SRGB
        {
            get { return sRGB; }
            set { sRGB = value; }
        }


        public bool FiltersEnabled
        {
            get { return filtersEnabled; }
            set { filtersEnabled = value; }
        }


        /// <summary>
        /// The lens-filter values from here to BoostHighlights are stored without clamping or flag
        /// changes, apart from the aperture and Z-source ones.
        /// </summary>
        public float BlurSharpen
        {
            get { return blurSharpen; }
            set { blurSharpen = value; }
        }

        public float BloomSize
        {
            get { return bloomSize; }
            set { bloomSize = value; }
        }

        public float BloomWeight
        {
            get { return bloomWeight; }
            set { bloomWeight = value; }
        }

        public float FireflyThresh
        {
            get { return fireflyThresh; }
            set { fireflyThresh = value; }
        }

        public float BloomThresh
        {
            get { return bloomThresh; }
            set { bloomThresh = value; }
        }

        public float NoiseThresh
        {
            get { return noiseThresh; }
            set { noiseThresh = value; }
        }

        public bool DofEnabled
        {
            get { return dofEnabled; }
            set { dofEnabled = value; }
        }

        /// <summary>
        /// Clamped to 3..12, so 2 becomes 3 and 20 becomes 12; any change clears DoFApertureValid.
        /// </summary>
        public int ApertureSides
        {
            get { return apertureSides; }
            set 
            {
                if (apertureSides != value)
                {
                    apertureSides = Math.Min(12, Math.Max(3, value));
                    this.DoFApertureValid = false;
                }
            }
        }

        /// <summary>
        /// Unclamped, but a change clears DoFApertureValid like the other aperture-shape values.
        /// </summary>
        public float ApertureAngle
        {
            get { return apertureAngle; }
            set 
            {
                if (apertureAngle != value)
                {
                    apertureAngle = value;
                    this.DoFApertureValid = false;
                }
            }
        }

        public float ApertureRoundness
        {
            get { return apertureRoundness; }
            set 
            {
                if (apertureRoundness != value)
                {
                    apertureRoundness = value;
                    this.DoFApertureValid = false;
                }
            }
        }

        public float ApertureBorder
        {
            get { return apertureBorder; }
            set 
            {
                if (apertureBorder != value)
                {
                    apertureBorder = value;
                    this.DoFApertureValid = false;
                }
            }
        }

        /// <summary>
        /// Z-source type, name and inversion clear DoFZSourceValid on change; focal point and
        /// defocus amount do not.
        /// </summary>
        public int ZSourceType
        {
            get { return zSourceType; }
            set 
            { 
                if(zSourceType != value)
                {
                    zSourceType = value;
                    this.DoFZSourceValid = false;
                }
            }
        }

        public string ZSourceName
        {
            get { return zSourceName; }
            set 
            {
                if (zSourceName != value)
                {
                    zSourceName = value;
                    this.DoFZSourceValid = false;
                }
            }
        }

        public bool InvertZ
        {
            get { return invertZ; }
            set 
            {
                if (invertZ != value)
                {
                    invertZ = value;
                    this.DoFZSourceValid = false;
                }
            }
        }

        public float ZFocalPoint
        {
            get { return zFocalPoint; }
            set { zFocalPoint = value; }
        }
        
        public float DefocusAmount
        {
            get { return defocusAmount; }
            set { defocusAmount = value; }
        }

        public float BoostHighlights
        {
            get { return boostHighlights; }
            set { boostHighlights = value; }
        }

        public float DofCompress
        {
            get { return dofCompress; }
            set { dofCompress = value; }
        }
        
        public bool DofHighQuality
        {
            get { return dofHighQuality; }
            set { dofHighQuality = value; }
        }

        /// <summary>
        /// Auto-properties with no backing field; this class only sets them false, on construction
        /// and on each relevant change.
        /// </summary>
        internal bool DoFApertureValid
        {
            get;
            set;
        }

        internal bool DoFZSourceValid
        {
            get;
            set;
        }

        public bool ReverseLutOrder
        {
            get { return reverseLutOrder; }
            set { reverseLutOrder = value; }
        }


        /// <summary>
        /// Stored unclamped; UpdateColorMatrix floors each channel at 0.001 before dividing by it,
        /// so 0 or a negative value does not divide by zero.
        /// </summary>
        public float WhiteBalanceR
        {
            get { return whiteBalanceR; }
            set 
            {
                if (whiteBalanceR != value)
                {
                    whiteBalanceR = value;
                    this.UpdateColorMatrix();
                }
            }
        }

        public float WhiteBalanceG 
        {
            get { return whiteBalanceG; }
            set 
            {
                if (whiteBalanceG != value)
                {
                    whiteBalanceG = value;
                    this.UpdateColorMatrix();
                }
            }
        }

        public float WhiteBalanceB 
        {
            get { return whiteBalanceB; }
            set 
            {
                if (whiteBalanceB != value)
                {
                    whiteBalanceB = value;
                    this.UpdateColorMatrix();
                }
            }
        }

        public bool TonemappingEnabled
        {
            get { return tonemappingEnabled; }
            set { tonemappingEnabled = value; }
        }

        public float TonemappingHighlights
        {
            get { return tonemappingHighlights; }
            set { tonemappingHighlights = value; }
        }
        
        public float TonemappingShadows
        {
            get { return tonemappingShadows; }
            set { tonemappingShadows = value; }
        }

        /// <summary>
        /// Builds a transform from the file name, rendering intent and black-point flag, or none
        /// when the name is null or empty. A result of 0 counts as failure and clears IccFilename,
        /// so a failed profile name is not kept. The old transform is deleted only when
        /// IccManager.IsIccReferenced returns false for it.
        /// </summary>
        public void LoadIccProfile()
        {            
            int oldTransform = this.IccTransformId;

            //clear 
            if (string.IsNullOrEmpty(iccFilename))
            {
                this.IccTransformId = 0;
            }
            else
            {
                this.IccTransformId = IccManager.CreateIccTransform(iccFilename, iccRenderingIntent, iccCompensateBlackpoint);
            }

            if (this.IccTransformId == 0)
                this.IccFilename = string.Empty;

            if (oldTransform != 0)
                if(!IccManager.IsIccReferenced(oldTransform))
                    IccManager.DeleteIccTransform(oldTransform);



        }

        public bool IccEnabled
        {
            get { return iccEnabled; }
            set { iccEnabled = value; }
        }

        /// <summary>
        /// Setting the name creates no transform; LoadIccProfile does.
        /// </summary>
        public string IccFilename
        {
            get { return iccFilename; }
            set { iccFilename = value; }
        }

        /// <summary>
        /// Clamped to 0..3, so 5 becomes 3 and -1 becomes 0.
        /// </summary>
        public int IccRenderingIntent
        {
            get { return iccRenderingIntent; }
            set { iccRenderingIntent = Math.Min(3, Math.Max(0, value)); }
        }

        public bool IccCompensateBlackpoint
        {
            get { return iccCompensateBlackpoint; }
            set { iccCompensateBlackpoint = value; }
        }


        /// <summary>
        /// Clamped to 0..2, with 1 as the constructor default.
        /// </summary>
        public float BloomSaturation
        {
            get { return bloomSaturation; }
            set { bloomSaturation = Math.Min(2f, Math.Max(0f, value)); }
        }

        public float GlareSize
        {
            get { return glareSize; }
            set { glareSize = value; }
        }

        public float GlareWeight
        {
            get { return glareWeight; }
            set { glareWeight = value; }
        }

        public float GlareThresh
        {
            get { return glareThresh; }
            set { glareThresh = value; }
        }

        public float GlareAdditive
        {
            get { return glareAdditive; }
            set { glareAdditive = value; }
        }

        /// <summary>
        /// Glare type and name clear GlareSourceValid on change; the glare size, weight, threshold
        /// and additive values do not.
        /// </summary>
        public int GlareSourceType
        {
            get { return glareSourceType; }
            set 
            {
                if (glareSourceType != value)
                {
                    glareSourceType = value;
                    this.GlareSourceValid = false;
                }
            }
        }

        public string GlareSourceName
        {
            get { return glareSourceName; }
            set 
            {
                if (glareSourceName != value)
                {
                    glareSourceName = value;
                    this.GlareSourceValid = false;
                }
            }
        }
        internal bool GlareSourceValid
        {
            get;
            set;
        }


        /// <summary>
        /// Falloff and both blend weights are clamped to 0..1.
        /// </summary>
        public float VignetteFalloff
        {
            get { return vignetteFalloff; }
            set { vignetteFalloff = Math.Max(0f, Math.Min(1f, value)); }
        }

        public float LUTWeight
        {
            get { return lutWeight; }
            set { lutWeight = Math.Max(0f, Math.Min(1f, value)); }
        }
        public float IccWeight
        {
            get { return iccWeight; }
            set { iccWeight = Math.Max(0f, Math.Min(1f, value)); }
        }

        /// <summary>
        /// Scales the three channels down together when any exceeds 1, so the largest becomes 1,
        /// then converts to bytes by truncation: (2, 1, 0.5) becomes (1, 0.5, 0.25) and then (255,
        /// 127, 63). Channels at or below 1 are left as they are.
        /// </summary>
        internal Color GetNormalizedWhiteBalanceColor()
        {
            float r = this.whiteBalanceR;
            float g = this.whiteBalanceG;
            float b = this.whiteBalanceB;

            float max = Math.Max(r, Math.Max(g, b));
            if (max > 1.0f)
            {
                r /= max;
                g /= max;
                b /= max;
            }

            return Color.FromArgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        /// <summary>
        /// Rebuilds colorMatrix12 as a new array, so an array obtained earlier from ColorMatrix12
        /// keeps its old values. The layout is three pairs, red, green and blue, each a channel
        /// gain times (weight + saturation) and times the weight alone, followed by the offset. At
        /// saturation 0 and exposure 0 it yields {0.3086, 0.3086, 0.6094, 0.6094, 0.0820, 0.0820,
        /// 0}.
        /// </summary>
        private void UpdateColorMatrix()
        {
            float exp = (float)Math.Pow(2.0, exposure);
            float add = offset;
            float sat = saturation;
            // The three weights sum to 1, and each is scaled by (1 - sat), so at sat 1 they vanish
            // and leave only the diagonal terms.
            float satComp1 = (1.0f - sat) * 0.3086f;
            float satComp2 = (1.0f - sat) * 0.6094f;
            float satComp3 = (1.0f - sat) * 0.0820f;
            float expR = exp - temperature * 0.04f;
            float expG = exp - temperature * 0.01f;
            float expB = exp + temperature * 0.05f;


            // White balance multipliers
            float wb_r = 1.0f / Math.Max(0.001f, whiteBalanceR);
            // Inverts each white-balance value and divides by the mean of the three inverses, so
            // the multipliers average 1: (2, 1, 1) gives 0.5, 1, 1, mean 0.8333, then 0.6, 1.2 and
            // 1.2.
            float wb_g = 1.0f / Math.Max(0.001f, whiteBalanceG);
            float wb_b = 1.0f / Math.Max(0.001f, whiteBalanceB);
            float wb_avg = (wb_r + wb_g + wb_b) / 3.0f;
            wb_r /= wb_avg;
            wb_g /= wb_avg;
            wb_b /= wb_avg;

            // Incorporate white balance into color matrix
            expR *= wb_r;
            expG *= wb_g;
            expB *= wb_b;



            colorMatrix12 = new float[] {expR * (satComp1 + sat), expR * satComp1, expG * (satComp2 + sat), 
                                         expG * satComp2, expB * (satComp3 + sat), expB * satComp3, add};
        }

        /// <summary>
        /// Copies the settings into a new instance. The first block writes fields directly, and the
        /// later ones go through setters, so their clamps and valid-flag resets apply. The
        /// Cube3DLUT instance is shared with the source rather than reloaded, and the curve tables
        /// are rebuilt from the curves. IccTransformId is not copied, so the clone holds no ICC
        /// transform until LoadIccProfile runs.
        /// </summary>
        public object Clone()
        {
            ColorInfo ci = new ColorInfo();

            ci.exposure = this.exposure;
            ci.offset = this.offset;
            ci.contrast = this.contrast;
            ci.temperature = this.temperature;
            ci.saturation = this.saturation;
            ci.gamma = this.gamma;
            ci.matrixEnabled = this.matrixEnabled;
            ci.vignetteEnabled = this.vignetteEnabled;
            ci.vignetteIntensity = this.vignetteIntensity;
            ci.vignetteOffsetX = this.vignetteOffsetX;
            ci.vignetteOffsetY = this.vignetteOffsetY;
            ci.curvesEnabled = this.curvesEnabled;
            // Cloned so later curve edits on either instance leave the other alone; the tables are
            // rebuilt from it below.
            ci.curvesInfo = (CurvesInfo)this.curvesInfo.Clone();
            ci.lutEnabled = this.lutEnabled;
            ci.lut3DFile = this.lut3DFile;
            ci.lut3D = this.lut3D;
            ci.lutisLog = this.lutisLog;
            ci.chromaticAberration = this.chromaticAberration;
            ci.chromaticRed = this.chromaticRed;
            ci.chromaticGreen = this.chromaticGreen;
            ci.chromaticBlue = this.chromaticBlue;
            ci.sRGB = this.sRGB;

            // From here on the copy goes through setters; ci is fresh from the constructor, so the
            // flags those setters clear are already false.
            ci.FiltersEnabled = this.FiltersEnabled;
            ci.BlurSharpen = this.BlurSharpen;
            ci.BloomSize = this.BloomSize;
            ci.BloomWeight =this.BloomWeight;
            ci.BloomThresh = this.BloomThresh;
            ci.FireflyThresh = this.FireflyThresh;
            ci.NoiseThresh = this.NoiseThresh;
            ci.DofEnabled = this.DofEnabled;
            ci.ApertureSides = ApertureSides;
            ci.ApertureAngle = ApertureAngle;
            ci.ApertureRoundness = ApertureRoundness;
            ci.ApertureBorder = ApertureBorder;
            ci.ZSourceType = ZSourceType;
            ci.ZSourceName = ZSourceName;
            ci.InvertZ = InvertZ;
            ci.ZFocalPoint = ZFocalPoint;
            ci.DefocusAmount = DefocusAmount;
            ci.BoostHighlights = BoostHighlights;
            ci.ReverseLutOrder = ReverseLutOrder;
            ci.WhiteBalanceR = WhiteBalanceR;
            ci.WhiteBalanceG = WhiteBalanceG;
            ci.WhiteBalanceB = WhiteBalanceB;

            ci.TonemappingHighlights = TonemappingHighlights;
            ci.TonemappingShadows = TonemappingShadows;
            ci.TonemappingEnabled = TonemappingEnabled;

            ci.IccEnabled = IccEnabled;
            ci.IccFilename = IccFilename;
            ci.IccRenderingIntent = IccRenderingIntent;
            ci.IccCompensateBlackpoint = IccCompensateBlackpoint;

            ci.BloomSaturation = BloomSaturation;

            ci.DofHighQuality = DofHighQuality;
            ci.DofCompress = DofCompress;

            ci.GlareSize = GlareSize;
            ci.GlareWeight = GlareWeight;
            ci.GlareThresh = GlareThresh;
            ci.GlareAdditive = GlareAdditive;
            ci.GlareSourceType = GlareSourceType;
            ci.GlareSourceName = GlareSourceName;

            ci.VignetteFalloff = VignetteFalloff;

            ci.LUTWeight = LUTWeight;
            ci.IccWeight = IccWeight;

            // Needed because exposure, offset, temperature and saturation were written straight to
            // fields above, bypassing the setters that would rebuild the matrix.
            ci.UpdateColorMatrix();
            ci.RebuildCurveLuts();

            return ci;
        }

        /// <summary>
        /// XmlSerializer writes only public read-write members, so the curve tables, valid flags,
        /// LUT3D and IccTransformId are not saved; the LUT and ICC file names are, and are reloaded
        /// on load.
        /// </summary>
        internal void SaveToFile(string fileName)
        {
            XmlSerializer serializer;
            serializer = new XmlSerializer(typeof(ColorInfo));
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineHandling = NewLineHandling.None;

            using (XmlWriter xmlWriter = XmlWriter.Create(fileName, settings))
            {
                serializer.Serialize(xmlWriter, this);
            }
        }

        /// <summary>
        /// Writes the same XML to memory and returns it through Helpers.EncodeBase64;
        /// LoadFromString decodes input that starts with Helpers.B64Prefix and reads any other
        /// input as plain XML.
        /// </summary>
        internal string Serialize()
        {
            XmlSerializer serializer;
            serializer = new XmlSerializer(typeof(ColorInfo));
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineHandling = NewLineHandling.None;
            settings.Encoding = Helpers.UTF8;




            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stream, Helpers.UTF8))
                {
                    serializer.Serialize(xmlTextWriter, this);
                    return Helpers.EncodeBase64(stream.ToArray());
                }
            }

        }

        /// <summary>
        /// Deserializes into a separate instance and only then applies it with CopyFrom, so
        /// malformed XML throws before this instance is touched. A null string throws at
        /// StartsWith.
        /// </summary>
        internal void LoadFromString(string xmlString)
        {
            if (xmlString.StartsWith(Helpers.B64Prefix))
            {
                xmlString = Helpers.DecodeBase64(xmlString);
            }

            XmlSerializer serializer;
            serializer = new XmlSerializer(typeof(ColorInfo));

            using (StringReader sr = new StringReader(xmlString))
            using (XmlTextReader xmlTextReader = new XmlTextReader((sr)))
            {
                // With no resolver, DTD and external entity references in the XML are not fetched.
                xmlTextReader.XmlResolver = null;
                ColorInfo ci = (ColorInfo)serializer.Deserialize(xmlTextReader);
                this.CopyFrom(ci);

            }
        }

        /// <summary>
        /// A missing file throws before any parsing, and a parse error throws before CopyFrom, so
        /// in both cases this instance keeps its settings.
        /// </summary>
        internal void LoadFromFile(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException(filename);

            XmlSerializer serializer;
            serializer = new XmlSerializer(typeof(ColorInfo));

            using (XmlTextReader xmlTextReader = new XmlTextReader(filename))
            {
                xmlTextReader.XmlResolver = null;
                ColorInfo ci = (ColorInfo)serializer.Deserialize(xmlTextReader);
                this.CopyFrom(ci);
            }
        }

        /// <summary>
        /// Applies every setting from source, then recomputes and reloads. The enable flags and
        /// core matrix inputs are written first, some directly to fields, then the curves are
        /// cloned and their tables rebuilt, and the rest go through setters. One UpdateColorMatrix
        /// call then covers the direct writes, the LUT and ICC are reloaded from their file names
        /// rather than shared with source, and the host form is refreshed.
        /// </summary>
        internal void CopyFrom(ColorInfo source)
        {
            this.MatrixEnabled = source.MatrixEnabled;
            this.LUTEnabled = source.LUTEnabled;
            this.CurvesEnabled = source.CurvesEnabled;
            // Direct field writes skip the setters' clamps and matrix rebuilds; the single
            // UpdateColorMatrix call near the end makes up for the rebuilds.
            exposure = source.Exposure;
            offset = source.Offset;
            contrast = source.Contrast;
            temperature = source.Temperature;
            saturation = source.Saturation;
            gamma = source.Gamma;
            this.VignetteEnabled = source.VignetteEnabled;
            this.VignetteIntensity = source.VignetteIntensity;
            this.vignetteOffsetX = source.VignetteOffsetX;
            this.vignetteOffsetY = source.VignetteOffsetY;
            this.SRGB = source.SRGB;
            this.ChromaticAberration = source.chromaticAberration;
            this.chromaticRed = source.chromaticRed;
            this.chromaticGreen = source.chromaticGreen;
            this.chromaticBlue = source.chromaticBlue;
            this.LUT3DFile = source.lut3DFile;
            this.LUTisLogarithmic = source.LUTisLogarithmic;
            // Cloned so that later curve edits on this instance leave source unchanged; the
            // tables are rebuilt from it.
            this.CurvesInfo = source.CurvesInfo.Clone() as CurvesInfo;
            RebuildCurveLuts();
        

        

            this.FiltersEnabled = source.FiltersEnabled;
            this.BlurSharpen = source.BlurSharpen;
            this.BloomSize = source.BloomSize;
            this.BloomWeight = source.BloomWeight;
            this.BloomThresh = source.BloomThresh;
            this.FireflyThresh = source.FireflyThresh;
            this.NoiseThresh = source.NoiseThresh;
            this.DofEnabled = source.DofEnabled;
            this.ApertureSides = source.ApertureSides;
            this.ApertureAngle = source.ApertureAngle;
            this.ApertureRoundness = source.ApertureRoundness;
            this.ApertureBorder = source.ApertureBorder;
            this.ZSourceType = source.ZSourceType;
            this.ZSourceName = source.ZSourceName;
            this.InvertZ = source.InvertZ;
            this.ZFocalPoint = source.ZFocalPoint;
            this.DefocusAmount = source.DefocusAmount;
            this.BoostHighlights = source.BoostHighlights;

            this.ReverseLutOrder = source.ReverseLutOrder;

            this.WhiteBalanceR = source.WhiteBalanceR;
            this.WhiteBalanceG = source.WhiteBalanceG;
            this.WhiteBalanceB = source.WhiteBalanceB;

            this.TonemappingHighlights = source.TonemappingHighlights;
            this.TonemappingShadows = source.TonemappingShadows;
            this.TonemappingEnabled = source.TonemappingEnabled;

            this.IccEnabled = source.IccEnabled;
            this.IccFilename = source.IccFilename;
            this.IccRenderingIntent = source.IccRenderingIntent;
            this.IccCompensateBlackpoint = source.IccCompensateBlackpoint;

            this.BloomSaturation = source.BloomSaturation;
            this.DofHighQuality = source.DofHighQuality;
            this.DofCompress = source.DofCompress;
            this.GlareSize = source.GlareSize;
            this.GlareWeight = source.GlareWeight;
            this.GlareThresh = source.GlareThresh;
            this.GlareAdditive = source.GlareAdditive;
            this.GlareSourceType = source.GlareSourceType;
            this.GlareSourceName = source.GlareSourceName;

            this.VignetteFalloff = source.VignetteFalloff;

            this.LUTWeight = source.LUTWeight;
            this.IccWeight = source.IccWeight;


            UpdateColorMatrix();
            // Reports errors: a bad LUT path shows a message box and leaves LUT3D null while
            // LUT3DFile keeps the path.
            Load3DLut();
            // A transform that cannot be created clears IccFilename, so after this call the name
            // may differ from source's.
            LoadIccProfile();

            // Runs on every CopyFrom, so each load from a file or string also refreshes the host
            // form's controls.
            Root.CCHostForm.UpdateUI();
        }




    }
}
