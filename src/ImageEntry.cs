using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using VFBPlus2.ColorCorrection;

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
		internal Bitmap Thumbnail { get { return thumbnail; } }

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
		/// Deletes the cache files of the elements and frees the thumbnail.
		/// </summary>
		public void Dispose()
		{
			foreach (RenderElement e in elements)
			{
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

		/// <summary>
		/// No native call names the view, so views get a generic name and no node handle
		/// (which keeps CamLink on the global correction).
		/// </summary>
		internal static string GetActiveViewportName(bool rendering, out int nodeHandle)
		{
			nodeHandle = 0;
			return rendering ? "Render" : "Viewport";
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

		#region Pixels (not written yet)

		internal static void CloseLiveBuffer(int id)
		{
			throw new NotImplementedException();
		}

		internal void UnloadAllElements()
		{
			throw new NotImplementedException();
		}

		internal void SaveToFile()
		{
			throw new NotImplementedException();
		}

		internal bool SaveToFile(string filename, float gamma)
		{
			throw new NotImplementedException();
		}

		internal bool SaveToFile(string filename, bool applyCC, bool applyStamp, float gamma)
		{
			throw new NotImplementedException();
		}

		internal void SaveToFileAfterRender()
		{
			throw new NotImplementedException();
		}

		internal List<string> SaveAllElements(string filename, float gamma, bool applyStamp, string[] elementNames)
		{
			throw new NotImplementedException();
		}

		internal void SaveToPsd()
		{
			throw new NotImplementedException();
		}

		internal bool SaveToPsd(string filename)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
