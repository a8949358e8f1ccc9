/*
 * Holds the user preferences as public fields and read/write properties that XmlSerializer writes
 * to and reads back from the settings file. The Color fields themselves are skipped, and colors
 * travel as strings through the XML* properties instead. Some properties pass each change on to
 * the native VFBPlus2.dlx library or to the frame buffer. The constructor also calls into that
 * library, so those calls run again whenever the serializer builds an instance. Load replaces
 * Root.Settings with the deserialized copy and then runs UpgradeToCurrentVersion on it, which may
 * write the file straight back through Save.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace VFBPlus2
{
    public class SettingsClass
    {
        // user
        public string username;
        public string email;

        /// <summary>
        /// These four colors are not written directly; XMLCustomBGColor and its siblings carry them
        /// in and out of the XML as strings.
        /// </summary>
        [XmlIgnore]
        internal Color customBGColor;

        // version
        public float version;

        // last options page
        public int lastSettingsPage;

        // vfbplus enabled on startup
        public bool enabledOnStartup;

        // VFB always on top
        public bool alwaysOnTop;

        // image size warning
        public bool sizeWarning;
        public int sizeWarningSize;

        // delete warning
        public bool ShowDeleteWarning;

        // eula
        public bool eulaApproved;
        public bool eulaApproved28;

        // update
        public bool checkForUpdates;
        public CheckForUpdatesPeriod checkForUpdatesPeriod;
        public float latestVersionOnNet;
        public float latestVersionAskedAbout;
        public bool remindAboutNewVersion;
        public DateTime lastCheckForUpdates;
        // address of the text that holds the newest version number; empty turns the check off
        public string updateAddress;

        // hjcontrols
        [XmlIgnore]
        internal Color canvasColor;
        [XmlIgnore]
        internal Color controlsColor;
        [XmlIgnore]
        internal Color guidesColor;

        // splitline
        public bool showSplitline;

        // render time
        public bool showRenderTime;
        public int showRenderTimeLocation;

        //Scrollbars
        public bool showScrollbars;

        // interpolated Zoom
        public bool interpolatedZoom;

        // show pixel aspect ratio
        public bool showPAR;

        // show clamped areas
        public bool showClamped;

        // camlink
        public bool camLink;
        /// <summary>
        /// This field is private and ignored by the serializer; XMLClampedColor persists it, and
        /// ClampedColor sends each change to the native side.
        /// </summary>
        [XmlIgnore]
        Color clampedcolor;

        // color corrections
        public bool saveCCinScene;
        public bool disableCCOutput;
        public bool disableCC_RE;

        // disable filters during render
        public bool disableFiltersDuringRender;

        // disable icc output
        public bool disableIccOutput;

        // image save mode
        public int imageSaveMode;

        // disable GB color corrections
        public bool disableCC_GB;

        // disable gamma on GB
        public bool disableGamma_GB;

        // reset gamma mode
        public int gammaResetMode;

        // use maxGamma to save 
        public bool useMaxGammaForOutput;

        // disable gamma on RE
        public bool disableGamma_RE;

        // disable SRGB for output
        public bool disableSRGBForOutput;

        //Layers
        public bool scaleLayers;

        // save stamping in scene
        public bool saveStampingInScene;

        // use default stamp
        public bool useDefaultStamp;
        public string defaultStampPath;

        // Photoshop
        public bool showPhotoshopIfAvailable;

        // app launcher
        public int lastUsedApp;
        /// <summary>
        /// Starts as an empty array in the constructor rather than null.
        /// </summary>
        public Settings.ExternalApplication[] Apps;

        // storing
        public bool storeGBufferChannel;
        public bool storeRenderElements;
        public bool suppressDisplayElements;
        public bool storeWhenDisabled;

        // history
        public int maxHistorySize;
        public bool discardLastImage;
        public string historyPath;
        public bool deleteHistoryOnShutdown;
        /// <summary>
        /// Private, so the serializer reaches it only through the public StoreRTTImage property,
        /// whose setter also passes the value to the native capture switch.
        /// </summary>
        bool storeRTTImage;

        // had GB positions 
        public bool ignoreGBufferForOutput;

        // vfb auto display
        public bool vrayForce32Bit;
        public bool vrayForceVFB;

        // after rendering 
        public bool outputAfterRender;
        public bool outputBackburnerRenders;

        // after rendering settings 
        public int outputFolderMode;
        public string outputSubFolder;
        public string outputPermFolder;
        public int outputPrefixSuffixMode;
        public string outputPrefixSuffix;

        // autosave
        public bool autoSaveTimer;
        public int autoSaveInterval;

        // IncludeAllElementsInPsd;
        public bool IncludeAllElementsInPsd;
        public bool PsdAlphaAsMask;

        // miscellaneous
        public bool disableHistogramOnRender;
        public bool useAdvancedOptimizations;
        public bool autoJumpToRenderingVFB;

        // 2.3
        public bool forceLowThreadPriority;

        // logging
        public int loggingMode;
        public string logFile;

        // preferences window
        public Rectangle PreferencesBounds;

#region
        /// <summary>
        /// These are entry points in the native VFBPlus2.dlx library. The constructor calls
        /// GetTempDirPath directly and reaches the other two through ClampedColor and
        /// StoreRTTImage, so each new instance calls into the library.
        /// </summary>
        [DllImport("VFBPlus2.dlx")]
        static extern void SetClampedColor(Byte r, Byte g, Byte b);

        [DllImport("VFBPlus2.dlx")]
        static extern void GetTempDirPath(StringBuilder sb);

        [DllImport("VFBPlus2.dlx")]
        internal static extern void SetRTTCapture(bool state);
#endregion

#region
        /// <summary>
        /// Get-only, so it is never saved. It is true only when render elements are stored and
        /// their display is suppressed, which is the case with the constructor defaults.
        /// </summary>
        [XmlIgnore]
        public bool DisableDisplayRenderElements
        {
            get
            {
                return storeRenderElements && suppressDisplayElements;
            }
        }
#endregion

#region
        /// <summary>
        /// Serializer-facing wrapper: the getter turns the color into text and the setter parses it
        /// back with the matching Stamper helpers. The two must stay symmetric for a color to
        /// survive a save and load.
        /// </summary>
        public string XMLCustomBGColor
        {
            get
            {
                return Stamper.StamperSerialization.SerializeColor(customBGColor);
            }
            set
            {
                customBGColor = Stamper.StamperSerialization.DeSerialiazeColor(value);
            }
        }

        public string XMLCanvasColor
        {
            get
            {
                return Stamper.StamperSerialization.SerializeColor(canvasColor);
            }
            set
            {
                canvasColor = Stamper.StamperSerialization.DeSerialiazeColor(value);
            }
        }

        public string XMLControlsColor
        {
            get
            {
                return Stamper.StamperSerialization.SerializeColor(controlsColor);
            }
            set
            {
                controlsColor = Stamper.StamperSerialization.DeSerialiazeColor(value);
            }
        }

        public string XMLGuidesColor
        {
            get
            {
                return Stamper.StamperSerialization.SerializeColor(guidesColor);
            }
            set
            {
                guidesColor = Stamper.StamperSerialization.DeSerialiazeColor(value);
            }
        }
#endregion

#region
        /// <summary>
        /// Internal, so the serializer uses the public showPAR field and this setter does not run
        /// on load. Only a real change makes the frame buffer update its pixel aspect ratio.
        /// </summary>
        internal bool ShowPAR
        {
            get
            {
                return showPAR;
            }
            set
            {
                if (value != showPAR)
                {
                    showPAR = value;
                    Root.VFB.UpdatePixelAspectRatio();
                }
            }
        }
#endregion

#region
        /// <summary>
        /// Goes through ClampedColor rather than the field, so a loaded color that differs from the
        /// current one is also sent to the native library.
        /// </summary>
        public string XMLClampedColor
        {
            get
            {
                return Stamper.StamperSerialization.SerializeColor(ClampedColor);
            }
            set
            {
                ClampedColor = Stamper.StamperSerialization.DeSerialiazeColor(value);
            }
        }

        /// <summary>
        /// The inequality check skips the native call when the color is unchanged. In the
        /// constructor the field still holds the default empty color, so assigning red does reach
        /// SetClampedColor.
        /// </summary>
        [XmlIgnore]
        internal Color ClampedColor
        {
            get
            {
                return clampedcolor;
            }
            set
            {
                if (value != clampedcolor)
                {
                    clampedcolor = value;
                    SetClampedColor(clampedcolor.R, clampedcolor.G, clampedcolor.B);
                }
            }
        }
#endregion

#region
        /// <summary>
        /// Unlike ClampedColor, this setter calls SetRTTCapture on every assignment, even when the
        /// value is unchanged and when the serializer sets it during load.
        /// </summary>
        public bool StoreRTTImage
        {
            get
            {
                return storeRTTImage;
            }
            set
            {
                storeRTTImage = value;
                SetRTTCapture(value);
            }
        }
#endregion

#region
        /// <summary>
        /// Sets the values a fresh install starts with. XmlSerializer runs this constructor before
        /// applying the file, so any field missing from an older file keeps the value set here.
        /// </summary>
        public SettingsClass()
        {
            //user
            version = 0;

            // vfbplus enabled on startup
            enabledOnStartup = true;

            // VFB always on top
            alwaysOnTop = false;

            // image size warning
            sizeWarningSize = 1000;

            updateAddress = string.Empty;

            // hjcontrols
            canvasColor = Color.Gray;
            controlsColor = Color.White;
            guidesColor = Color.LawnGreen;

            // splitline
            showSplitline = true;

            // render time
            showRenderTime = true;

            // scrollbars
            showScrollbars = true;

            interpolatedZoom = false;

            // show pixel aspect ratio
            showPAR = false;

            // show clamped areas
            showClamped = false;

            // color corrections
            saveCCinScene = true;
            // Goes through the property so the native side receives the initial clamped color.
            ClampedColor = Color.Red;

            // scale layers
            scaleLayers = false;

            // save stamping in scene
            saveStampingInScene = true;

            // storing
            storeRenderElements = true;
            storeGBufferChannel = true;
            suppressDisplayElements = true;
            storeWhenDisabled = false;

            // history
            maxHistorySize = 25;
            discardLastImage = false;
            deleteHistoryOnShutdown = false;

            // history path
            StringBuilder sb = new StringBuilder(1024);
            GetTempDirPath(sb);
            historyPath = sb.ToString();

            // other
            StoreRTTImage = false;

            // rendering
            outputAfterRender = false;
            outputBackburnerRenders = false;

            // advanced
            useAdvancedOptimizations = true;

            //hardware
            disableHistogramOnRender = true;

            //2.3
            forceLowThreadPriority = false;

            //2.3 autojump
            autoJumpToRenderingVFB = true;

            //2.3 defaults changed
            gammaResetMode = 2;
            imageSaveMode = 0;//not used anymore
            outputFolderMode = 1;
            outputPrefixSuffixMode = 2;
            outputPrefixSuffix = "_VFBPlus";
            outputSubFolder = @"VFBPlus\";
            outputPermFolder = historyPath;
            loggingMode = Logger.Mode.NoLogging;
            // Built from the temp path just read, so changing historyPath later does not move the
            // log file.
            logFile = historyPath + @"\VFBPlus.log";
            showPhotoshopIfAvailable = true;
            disableFiltersDuringRender = true;

            // hardware
            camLink = false;
            autoSaveTimer = false;
            autoSaveInterval = 15;
            
            // miscellaneous
            showRenderTimeLocation = 1;

            // 2.4
            ignoreGBufferForOutput = false;

            // apps
            Apps = new Settings.ExternalApplication[] { };

            // 2.5
            disableIccOutput = true;
            ShowDeleteWarning = true;
            IncludeAllElementsInPsd = true;
            PsdAlphaAsMask = false;
        }
#endregion

#region
        /// <summary>
        /// Writes this instance, with its public fields and public read/write properties, as
        /// indented XML. XmlWriter.Create creates or overwrites fileName, and NewLineHandling.None
        /// leaves line breaks inside values unchanged. File errors reach the caller.
        /// </summary>
        internal void Serialize(string fileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SettingsClass));
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.NewLineHandling = NewLineHandling.None;
            using (XmlWriter xmlWriter = XmlWriter.Create(fileName, xmlWriterSettings))
            {
                xmlSerializer.Serialize(xmlWriter, this);
            }
        }

        /// <summary>
        /// Replaces Root.Settings with a newly built instance rather than updating an existing one.
        /// A missing file returns without touching Root.Settings, and malformed content throws out
        /// of XmlSerializer.Deserialize.
        /// </summary>
        internal static void Deserialize(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SettingsClass));
            using (XmlTextReader xmlTextReader = new XmlTextReader(fileName))
            {
                // A DTD in the file causes an exception, and with no resolver nothing external is
                // fetched while reading.
                xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlTextReader.XmlResolver = null;
                SettingsClass settings = (SettingsClass)xmlSerializer.Deserialize(xmlTextReader);
                Root.Settings = settings;
            }
        }
#endregion

#region
        internal void Save()
        {
            Serialize(Root.settingsFile);
        }

        /// <summary>
        /// UpgradeToCurrentVersion runs on whatever Root.Settings holds after Deserialize. When the
        /// file is absent that is the existing object, so Root.Settings must already be set before
        /// calling.
        /// </summary>
        internal static void Load()
        {
            Deserialize(Root.settingsFile);
            Root.Settings.UpgradeToCurrentVersion();
        }
#endregion

#region
        /// <summary>
        /// Any stored version other than 2.81 starts the checks, which cascade. A file at 2.35
        /// skips the first block, resets the filter, history and scene-saving flags in the second,
        /// and sets showRenderTimeLocation to 1 in the third. A fresh instance at version 0 runs
        /// all three blocks. A version above 2.81 resets nothing but is still set to 2.81. The
        /// result is then saved, so the next load skips the upgrade.
        /// </summary>
        internal void UpgradeToCurrentVersion()
        {
            if (version != 2.81f)
            {
                if (version < 2.3f)
                {
                    // 2.3 changed default values
                    saveCCinScene = true;
                    saveStampingInScene = true;
                    gammaResetMode = 2;
                }
                if (version < 2.4)
                {
                    disableFiltersDuringRender = true;
                    deleteHistoryOnShutdown = true;
                    saveCCinScene = true;
                    saveStampingInScene = true;
                }
                if (version < 2.5)
                {
                    // enable new default settings
                    showRenderTimeLocation = 1;
                }
                version = 2.81f;
                Save();
            }
        }
#endregion

    }
}
