using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Text;

namespace VFBPlus2.Stamper
{
	/// <summary>
	/// Describes multiple stamping layers.
	/// </summary>
	public class StampingInfo
	{
		private ImageEntry image;
		private List<StamperLayer> layers;
		private Size imageSize;
		private bool active;

		/// <summary>
		/// The global stamping information (i.e. the one that is visible and can be modified by the user).
		/// </summary>
		internal static StampingInfo Global = new StampingInfo();

		/// <summary>
		/// The match is non-greedy, so "{a} {b}" yields two identifiers. Braces cannot nest.
		/// </summary>
		static Regex regex = new Regex(@"\{(.*?)\}", RegexOptions.IgnoreCase);

		static readonly string paramPrefix = "{";
		static readonly string paramSuffix = "}";
		static readonly string mxsPrefix = "%";
		static readonly string unknown = "Unknown";
		static readonly string[] space = new string[] { " " };

		/// <summary>
		/// Gets or sets a list of layers. The list is ordered from back-most to front-most.
		/// </summary>
		internal List<StamperLayer> Layers { get { return layers; } set { layers = value; } }
		/// <summary>
		/// Determines whether the stamping information should be applied on export.
		/// </summary>
		internal bool Active { get { return active; } set { active = value; } }
		/// <summary>
		/// Gets the dimensions of the rendered image for which the layers have been positioned, or a Size(0, 0) if no image has been rendered.
		/// </summary>
		internal Size ImageSize { get { return imageSize; } }
		/// <summary>
		/// Gets or sets the image the stamping information refers to.
		/// </summary>
		internal ImageEntry Image
		{
			get { return image; }
			set
			{
				var oldImage = image;
				image = value;

				// Setting null leaves imageSize and the layers unchanged. The next image then has
				// no old image, so it is not scaled.
				if (image != null)
				{
					// This must run before imageSize is overwritten, because the scale factors
					// come from the previous image size. The first image set only records its size
					// and does not scale anything.
					if (oldImage != null && Root.Settings.scaleLayers) UpdateLayerSizes(imageSize, value.Size);
					imageSize = value.Size;

					foreach (var x in layers)
						x.Update();

					RequestResolve();
				}
			}
		}

		/// <summary>
		/// Creates a new, empty instance of the StampingInfo class.
		/// </summary>
		public StampingInfo()
		{
			layers = new List<StamperLayer>(1);

			active = false;
		}

		#region Import / Export

		/// <summary>
		/// Paints the current state of the stamping information.
		/// </summary>
		/// <param name="g">The Graphics instance on which to draw.</param>
		/// <param name="showSelectionFrame">True if the selection frame of each layer should be drawn, False otherwise.</param>
		/// <param name="linePen">The pen to use to draw lines.</param>
		/// <param name="controlPen">The pen to use to draw grab points.</param>
		internal void Paint(Graphics g, bool showSelectionFrame, Pen linePen, Pen controlPen)
		{
			// Layers are drawn from the last index down to index 0, so index 0 ends up on top.
			// Disabled layers are skipped.
			if (!active) return;

			//save the current interpolation mode
			var mode = g.InterpolationMode;
			var quality = g.CompositingQuality;
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.CompositingQuality = CompositingQuality.HighQuality;

			//draw layers
			for (int i = layers.Count - 1; i >= 0; i--)
				if (layers[i].Enabled)
					layers[i].Paint(g, showSelectionFrame, linePen, controlPen);

			//restore interpolation mode
			g.InterpolationMode = mode;
			g.CompositingQuality = quality;
		}

		/// <summary>
		/// Converts the current stamping information into an image.
		/// </summary>
		/// <param name="w">The width of the desired image.</param>
		/// <param name="h">The height of the desired image.</param>
		/// <returns>A Bitmap.</returns>
		internal Bitmap ToBitmap(int w, int h)
		{
			// A new premultiplied 32bpp bitmap starts fully transparent. When stamping is
			// inactive, Paint draws nothing and the bitmap is returned blank. The caller owns it.
			var img = new Bitmap(w, h, PixelFormat.Format32bppPArgb);

			using (var g = Graphics.FromImage(img))
			{
				g.SmoothingMode = SmoothingMode.HighQuality;
				Paint(g, false, Pens.White, Pens.White);
			}

			return img;
		}

		#endregion
		#region Manipulation

		/// <summary>
		/// Adds a layer of the specified type on top of the layers.
		/// </summary>
		/// <param name="layerType">The type of layer to add.</param>
		internal void Add(Type layerType)
		{
			var layer = Activator.CreateInstance(layerType) as StamperLayer;
			// Paint draws from the last index down to index 0, so inserting at 0 puts the new
			// layer in front of all others.
			layers.Insert(0, layer);
			layer.owner = this;
			layer.Update();
		}

		/// <summary>
		/// Clones a layer and places it above the original layer.
		/// </summary>
		/// <param name="layer">The layer to clone.</param>
		internal void Clone(StamperLayer layer)
		{
			var clone = layer.Clone();
			// IndexOf returns the original's position, so the clone goes just before it and is
			// painted after it, which places it above. A layer not in the list gives -1, and
			// Insert throws.
			layers.Insert(layers.IndexOf(layer), clone);
			clone.owner = this;
			RequestResolve();
			clone.Update();
		}

		/// <summary>
		/// Removes a layer.
		/// </summary>
		/// <param name="item">The layer to remove.</param>
		internal void Remove(StamperLayer item)
		{
			//if the element is an image layer, dispose it
			if (item is StamperImageLayer) (item as StamperImageLayer).Dispose();

			//remove layer
			layers.Remove(item);
		}

		/// <summary>
		/// Requests a resolve of the currently empty renderer parameters.
		/// </summary>
		internal void RequestResolve() { RequestResolve(false); }

		/// <summary>
		/// Requests a resolve of the currently empty renderer parameters.
		/// </summary>
		/// <param name="resolveIfStamperInactive">Forces resolving even if the stamping info is inactive</param>
		internal void RequestResolve(bool resolveIfStamperInactive)
		{
			// Resolving is skipped while stamping is inactive unless it is forced. Without an
			// image there is nothing to resolve from.
			if (!active && !resolveIfStamperInactive) return;
			if (image == null) return;

			var pendingIdentifiers = new List<int>();
			bool pending = false; //set to true when there is a parameter that seems to be empty

			//build the temporary text
			foreach (var x in layers)
				if (x is StamperTextLayer)
				{
					var textLayer = x as StamperTextLayer;
					var text = textLayer.Text;
					// Matches are taken from the original Text, so values inserted below are never
					// searched for further placeholders. Each Replace swaps every occurrence of
					// that placeholder.
					var matches = regex.Matches(text);
					textLayer.TemporaryText = text;

					//resolve hardcoded values first
					foreach (Match match in matches)
					{
						var identifier = match.Groups[1].Value;

						if (identifier.StartsWith(mxsPrefix))
						{
							// Identifiers starting with % go to GetMaxScriptValue with the prefix
							// stripped, so {%abc} asks for "abc".
							textLayer.TemporaryText = textLayer.TemporaryText.Replace(paramPrefix + identifier + paramSuffix, image.GetMaxScriptValue(identifier.Substring(1)));
						}
						else if (image.Renderer != null && image.Renderer.Properties.Contains(identifier))
						{
							int index = image.Renderer.Properties.IndexOf(identifier);

							//if the value of the parameter is not present, mark this layer as pending and add its identifier to the list of identifiers to resolve
							if (string.IsNullOrEmpty(image.RendererValues[index]))
							{
								// The placeholder stays in TemporaryText so the second pass can
								// fill it. The same index can be added more than once, and the
								// later Replace then finds nothing to swap.
								textLayer.PendingResolve = true;
								pending = true;
								pendingIdentifiers.Add(index);
							}
							//otherwise, update the temporary text with the value of the parameter
							else
							{
								textLayer.TemporaryText = textLayer.TemporaryText.Replace(paramPrefix + identifier + paramSuffix, image.RendererValues[index]);
							}
						}
						else if (ImageEntry.InfoStrings.Contains(identifier))
						{
							string result = image.GetValue(identifier);
							textLayer.TemporaryText = textLayer.TemporaryText.Replace(paramPrefix + identifier + paramSuffix, result);
						}
						else if (Root.SystemInfo.infoStrings.Contains(identifier))
						{
							string result = Root.SystemInfo.GetValue(identifier);
							textLayer.TemporaryText = textLayer.TemporaryText.Replace(paramPrefix + identifier + paramSuffix, result);
						}
						else
						{
							// Identifiers known to none of the sources are shown as the word
							// Unknown.
							textLayer.TemporaryText = textLayer.TemporaryText.Replace(paramPrefix + identifier + paramSuffix, unknown);
						}
					}

					//if nothing changed, preserve the temporary text, otherwise use it
					if (textLayer.TemporaryText != textLayer.Text)
						textLayer.DisplayText = textLayer.TemporaryText;
				}

			//check if there were parameters that need to be resolved
			if (pending)
			{
				//copy list of identifiers
				image.requestedProperties = pendingIdentifiers.ToArray();

				//request the parameters
				ResolveStamperParameters();

				//resolve the pending layers
				int[] oldIdentifiers = image.requestedProperties;
				// requestedProperties holds the pending indices while the native call runs and is
				// cleared at the end of this block. Pending placeholders are matched by
				// PropertyNames at each index.
				string[] parameters = image.Renderer.PropertyNames;
				foreach (var x in layers)
					if (x is StamperTextLayer)
					{
						var textLayer = x as StamperTextLayer;

						//if the layer is pending, resolve it
						if (textLayer.PendingResolve)
						{
							textLayer.PendingResolve = false;
							String res = textLayer.TemporaryText;
							for (int j = 0; j < oldIdentifiers.Length; j++)
							{
								int oldIdentifier = oldIdentifiers[j];
								string value = image.RendererValues[oldIdentifier];

								// to make vfb stamper a little more compatible with tyflow_vray_Particles colorIDB window, resolver converts "true" | "false" -> "on" | "off"
								if (value == "true") { value = image.RendererValues[oldIdentifier] = "on"; }
								// The on/off conversion is written back into RendererValues, so
								// later resolves find on/off directly.
								if (value == "false") { value = image.RendererValues[oldIdentifier] = "off"; }
								res = res.Replace(paramPrefix + parameters[oldIdentifier] + paramSuffix, value);
							}
							textLayer.DisplayText = res;
						}
					}

				//reset the requested properties of the image
				image.requestedProperties = null;
			}
		}

		/// <summary>
		/// Updates all layers to the new Size of the rendered bitmap.
		/// </summary>
		/// <param name="oldSize">The old size.</param>
		/// <param name="newSize">The new size.</param>
		private void UpdateLayerSizes(Size oldSize, Size newSize)
		{
			//calculate the scale factor between the sizes
			float sfw = (float)(newSize.Width) / (float)(oldSize.Width);
			// For example, going from 1920x1080 to 960x540 gives sfw = sfh = 0.5. An old size with
			// a zero width or height gives an infinite or NaN factor.
			float sfh = (float)(newSize.Height) / (float)(oldSize.Height);

			//adjust all layers
			foreach (var x in layers)
			{
				if (x is StamperTextLayer)
				{
					var layer = x as StamperTextLayer;
					layer.Size = Math.Min(Math.Max(layer.Size * sfh, 1), 500);
					// The int casts truncate, so repeated rescaling drifts. A stroke of 3 halved
					// becomes 1 (from 1.5), and doubling it again gives 2. The text size above is
					// not truncated and is clamped to 1..500.
					layer.StrokeWidth = Math.Min(Math.Max((int)(layer.StrokeWidth * sfh), 1), 100);
					layer.GlowWidth = Math.Min(Math.Max((int)(layer.GlowWidth * sfh), 1), 100);
					// Drop distance may reach 0, while stroke and glow widths stay at least 1.
					layer.DropDistance = Math.Min(Math.Max((int)(layer.DropDistance * sfh), 0), 100);
				}
				if (x is StamperRectangleLayer)
				{
					var layer = x as StamperRectangleLayer;
					layer.Width = Math.Min(Math.Max((int)(layer.Width * sfw), 1), 9999);
					layer.Height = Math.Min(Math.Max((int)(layer.Height * sfh), 1), 9999);
				}
				if (x is StamperImageLayer)
				{
					var layer = x as StamperImageLayer;
					layer.WidthP = Math.Min(Math.Max((int)(layer.WidthP * sfw), 1), 1000);
					layer.HeightP = Math.Min(Math.Max((int)(layer.HeightP * sfh), 1), 1000);
				}
			}
		}

		/// <summary>
		/// Saves the stamping info to an XML file.
		/// </summary>
		/// <param name="fileName">The path of the file to save to.</param>
		internal void SaveToFile(string fileName)
		{
			//create serializer
			var serializer = new XmlSerializer(typeof(SerializableStamperInfo), new Type[] { typeof(StamperTextLayer), typeof(StamperRectangleLayer), typeof(StamperImageLayer) });

			//prepare text settings
			XmlWriterSettings txtSettings = new XmlWriterSettings();
			txtSettings.Indent = true;
			// Line breaks inside text values are written as they are, not normalized.
			txtSettings.NewLineHandling = NewLineHandling.None;

			//serialize to file
			var stamperInfo = new SerializableStamperInfo();
			stamperInfo.Active = active;
			stamperInfo.Layers = layers.ToArray();
			using (var writer = XmlWriter.Create(fileName, txtSettings))
				serializer.Serialize(writer, stamperInfo);
		}


		/// <summary>
		/// Serializes the stamping info to string
		/// </summary>
		/// <returns>Xml as a B64 string</returns>
		internal string Serialize()
		{
			// create serializer
			var serializer = new XmlSerializer(typeof(SerializableStamperInfo), new Type[] { typeof(StamperTextLayer), typeof(StamperRectangleLayer), typeof(StamperImageLayer) });

			// prepare text settings
			var txtSettings = new XmlWriterSettings();
			txtSettings.Indent = true;
			txtSettings.NewLineHandling = NewLineHandling.None;
			txtSettings.Encoding = Helpers.UTF8;

			using (MemoryStream ms = new MemoryStream())
			{
				using (XmlTextWriter writer = new XmlTextWriter(ms, Helpers.UTF8))
				{
					var stamperInfo = new SerializableStamperInfo();
					stamperInfo.Active = active;
					stamperInfo.Layers = layers.ToArray();
					serializer.Serialize(writer, stamperInfo);

					string xmlB64 = Helpers.EncodeBase64(ms.ToArray());
					return xmlB64;
				}
			}
		}

		/// <summary>
		/// Loads stamping info from an XML file.
		/// </summary>
		/// <param name="filename">Name of the file to load.</param>
		/// <param name="append">
		/// True if the loaded layers shall be appended to the currently loaded layers,
		/// False if the currently loaded layers shall be discarded.
		/// </param>
		internal void LoadFromFile(string filename, bool append)
		{
			// Checked up front so that a missing file throws instead of reaching the invalid-file
			// message.
			if (!File.Exists(filename)) throw new FileNotFoundException(filename);

			StamperLayer[] loadedLayers = null;

			//try to deserialize
			try
			{
				using (var reader = new XmlTextReader(filename))
				{
					// With no XmlResolver, external DTDs and entities referenced by the file are
					// not fetched.
					reader.XmlResolver = null;
					var serializer = new XmlSerializer(typeof(SerializableStamperInfo), new Type[] { typeof(StamperTextLayer), typeof(StamperRectangleLayer), typeof(StamperImageLayer) });
					var stamperInfo = (SerializableStamperInfo)serializer.Deserialize(reader);
					loadedLayers = stamperInfo.Layers;
					Active = stamperInfo.Active;
					if (Root.StamperForm != null) Root.StamperForm.UpdateUI();
				}
			}
			catch //if the file is invalid, try to load the old format
			{
				try
				{
					// This is the fallback for files that hold only a bare layer array. Active
					// keeps its current value in that case.
					var serializer = new XmlSerializer(typeof(StamperLayer[]), new Type[] { typeof(StamperTextLayer), typeof(StamperRectangleLayer), typeof(StamperImageLayer) });
					using (var reader = new XmlTextReader(filename))
					{
						reader.XmlResolver = null;
						loadedLayers = (StamperLayer[])serializer.Deserialize(reader);
					}
				}
				catch //if that fails as well, the file is invalid ;)
				{
					MessageBoxExt.ShowError(Resources.StamperInfoInvalid);
					// On failure the current layers are left untouched.
					return;
				}
			}

			//if a new set of layers should be loaded, dispose original ones that were loaded from an image
			if (!append)
			{
				foreach (var x in layers)
					if (x is StamperImageLayer)
						(x as StamperImageLayer).Dispose();

				//clear the layers
				layers.Clear();
			}

			//append new layers
			foreach (var x in loadedLayers)
			{
				// Each layer gets its owner and an Update before it joins the list.
				x.owner = this;
				x.Update();
			}

			// With append, the loaded layers go after the existing ones, so they are painted
			// behind them.
			layers.AddRange(loadedLayers);
			RequestResolve();
		}

		/// <summary>
		/// Loads stamping info from an XML string.
		/// </summary>
		/// <param name="xmlString">XML data string</param>
		internal void LoadFromString(string xmlString)
		{
			// xmlString must not be null, because StartsWith would throw.
			StamperLayer[] loadedLayers = null;

			// Check for b64 prefix, decode if necessary
			if (xmlString.StartsWith(Helpers.B64Prefix)) xmlString = Helpers.DecodeBase64(xmlString);

			// Try to deserialise
			try
			{
				var serializer = new XmlSerializer(typeof(SerializableStamperInfo), new Type[] { typeof(StamperTextLayer), typeof(StamperRectangleLayer), typeof(StamperImageLayer) });
				using (var strReader = new StringReader(xmlString))
				using (var reader = new XmlTextReader(strReader))
				{
					reader.XmlResolver = null;
					var stamperInfo = (SerializableStamperInfo)serializer.Deserialize(reader);
					loadedLayers = stamperInfo.Layers;
					Active = stamperInfo.Active;
					if (Root.StamperForm != null) Root.StamperForm.UpdateUI();
				}
			}
			catch
			{
				// If it fails so it may be old format
				try
				{
					var serializer = new XmlSerializer(typeof(StamperLayer[]), new Type[] { typeof(StamperTextLayer), typeof(StamperRectangleLayer), typeof(StamperImageLayer) });
					using (var strReader = new StringReader(xmlString))
					using (var reader = new XmlTextReader(strReader))
					{
						reader.XmlResolver = null;
						loadedLayers = (StamperLayer[])serializer.Deserialize(reader);
					}
				}
				catch
				{
					// Fail silently, it should already be handled in vrscene plugin code and returned as null but this ensures no messagebox can appear
					Logger.Log("Tried to load invalid Stamping info from string. Failing silently.");
					// Unlike LoadFromFile, a failed load here shows no message and keeps the
					// current layers.
					return;
				}
			}

			// Always dispose image layers
			foreach (var x in layers)
				if (x is StamperImageLayer)
					(x as StamperImageLayer).Dispose();

			// Clear the layers
			layers.Clear();

			// Apply new layers
			foreach (var x in loadedLayers)
			{
				// The current layers are always replaced here; there is no append option.
				x.owner = this;
				x.Update();
			}

			layers.AddRange(loadedLayers);
			RequestResolve();
		}
		#endregion
		#region Imports

		/// <summary>
		/// Resolves stamper parameters in MXS script.
		/// </summary>
		[DllImport("VFBPlus2.dlx", EntryPoint = "ResolveStamperParameters")]
		static extern void ResolveStamperParameters();

		#endregion

		/// <summary>
		/// Counts only text layers, which is the valid index range for the text layer getters.
		/// </summary>
		internal int GetNumTextLayers()
		{
			int result = 0;
			foreach (var x in layers)
			{
				if (x is StamperTextLayer)
					result++;
			}
			return result;
		}
		/// <summary>
		/// The index counts text layers only, in list order from index 0. An out-of-range index
		/// gives null, and the getters below then return an empty string.
		/// </summary>
		private StamperTextLayer GetTextLayerByIndex(int index)
		{
			int next = 0;
			foreach (var x in layers)
			{
				if (x is StamperTextLayer)
				{
					if (next == index)
						return x as StamperTextLayer;
					else
						next++;
				}
			}
			return null;
		}
		internal string GetTextLayerResolvedText(int index)
		{
			var layer = GetTextLayerByIndex(index);
			if (layer != null)
				return layer.DisplayText;
			else
				return string.Empty;
		}
		internal string GetTextLayerText(int index)
		{
			var layer = GetTextLayerByIndex(index);
			if (layer != null)
				return layer.Text;
			else
				return string.Empty;
		}
	}
}
