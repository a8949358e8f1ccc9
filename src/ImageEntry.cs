using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using VFBPlus2.ColorCorrection;
using VFBPlus2.Stamper;

namespace VFBPlus2
{
    /// <summary>
    /// One history image: its render elements (elements[0] is the main one, each a native buffer
    /// with a .vfb cache file), its colour correction and the values the stamper shows.
    /// </summary>
    public class ImageEntry
    {
        [DllImport("VFBPlus2.dlx")]
        protected static extern float GetCurrentGamma();

        internal const string renderStartFormat = "yyyy-MM-dd HH:mm:ss";
        internal const string renderTimeFormat = "{0} h {1} min {2} s";

        /// <summary>
        /// The stamp tags GetValue answers; each is the name of a property below.
        /// </summary>
        internal static readonly List<string> InfoStrings = new List<string>(new string[] { "Title",
            "MaxFilename",
            "View",
            "Frame",
            "RenderTimeString",
            "RendererName",
            "Width",
            "Height",
            "PixelAspect",
            "OriginalGamma",
            "RenderStartTime",
            "RenderEndTime",
            "ActiveElement" });

        public static event EventHandler<ImageProcessingEventArgs> ProcessingProgress;

        static int lastID;
        static long lastTimeStamp;
        static int currentFrame;

        /// <summary>
        /// Set by the script engine while GetMaxScriptValue runs.
        /// </summary>
        public static string MaxScriptResult;

        internal List<RenderElement> elements;
        internal int width, height;
        internal float pixelAspect = 1.0f;
        internal float originalGamma;
        /// <summary>
        /// yyyyMMddHHmmssfff, unique per entry; fixed width so the cache file names sort and
        /// group by it.
        /// </summary>
        internal string timeStamp;
        internal string titleString;
        internal string view = string.Empty;
        internal string frame = string.Empty;
        internal DateTime renderStartTimeDT;
        internal string renderStartTime, renderEndTime;
        /// <summary>
        /// null means RenderTimeString rebuilds it from renderTime.
        /// </summary>
        internal string renderTimeString;
        internal TimeSpan renderTime;
        internal bool isRendering;
        internal int viewNodeHandle;
        internal Bitmap thumbnail;
        /// <summary>
        /// Index into elements of the element the viewer shows.
        /// </summary>
        internal int activeElement;

        /// <summary>
        /// One slot per renderer property (Renderer.PropertyNames order); the host fills the
        /// requestedProperties slots when the stamper resolves them.
        /// </summary>
        public string[] RendererValues;
        public int[] requestedProperties;

        string title;
        string maxFilename;
        RendererType renderer;
        ColorInfo ccInfo;

        public ImageEntry()
        {
            // Entries made in the same millisecond still get distinct stamps.
            long stamp = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture));
            lastTimeStamp = stamp > lastTimeStamp ? stamp : lastTimeStamp + 1;
            timeStamp = lastTimeStamp.ToString(CultureInfo.InvariantCulture);
            elements = new List<RenderElement>(1);
            elements.Add(new RenderElement(GetUniqueID(), "RGB", GetUniqueFilename(0), ElementType.Main));
            ccInfo = ColorInfo.Global;
        }

        #region Properties

        internal List<RenderElement> Elements { get { return elements; } }
        internal string Title { get { return title; } set { title = value; } }
        internal string TitleString { get { return titleString; } }
        internal string View { get { return view; } set { view = value; } }
        internal string Frame { get { return frame; } set { frame = value; } }
        public string MaxFilename { get { return maxFilename; } set { maxFilename = value; } }
        public object RendererInstance { get; set; }
        internal int Width { get { return width; } }
        internal int Height { get { return height; } }
        internal float PixelAspect { get { return pixelAspect; } }
        internal float OriginalGamma { get { return originalGamma; } }
        internal string RenderStartTime { get { return renderStartTime; } }
        internal string RenderEndTime { get { return renderEndTime; } }
        internal Size Size { get { return new Size(width, height); } }
        /// <summary>
        /// Made from the main element on first use, 64 pixels high.
        /// </summary>
        internal Bitmap Thumbnail
        {
            get
            {
                if (thumbnail == null && width > 0 && height > 0)
                    using (Bitmap b = Process(0, true, true, true, ccInfo.Gamma, ImageFlags.PRC_CHANNEL_RGB))
                        thumbnail = new Bitmap(b, Math.Max(1, width * 64 / height), 64);
                return thumbnail;
            }
        }

        /// <summary>
        /// Setting it gives RendererValues one empty slot per property.
        /// </summary>
        public RendererType Renderer
        {
            get { return renderer; }
            set
            {
                renderer = value;
                RendererValues = value == null ? null : new string[value.PropertyNames.Length];
            }
        }

        internal string RendererName { get { return renderer == null ? string.Empty : renderer.Name; } }

        /// <summary>
        /// Never null: null means the global correction.
        /// </summary>
        public ColorInfo CCInfo
        {
            get { return ccInfo; }
            set { ccInfo = value ?? ColorInfo.Global; }
        }

        /// <summary>
        /// While rendering, the time so far; afterwards the final time, formatted once.
        /// </summary>
        internal string RenderTimeString
        {
            get
            {
                if (isRendering)
                    return FormatTime(DateTime.Now.Subtract(renderStartTimeDT));
                if (renderTimeString == null)
                    renderTimeString = FormatTime(renderTime);
                return renderTimeString;
            }
        }

        internal string ActiveElement
        {
            get { return activeElement < elements.Count ? elements[activeElement].name : string.Empty; }
        }

        internal string[] ElementNames
        {
            get { return elements.ConvertAll(e => e.name).ToArray(); }
        }

        internal string FilmStripInfo
        {
            get
            {
                string info = titleString + "\n" + renderStartTime;
                if (isRendering || renderTime > TimeSpan.Zero)
                    info += "\n" + RenderTimeString;
                return info;
            }
        }

        #endregion

        static string FormatTime(TimeSpan t)
        {
            return string.Format(renderTimeFormat, (int)t.TotalHours, t.Minutes, t.Seconds);
        }

        protected internal virtual bool Initialize()
        {
            renderStartTimeDT = DateTime.Now;
            renderStartTime = renderStartTimeDT.ToString(renderStartFormat);
            originalGamma = GetCurrentGamma();
            return true;
        }

        /// <summary>
        /// Ends a live entry: final times and frame, live buffers closed, display, thumbnail,
        /// film strip and stamp refreshed.
        /// </summary>
        protected internal virtual bool Close()
        {
            isRendering = false;
            renderTime = DateTime.Now.Subtract(renderStartTimeDT);
            renderEndTime = DateTime.Now.ToString(renderStartFormat);
            renderTimeString = null;
            Frame = GetCurrentFrame().ToString();

            foreach (RenderElement e in elements)
                CloseLiveBuffer(e.id);

            if (this == Root.VFB.ImageA)
                Root.VFB.BitmapAChanged();

            if (thumbnail != null)
            {
                thumbnail.Dispose();
                thumbnail = null;
            }

            Root.FilmStrip.UpdateImages();
            Root.VFB.StampingInfo.RequestResolve();
            return true;
        }

        /// <summary>
        /// Frees the native buffers, deletes the cache files of the elements and frees the
        /// thumbnail.
        /// </summary>
        public void Dispose()
        {
            foreach (RenderElement e in elements)
            {
                FreeImage(e.id);
                try
                {
                    if (!string.IsNullOrEmpty(e.filename) && File.Exists(e.filename))
                        File.Delete(e.filename);
                }
                catch (Exception ex)
                {
                    Logger.Log("Failed to delete " + e.filename + ": " + ex.Message);
                }
            }
            if (thumbnail != null)
            {
                thumbnail.Dispose();
                thumbnail = null;
            }
        }

        protected virtual string GetUniqueFilename(int offset)
        {
            return Path.Combine(Root.Settings.historyPath,
                string.Format("VFBPlus2_{0}_{1}.vfb", timeStamp, offset));
        }

        /// <summary>
        /// Native buffer ids; 0 is never used.
        /// </summary>
        internal static int GetUniqueID()
        {
            return Interlocked.Increment(ref lastID);
        }

        internal static string GetUniqueTempFilename(string extension)
        {
            return Path.Combine(Path.GetTempPath(),
                string.Format("VFBPlus2Ext_{0}_{1}.{2}", DateTime.Now.Ticks, GetUniqueID(), extension.TrimStart('.')));
        }

        /// <summary>
        /// The native buffers hold 32-bit float channels.
        /// </summary>
        internal static int GetDepth(int id)
        {
            return 32;
        }

        /// <summary>
        /// The last frame the host reported through SetFrame.
        /// </summary>
        internal static int GetCurrentFrame()
        {
            return currentFrame;
        }

        [DllImport(Root.VFBPLUSDLX)]
        static extern void GetActiveViewName(bool rendering, StringBuilder name, ref int nodeHandle);

        /// <summary>
        /// The host names the view rendered or shown and gives its camera's node handle; 0 (no
        /// camera) keeps CamLink on the global correction.
        /// </summary>
        internal static string GetActiveViewportName(bool rendering, out int nodeHandle)
        {
            StringBuilder name = new StringBuilder(512);
            nodeHandle = 0;
            GetActiveViewName(rendering, name, ref nodeHandle);
            return name.ToString();
        }

        /// <summary>
        /// Shared entries follow CamLink: the view's own correction when on, the global one when
        /// off. Unique corrections stay.
        /// </summary>
        internal void CamLinkStateChanged(bool camLink)
        {
            if (ccInfo.IsUnique())
                return;
            ccInfo = (camLink && viewNodeHandle > 0) ?
                ColorInfo.ViewColorInfos.GetColorInfoByNodeHandle(viewNodeHandle) : ColorInfo.Global;
        }

        /// <summary>
        /// The value of the property the tag names, as text.
        /// </summary>
        internal string GetValue(string tag)
        {
            PropertyInfo p = GetType().GetProperty(tag, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object value = p == null ? null : p.GetValue(this, null);
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Has the host's script engine evaluate the expression and store the result as text in
        /// MaxScriptResult.
        /// </summary>
        internal string GetMaxScriptValue(string expression)
        {
            MaxScriptResult = null;
            Root.ExecuteMaxScript("(dotNetClass \"VFBPlus2.ImageEntry\").MaxScriptResult = ((" + expression + ") as string)");
            return MaxScriptResult ?? "Unknown";
        }

        internal void SetFrame(int n)
        {
            currentFrame = n;
            Frame = n.ToString();
        }

        #region Pixels

        delegate void ProgressCallback(int stage, float progress);

        [DllImport(Root.VFBPLUSDLX)]
        static extern void SetCurveTable(int index, float[] values, int count);
        [DllImport(Root.VFBPLUSDLX)]
        static extern int ProcessImage(int id, string cacheFile, int flags, float[] matrix, int lutId, int iccId,
            float[] values, int count, ProgressCallback progress, IntPtr bgra, int stride, int width, int height);
        [DllImport(Root.VFBPLUSDLX)]
        static extern int SaveImageFile(int id, string cacheFile, string filename, IntPtr bgra, int stride, int width, int height);
        [DllImport(Root.VFBPLUSDLX)]
        static extern void FreeImage(int id);
        [DllImport(Root.VFBPLUSDLX)]
        internal static extern void CloseLiveBuffer(int id);
        [DllImport(Root.VFBPLUSDLX)]
        static extern bool GetImageSaveFilename(StringBuilder sb, ref float gamma);

        /// <summary>
        /// The PRC_CHANNEL_ flag of each DisplayChannel, in its order.
        /// </summary>
        static readonly ImageFlags[] channelFlags = { ImageFlags.PRC_CHANNEL_OPAQUE, ImageFlags.PRC_CHANNEL_RGB,
            ImageFlags.PRC_CHANNEL_ALPHA_INT, ImageFlags.PRC_CHANNEL_RGB, ImageFlags.PRC_CHANNEL_RED,
            ImageFlags.PRC_CHANNEL_RED_INT, ImageFlags.PRC_CHANNEL_GREEN, ImageFlags.PRC_CHANNEL_GREEN_INT,
            ImageFlags.PRC_CHANNEL_BLUE, ImageFlags.PRC_CHANNEL_BLUE_INT };
        static readonly ProgressCallback progressCallback = (stage, progress) =>
        {
            if (ProcessingProgress != null)
                ProcessingProgress(null, new ImageProcessingEventArgs(stage, progress));
        };
        /// <summary>
        /// The native side holds one set of curve tables: those of this correction.
        /// </summary>
        static ColorInfo curvesUploaded;

        /// <summary>
        /// A new 32bpp ARGB bitmap of the element with CCInfo applied, in the display channel.
        /// G-buffer elements follow the disableCC_GB/disableGamma_GB settings.
        /// </summary>
        internal Bitmap ProcessForDisplay(int element, DisplayChannel channel)
        {
            ImageFlags flags = channelFlags[(int)channel] | (Root.Settings.showClamped ? ImageFlags.PRC_CHANNEL_CLAMPED : 0);
            bool gb = elements[element].type == ElementType.GBuffer;
            return Process(element, !(gb && Root.Settings.disableCC_GB), true, true, gb && Root.Settings.disableGamma_GB ? 1f : ccInfo.Gamma, flags);
        }

        /// <summary>
        /// The element as saved: CCInfo unless switched off for output (or for render elements),
        /// the gamma given (0 = the correction's or the host's), and the stamp when active.
        /// </summary>
        Bitmap ProcessForSave(int element, bool applyCC, bool applyStamp, float gamma)
        {
            SettingsClass s = Root.Settings;
            bool main = element == 0;
            if (gamma <= 0)
                gamma = s.useMaxGammaForOutput ? GetCurrentGamma() : ccInfo.Gamma;
            if (!main && s.disableGamma_RE)
                gamma = 1f;
            Bitmap bmp = Process(element, applyCC && !s.disableCCOutput && (main || !s.disableCC_RE), !s.disableSRGBForOutput, !s.disableIccOutput, gamma,
                ImageFlags.PRC_CHANNEL_RGB);
            StampingInfo stamp = Root.VFB.StampingInfo;
            if (applyStamp && main && stamp.Active)
            {
                stamp.RequestResolve();
                using (Graphics g = Graphics.FromImage(bmp))
                    stamp.Paint(g, false, Pens.White, Pens.White);
            }
            return bmp;
        }

        /// <summary>
        /// Runs the native processing of an element into a new bitmap: the flags built from CCInfo,
        /// stale curve tables uploaded, glare and depth-of-field sources prepared.
        /// </summary>
        Bitmap Process(int element, bool applyCC, bool srgb, bool useIcc, float gamma, ImageFlags flags)
        {
            ColorInfo cc = ccInfo;
            RenderElement e = elements[element];
            float[] matrix = null;
            int lut = 0, icc = 0;
            bool filters = applyCC && !(Root.Settings.disableFiltersDuringRender && Root.IsRendering);
            bool dof = filters && cc.DofEnabled, fx = filters && cc.FiltersEnabled, lens = applyCC && cc.VignetteEnabled;
            if (srgb && cc.SRGB)
                flags |= ImageFlags.PRC_SRGB;
            if (applyCC)
            {
                if (fx)
                    GlareManager.PrepareForGlare(cc, this);
                if (dof)
                    DofManager.PrepareForDoF(cc, this);
                matrix = cc.ColorMatrix12;
                if (matrix != null)
                    flags |= ImageFlags.PRC_MATRIX;
                if (cc.CurvesEnabled)
                {
                    flags |= ImageFlags.PRC_CURVES;
                    UploadCurves(cc);
                }
                if (cc.LUTEnabled && cc.LUT3D != null)
                {
                    lut = cc.LUT3D.ID;
                    flags |= (cc.LUTisLogarithmic ? ImageFlags.PRC_LUTLOG : 0) | (cc.ReverseLutOrder ? ImageFlags.PRC_LUTREVERSE : 0);
                }
                if (useIcc && cc.IccEnabled)
                    icc = cc.IccTransformId;
                if (lens && cc.ChromaticRed) flags |= ImageFlags.PRC_CARED;
                if (lens && cc.ChromaticGreen) flags |= ImageFlags.PRC_CAGREEN;
                if (lens && cc.ChromaticBlue) flags |= ImageFlags.PRC_CABLUE;
            }
            float[] values = { applyCC && cc.MatrixEnabled ? cc.Contrast : 1f, gamma, cc.LUTWeight, cc.IccWeight,
                dof ? cc.DefocusAmount : 0f, fx ? cc.NoiseThresh : 0f, fx ? cc.GlareWeight : 0f,
                cc.ZFocalPoint, cc.BoostHighlights, cc.DofCompress, cc.DofHighQuality ? 1f : 0f,
                fx ? cc.BlurSharpen : 0f, cc.BloomSize, fx ? cc.BloomWeight : 0f, cc.BloomThresh, cc.BloomSaturation,
                fx ? cc.FireflyThresh : 0f, cc.GlareSize, cc.GlareThresh, cc.GlareAdditive,
                lens ? cc.VignetteIntensity : 0f, cc.VignetteOffsetX, cc.VignetteOffsetY,
                cc.VignetteFalloff, lens ? cc.ChromaticAberration : 0f,
                applyCC && cc.TonemappingEnabled ? 1f : 0f, cc.TonemappingHighlights, cc.TonemappingShadows };
            Bitmap bmp = new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb);
            BitmapData d = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            ProcessImage(e.id, e.filename, (int)flags, matrix, lut, icc, values, values.Length, progressCallback, d.Scan0, d.Stride, d.Width, d.Height);
            bmp.UnlockBits(d);
            return bmp;
        }

        static void UploadCurves(ColorInfo cc)
        {
            float[][] tables = { cc.RGB_LUT, cc.R_LUT, cc.G_LUT, cc.B_LUT };
            bool[] valid = { cc.RGBLUTValid, cc.RLUTValid, cc.GLUTValid, cc.BLUTValid };
            for (int i = 0; i < 4; i++)
                if (!valid[i] || curvesUploaded != cc)
                    SetCurveTable(i, tables[i], tables[i].Length);
            cc.RGBLUTValid = cc.RLUTValid = cc.GLUTValid = cc.BLUTValid = true;
            curvesUploaded = cc;
        }

        /// <summary>
        /// Frees the native buffers; the cache files stay, and processing reads them back.
        /// </summary>
        internal void UnloadAllElements()
        {
            foreach (RenderElement e in elements)
                FreeImage(e.id);
        }

        /// <summary>
        /// Through the host's save dialog.
        /// </summary>
        internal void SaveToFile()
        {
            StringBuilder sb = new StringBuilder(512);
            float gamma = 0f;
            if (GetImageSaveFilename(sb, ref gamma))
                SaveToFile(sb.ToString(), gamma);
        }

        internal bool SaveToFile(string filename, float gamma)
        {
            return SaveToFile(filename, true, true, gamma);
        }

        /// <summary>
        /// Saves the shown element by the file's extension.
        /// </summary>
        internal bool SaveToFile(string filename, bool applyCC, bool applyStamp, float gamma)
        {
            return SaveElement(activeElement, filename, applyCC, applyStamp, gamma);
        }

        bool SaveElement(int element, string filename, bool applyCC, bool applyStamp, float gamma)
        {
            RenderElement e = elements[element];
            using (Bitmap bmp = ProcessForSave(element, applyCC, applyStamp, gamma))
            {
                BitmapData d = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                bool ok = SaveImageFile(e.id, e.filename, filename, d.Scan0, d.Stride, d.Width, d.Height) != 0;
                bmp.UnlockBits(d);
                if (!ok)
                    Logger.Log("Failed to save " + filename);
                return ok;
            }
        }

        /// <summary>
        /// After a frame: the file goes to the output folder (modes 1 and 2 are relative to the
        /// render output, which is not known here, so they start from the history folder; mode 3
        /// is the permanent folder), named after the scene with the prefix or suffix and the frame.
        /// </summary>
        internal void SaveToFileAfterRender()
        {
            string filename = GetOutputFilename(frame.Length > 0 ? "_" + frame.PadLeft(4, '0') : string.Empty);
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            SaveToFile(filename, 0f);
        }

        internal string GetOutputFilename(string tail)
        {
            SettingsClass s = Root.Settings;
            string folder = s.outputFolderMode == 3 ? s.outputPermFolder : s.historyPath;
            if (s.outputFolderMode == 2)
                folder = Path.Combine(folder, s.outputSubFolder.Trim('\\', '/'));
            string name = string.IsNullOrEmpty(maxFilename) ? "render" : Path.GetFileNameWithoutExtension(maxFilename);
            name = s.outputPrefixSuffixMode == 1 ? s.outputPrefixSuffix + name : name + s.outputPrefixSuffix;
            return Path.Combine(folder, name + tail + ".png");
        }

        /// <summary>
        /// The main element goes to filename, each other one to name_element.ext; only the
        /// elements named, when names are given. Null on a failure.
        /// </summary>
        internal List<string> SaveAllElements(string filename, float gamma, bool applyStamp, string[] elementNames)
        {
            List<string> files = new List<string>();
            string stem = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename));
            for (int i = 0; i < elements.Count; i++)
            {
                if (elementNames != null && Array.IndexOf(elementNames, elements[i].name) < 0)
                    continue;
                string file = i == 0 ? filename : stem + "_" + elements[i].name + Path.GetExtension(filename);
                if (!SaveElement(i, file, true, applyStamp, gamma))
                    return null;
                files.Add(file);
            }
            return files;
        }

        internal void SaveToPsd()
        {
            string filename = Helpers.GetSaveFilename(FileCategory.Psd);
            if (!string.IsNullOrEmpty(filename))
                SaveToPsd(filename);
        }

        /// <summary>
        /// A layered 8-bit RGB PSD: the main element, and with IncludeAllElementsInPsd every
        /// element, each a layer with its alpha as transparency; the composite is the main one.
        /// </summary>
        internal bool SaveToPsd(string filename)
        {
            List<byte[][]> layers = new List<byte[][]>();
            List<string> names = new List<string>();
            try
            {
                for (int i = 0; i < elements.Count && (i == 0 || Root.Settings.IncludeAllElementsInPsd); i++)
                {
                    using (Bitmap bmp = ProcessForSave(i, true, true, 0f))
                        layers.Add(Planes(bmp));
                    names.Add(elements[i].name);
                }
                int pixelCount = width * height;
                using (BinaryWriter w = new BinaryWriter(File.Create(filename)))
                {
                    w.Write(Encoding.ASCII.GetBytes("8BPS"));
                    BE(w, 1, 2); BE(w, 0, 6); BE(w, 4, 2); BE(w, height, 4); BE(w, width, 4); BE(w, 8, 2); BE(w, 3, 2);
                    BE(w, 0, 4); BE(w, 0, 4);
                    MemoryStream info = new MemoryStream();
                    BinaryWriter l = new BinaryWriter(info);
                    BE(l, layers.Count, 2);
                    foreach (string name in names)
                    {
                        BE(l, 0, 4); BE(l, 0, 4); BE(l, height, 4); BE(l, width, 4); BE(l, 4, 2);
                        foreach (int channel in new[] { -1, 0, 1, 2 })
                        {
                            BE(l, channel, 2);
                            BE(l, pixelCount + 2, 4);
                        }
                        l.Write(Encoding.ASCII.GetBytes("8BIMnorm"));
                        l.Write(new byte[] { 255, 0, 0, 0 });
                        byte[] text = Encoding.ASCII.GetBytes(name.Length > 255 ? name.Substring(0, 255) : name);
                        int padded = (text.Length + 4) / 4 * 4;
                        BE(l, 8 + padded, 4); BE(l, 0, 4); BE(l, 0, 4);
                        l.Write((byte)text.Length);
                        l.Write(text);
                        l.Write(new byte[padded - 1 - text.Length]);
                    }
                    foreach (byte[][] planes in layers)
                        foreach (int c in new[] { 3, 0, 1, 2 })
                        {
                            BE(l, 0, 2);
                            l.Write(planes[c]);
                        }
                    if (info.Length % 2 != 0)
                        l.Write((byte)0);
                    BE(w, (int)info.Length + 8, 4);
                    BE(w, (int)info.Length, 4);
                    info.WriteTo(w.BaseStream);
                    BE(w, 0, 4);
                    BE(w, 0, 2);
                    foreach (byte[] plane in layers[0])
                        w.Write(plane);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("Failed to save " + filename + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The R, G, B and A planes of a 32bpp ARGB bitmap.
        /// </summary>
        static byte[][] Planes(Bitmap bmp)
        {
            BitmapData d = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] bgra = new byte[d.Stride * d.Height];
            Marshal.Copy(d.Scan0, bgra, 0, bgra.Length);
            bmp.UnlockBits(d);
            byte[][] planes = { new byte[d.Width * d.Height], new byte[d.Width * d.Height], new byte[d.Width * d.Height], new byte[d.Width * d.Height] };
            for (int y = 0; y < d.Height; y++)
                for (int x = 0; x < d.Width; x++)
                    for (int c = 0; c < 4; c++)
                        planes[c][y * d.Width + x] = bgra[y * d.Stride + 4 * x + (c == 3 ? 3 : 2 - c)];
            return planes;
        }

        /// <summary>
        /// Writes the low bytes of a value big-endian.
        /// </summary>
        static void BE(BinaryWriter w, long value, int bytes)
        {
            for (int i = bytes - 1; i >= 0; i--)
                w.Write((byte)(value >> (8 * i)));
        }

        #endregion
    }
}
