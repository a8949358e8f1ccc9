/*
 * Keeps one ColorInfo per positive node handle, creating each on first request as a clone of
 * ColorInfo.Global. XmlSerializer does not handle a Dictionary, so the map is moved in and out as
 * the public Values array of key/value entries. Serialize writes that XML and Base64-encodes it,
 * and LoadFromString accepts that form or raw XML. It then swaps in the loaded map and has each
 * ColorInfo rebuild its LUT, ICC and curve data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace VFBPlus2.ColorCorrection
{
    public class ColorInfoByViewContainer
    {
        Dictionary<int, ColorInfo> colorInfos;
        /// <summary>
        /// Zero and negative handles throw. A missing handle gets a clone of Global, which is
        /// stored, so later calls for that handle return the same instance.
        /// </summary>
        internal ColorInfo GetColorInfoByNodeHandle(int nodeHandle)
        {
            if (nodeHandle <= 0)
                throw new ArgumentException("nodeHandle is 0.");
            if (!colorInfos.ContainsKey(nodeHandle))
                colorInfos[nodeHandle] = ColorInfo.Global.Clone() as ColorInfo;
            return colorInfos[nodeHandle];
        }
        public ColorInfoByViewContainer()
        {
            colorInfos = new Dictionary<int, ColorInfo>();
        }
        public void Clear()
        {
            colorInfos.Clear();
        }

        /// <summary>
        /// This is a linear scan with ==, so without an operator overload it matches only an
        /// instance stored here.
        /// </summary>
        public bool ContainsColorInfo(ColorInfo c)
        {
            foreach(ColorInfo stored in colorInfos.Values)
            {
                if(c == stored)
                {
                    return true;
                }
            }
            return false;
        }

        public ColorInfoByViewEntry[] Values
        {
            get
            {
                // The getter builds a fresh array on each read, so filling or editing the array
                // does not change the dictionary.
                ColorInfoByViewEntry[] r = new ColorInfoByViewEntry[colorInfos.Count];
                int i = 0;
                foreach (int nodeHandle in colorInfos.Keys)
                {
                    r[i] = new ColorInfoByViewEntry { Key = nodeHandle, Value = colorInfos[nodeHandle] };
                    i++;
                }
                return r;
            }
            // The setter merges: it adds or overwrites by key and keeps other entries; if a key
            // repeats, the last entry wins, and a null array throws. During deserialization this
            // fills the new container's empty dictionary.
            set
            {
                foreach(ColorInfoByViewEntry ent in value)
                {
                    colorInfos[ent.Key] = ent.Value;
                }
            }
        }

        internal string Serialize()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ColorInfoByViewContainer));
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineHandling = NewLineHandling.None;
            settings.Encoding = Helpers.UTF8;
            using(MemoryStream ms = new MemoryStream())
            using (XmlTextWriter tw = new XmlTextWriter(ms, Helpers.UTF8))
            {
                serializer.Serialize(tw, this);
                // LoadFromString reverses this encoding when its input starts with
                // Helpers.B64Prefix.
                return Helpers.EncodeBase64(ms.ToArray());
            }
        }

        internal void LoadFromString(string xmlString)
        {
            if (xmlString.StartsWith(Helpers.B64Prefix))
            {
                xmlString = Helpers.DecodeBase64(xmlString);
            }
            XmlSerializer serializer = new XmlSerializer(typeof(ColorInfoByViewContainer));
            using (StringReader sr = new StringReader(xmlString))
            using (XmlTextReader tr = new XmlTextReader(sr))
            {
                // DTDs are refused and no resolver is set, so the text cannot pull in external
                // entities or files.
                tr.DtdProcessing = DtdProcessing.Prohibit;
                tr.XmlResolver = null;
                // Deserializing creates a separate container, through the parameterless
                // constructor and the Values setter, and its dictionary is taken over below.
                ColorInfoByViewContainer loaded = (ColorInfoByViewContainer)serializer.Deserialize(tr);
                // The whole dictionary is replaced, so entries absent from the string are dropped.
                // Each info then rebuilds what the string does not hold.
                this.colorInfos = loaded.colorInfos;
                foreach (ColorInfo ci in colorInfos.Values)
                {
                    ci.Load3DLut();
                    ci.LoadIccProfile();
                    ci.RebuildCurveLuts();
                }
            }
        }
    }
    /// <summary>
    /// This is one dictionary pair in serializable form; its public fields are what XmlSerializer
    /// writes as the entry.
    /// </summary>
    public class ColorInfoByViewEntry
    {
        public int Key;
        public ColorInfo Value;
    }
}
