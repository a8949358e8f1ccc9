/*
 * Carries a snapshot of the viewer's display, color-correction and render-output options between
 * the shared Root.Settings object and a portable string. CreateFromGeneralSettings copies the
 * values out of Root.Settings, and Serialize turns that snapshot into base64-encoded XML.
 * LoadFromString reverses the encoding, and ApplyToGeneralSettings writes every field back into
 * Root.Settings.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace VFBPlus2
{
    /// <summary>
    /// XmlSerializer writes and reads only the public fields below, so a renamed or added field
    /// changes the XML element names that older strings contain.
    /// </summary>
    public class BackburnerOutputSettings
    {
        public string XMLCanvasColor;
        public string XMLControlsColor;
        public bool ShowRenderTime;
        public bool ShowScrollbars;

        public bool InterpolatedZoom;

        public bool DisableCCOutput;
        public bool DisableCC_RE;
        public bool DisableIcc;
        public bool UseMaxGammaForOutput;
        public bool DisableGamma_RE;
        public bool DisableSRGBForOutput;

        public bool OutputBackburnerRenders;
        public int OutputPrefixSuffixMode;
        public string OutputPrefixSuffix;
        public bool IncludeAllElementsInPsd;
        public bool PsdAlphaAsMask;
        public bool VrayForce32Bit;

        public bool UseAdvancedOptimizations;

        public bool CamLink;

        /// <summary>
        /// Serializes this instance with XmlSerializer into an in-memory UTF-8 XML document. The
        /// resulting bytes are then passed to Helpers.EncodeBase64, so callers get back a string
        /// rather than raw XML.
        /// </summary>
        internal string Serialize()
        {
            var serializer = new XmlSerializer(typeof(BackburnerOutputSettings));
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineHandling = NewLineHandling.None;
            settings.Encoding = Helpers.UTF8;

            using (var mem = new MemoryStream())
            {
                using (var writer = new XmlTextWriter(mem, Helpers.UTF8))
                {
                    serializer.Serialize(writer, this);
                    return Helpers.EncodeBase64(mem.ToArray());
                }
            }
        }

        /// <summary>
        /// Input that starts with Helpers.B64Prefix is decoded first, and any other input is parsed
        /// as plain XML. A null argument throws at StartsWith.
        /// </summary>
        internal static BackburnerOutputSettings LoadFromString(string xmlString)
        {
            if (xmlString.StartsWith(Helpers.B64Prefix))
            {
                xmlString = Helpers.DecodeBase64(xmlString);
            }
            var serializer = new XmlSerializer(typeof(BackburnerOutputSettings));

            using (var reader = new StringReader(xmlString))
            {
                using (var xmlReader = new XmlTextReader(reader))
                {
                    // Clearing the resolver stops the reader from fetching external entities or
                    // DTDs referenced by the incoming text.
                    xmlReader.XmlResolver = null;
                    return (BackburnerOutputSettings)serializer.Deserialize(xmlReader);
                }
            }
        }

        /// <summary>
        /// Field names differ between the two sides: for example, DisableIcc is read from
        /// disableIccOutput and VrayForce32Bit from vrayForce32Bit.
        /// </summary>
        internal static BackburnerOutputSettings CreateFromGeneralSettings()
        {
            var ret = new BackburnerOutputSettings();
            var s = Root.Settings;
            ret.XMLCanvasColor = s.XMLCanvasColor;
            ret.XMLControlsColor = s.XMLControlsColor;
            ret.ShowRenderTime = s.showRenderTime;
            ret.ShowScrollbars = s.showScrollbars;

            ret.InterpolatedZoom = s.interpolatedZoom;

            ret.DisableCCOutput = s.disableCCOutput;
            ret.DisableCC_RE = s.disableCC_RE;
            ret.DisableIcc = s.disableIccOutput;
            ret.UseMaxGammaForOutput = s.useMaxGammaForOutput;
            ret.DisableGamma_RE = s.disableGamma_RE;
            ret.DisableSRGBForOutput = s.disableSRGBForOutput;

            ret.OutputBackburnerRenders = s.outputBackburnerRenders;
            ret.OutputPrefixSuffixMode = s.outputPrefixSuffixMode;
            ret.OutputPrefixSuffix = s.outputPrefixSuffix;
            ret.IncludeAllElementsInPsd = s.IncludeAllElementsInPsd;
            ret.PsdAlphaAsMask = s.PsdAlphaAsMask;
            ret.VrayForce32Bit = s.vrayForce32Bit;

            ret.UseAdvancedOptimizations = s.useAdvancedOptimizations;
            ret.CamLink = s.camLink;
            return ret;
        }

        /// <summary>
        /// Overwrites the shared settings with this snapshot, so any field absent from a
        /// deserialized string arrives as its default and replaces the current value.
        /// </summary>
        internal void ApplyToGeneralSettings()
        {
            var s = Root.Settings;
            s.outputBackburnerRenders = OutputBackburnerRenders;
            // saveCCinScene and saveStampingInScene are not stored in the snapshot and simply
            // follow OutputBackburnerRenders. Applying a snapshot therefore replaces whatever
            // values they held before.
            s.saveCCinScene = OutputBackburnerRenders;
            s.saveStampingInScene = OutputBackburnerRenders;

            s.XMLCanvasColor = XMLCanvasColor;
            s.XMLControlsColor = XMLControlsColor;
            s.showRenderTime = ShowRenderTime;
            s.showScrollbars = ShowScrollbars;

            s.interpolatedZoom = InterpolatedZoom;

            s.disableCCOutput = DisableCCOutput;
            s.disableCC_RE = DisableCC_RE;
            s.disableIccOutput = DisableIcc;
            s.IncludeAllElementsInPsd = IncludeAllElementsInPsd;
            s.PsdAlphaAsMask = PsdAlphaAsMask;

            s.useMaxGammaForOutput = UseMaxGammaForOutput;
            s.disableGamma_RE = DisableGamma_RE;
            s.disableSRGBForOutput = DisableSRGBForOutput;
            s.outputPrefixSuffixMode = OutputPrefixSuffixMode;
            s.outputPrefixSuffix = OutputPrefixSuffix;
            s.vrayForce32Bit = VrayForce32Bit;
            s.useAdvancedOptimizations = UseAdvancedOptimizations;
            s.camLink = CamLink;
        }
    }
}
