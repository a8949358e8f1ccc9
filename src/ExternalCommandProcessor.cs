/*
 * Routes numbered external commands to the frame buffer's state: colour-correction settings, the
 * stamper, image history, the clipboard and the host forms. Five ProcessCommand overloads differ
 * by signature: float values, an int plus string with an int status, an int with a string result,
 * three floats for white balance, and no argument for a float array. A caller must pick the
 * overload that handles its command; any other command falls through to 0, an empty string or an
 * empty array. Settings are reached through CCInfo, which picks the current image's settings or
 * the global ones on each access. Setters then call UpdateCC so the panels and toolbar icons show
 * the new value.
 */
using System;
using System.IO;
using System.Windows.Forms;
using VFBPlus2.ColorCorrection;
using VFBPlus2.Stamper;

namespace VFBPlus2
{
    /// <summary>
    /// Holds no state of its own; every command reads Root and CCInfo afresh at the moment it is
    /// handled.
    /// </summary>
    internal static class ExternalCommandProcessor
    {
        /// <summary>
        /// Each member has an explicit code grouped by hex range: 0x1000 stamper, 0x2000 image and
        /// history, 0x3000 to 0x6000 colour correction, filters, depth of field, ICC and glare.
        /// Get/Set pairs mostly differ by 0x10, but some are closer together, e.g. 0x5074/0x5075.
        /// Inserting a member therefore never shifts the others.
        /// </summary>
        internal enum CommandID
        {
            // Set: cmd, float value         returns 0
            // Get: cmd                      returns value

            GetStamperActive = 0x1000, //get
            /// <summary>
            /// The int overload returns the stamper state after the request, not the value sent.
            /// </summary>
            SetStamperActive = 0x1010, //set
            GetStamperVisible = 0x1020, //get
            SetStamperVisible = 0x1030, //set
            LoadStamp = 0x1100, //set
            MergeStamp = 0x1110, //set
            SaveStamp = 0x1120, //set
            GetNumTextLayers = 0x1130, // get int
            /// <summary>
            /// The int overload with a string result turns this 1-based index into a 0-based one
            /// before the lookup.
            /// </summary>
            GetTextLayerText = 0x1140, // get string (intvalue: 1-based-index)
            GetTextLayerResolvedText = 0x1150, // get string (intvalue: 1-based-index)
            /// <summary>
            /// Handled in the int overload, which reports 0 for it.
            /// </summary>
            ResolveVariables = 0x1160, // set

            /// <summary>
            /// Returns 0 when no image is loaded, because the case breaks to the shared final
            /// return.
            /// </summary>
            SaveImage = 0x2000, //set
            LoadImage = 0x2010, //set
            CopyToClipboard = 0x2020, //set
            PasteFromClipboard = 0x2030, //set
            /// <summary>
            /// Succeeds only when the static grab reports a count above zero.
            /// </summary>
            GrabViewport = 0x2040, //set
            ClearHistory = 0x2050, //set

            GetCCVisible = 0x3020, //get
            SetCCVisible = 0x3030, //set
            LoadCCFile = 0x3040, //set
            SaveCCFile = 0x3050, //set
            /// <summary>
            /// Reports 1 only when the current image has settings of its own rather than the shared
            /// global object.
            /// </summary>
            GetCCUnique = 0x3060, //get
            SetCCUnique = 0x3070, //set
            
            GetSpinnersActive = 0x3100, //get
            SetSpinnersActive = 0x3110, //set
            GetVignetteActive = 0x3120, //get
            SetVignetteActive = 0x3130, //set
            GetLUTActive = 0x3140, //get
            SetLUTActive = 0x3150, //set
            GetCurvesActive = 0x3160, //get
            SetCurvesActive = 0x3170, //set
            GetSpinnersExposure = 0x3200, //get
            SetSpinnersExposure = 0x3210, //set
            GetSpinnersOffset = 0x3220, //get
            SetSpinnersOffset = 0x3230, //set
            GetSpinnersContrast = 0x3240, //get
            SetSpinnersContrast = 0x3250, //set
            GetSpinnersTemperature = 0x3260, //get
            SetSpinnersTemperature = 0x3270, //set
            GetSpinnersSaturation = 0x3280, //get
            SetSpinnersSaturation = 0x3290, //set
            GetSpinnersGamma = 0x3300, //get
            SetSpinnersGamma = 0x3310, //set
            GetVignetteIntensity = 0x3320, //get
            SetVignetteIntensity = 0x3330, //set
            GetVignetteOffsetX = 0x3340, //get
            SetVignetteOffsetX = 0x3350, //set
            GetVignetteOffsetY = 0x3360, //get
            SetVignetteOffsetY = 0x3370, //set
            LoadLUTFile = 0x3380, //set
            GetLUTLogarithmic = 0x3390, //get
            SetLUTLogarithmic = 0x3400, //set
            
            GetChromaticAberration = 0x3410, //get
            SetChromaticAberration = 0x3420, //set
            GetSRGB = 0x3430, //get
            SetSRGB = 0x3440, //set
            GetCAR = 0x3450, //get
            SetCAR = 0x3460, //set
            GetCAG = 0x3470, //get
            SetCAG = 0x3480, //set
            GetCAB = 0x3490, //get
            SetCAB = 0x3500, //set
            
            GetFiltersActive = 0x3510, // get bool
            SetFiltersActive = 0x3520, // set bool
            GetBlurSharpen = 0x3530, //get
            SetBlurSharpen = 0x3540, //set
            GetBloomSize = 0x3550, //get
            SetBloomSize = 0x3560, //set
            GetBloomWeight = 0x3570, //get
            SetBloomWeight = 0x3580, //set
            GetFirefly = 0x3590, //get
            SetFirefly = 0x3600, //set
            /// <summary>
            /// Writes the display bitmap as BMP whatever extension the file name has.
            /// </summary>
            SaveBufferImage = 0x3610, //set, filename
            
            /// <summary>
            /// Read through the string overload; the matching set goes through the int overload and
            /// always reports 0.
            /// </summary>
            GetFilmstripViewFilter = 0x4000, // get str
            SetFilmstripViewFilter = 0x4010, // set str
            SaveImageAsPsd = 0x4020, // set, save the current image as a PSD
            GetBloomThresh = 0x4030, // get
            SetBloomThresh = 0x4040, // set
            GetNoiseReduction = 0x4050, // get
            SetNoiseReduction = 0x4060, // set

            GetDofActive = 0x5000, // get
            SetDofActive = 0x5010, // set
            GetDofHighQuality = 0x5012, // get
            SetDofHighQuality = 0x5014, // set
            GetApertureSides = 0x5020, // get int
            SetApertureSides = 0x5030, // set int
            GetApertureAngle = 0x5040, // get float
            SetApertureAngle = 0x5050, // set float
            GetApertureRoundness = 0x5060, // get float
            SetApertureRoundness = 0x5070, // set float
            GetApertureBorder = 0x5074, // get float
            SetApertureBorder = 0x5075, // set float
            GetZSourceName = 0x5100, // get string
            SetZSourceName = 0x5110, // set string
            GetInvertZSource = 0x5120, // get bool
            SetInvertZSource = 0x5130, // set bool
            GetZFocalPoint = 0x5140, // get float
            SetZFocalPoint = 0x5150, // set float
            GetDefocusAmount = 0x5160, // get float
            SetDefocusAmount = 0x5170, // set float
            GetBoostHighlights = 0x5180, // get float
            SetBoostHighlights = 0x5190, // set float
            GetReverseLutOrder = 0x5200, // get bool
            SetReverseLutOrder = 0x5210, // set bool
            /// <summary>
            /// Served by the overload without a value argument, as an array in R, G, B order.
            /// </summary>
            GetWhiteBalance = 0x5220, // returns float[3], or float[0] on failure
            /// <summary>
            /// Served by the three-float overload.
            /// </summary>
            SetWhiteBalance = 0x5230, // sets r/g/b returns int (bool)

            GetTonemappingActive = 0x5240, // get bool
            SetTonemappingActive = 0x5250, // set bool
            GetFilmicShadows = 0x5260, // get float
            SetFilmicShadows = 0x5270, // set float
            GetFilmicHighlights = 0x5280, // get float
            SetFilmicHighlights = 0x5290, // set float

            GetIccActive = 0x5300, // get bool
            SetIccActive = 0x5310, // set bool
            GetIccFilename = 0x5320, // get string
            /// <summary>
            /// A null or empty name goes to RemoveIccProfile instead of a load.
            /// </summary>
            SetIccFilename = 0x5330, // set string (empty = remove)
            GetIccIntent = 0x5340, // get int
            SetIccIntent = 0x5350, // set int
            GetIccBlackpoint = 0x5360, // get bool
            SetIccBlackpoint = 0x5370, // set bool
            GetBloomSaturation = 0x5400, // get float
            SetBloomSaturation = 0x5410, // set float

            GetVignetteFalloff = 0x6000, // get
            SetVignetteFalloff = 0x6010, // set
            /// <summary>
            /// Set to 1 by SetGlareImagePreset and to 2 by SetGlareImageFile.
            /// </summary>
            GetGlareImageType = 0x6020, // get: 0=none, 1=preset, 2=file
            GetGlareImageName = 0x6040, // get: preset name or file path
            SetGlareImageFile = 0x6050, // set: filename
            SetGlareImagePreset = 0x6060, // set: preset name
            GetGlareSize = 0x6065, // get float
            SetGlareSize = 0x6068, // set float
            GetGlareWeight = 0x6070, // get float
            SetGlareWeight = 0x6080, // set float
            GetGlareThresh = 0x6090, // get float
            SetGlareThresh = 0x6100, // set float
            GetGlareAdditive = 0x6110, // get float
            SetGlareAdditive = 0x6120, // set float

            GetLutWeight = 0x6130, // get float
            SetLutWeight = 0x6140, // set float
            GetIccWeight = 0x6150, // get float
            SetIccWeight = 0x6160, // set float
        };

        /// <summary>
        /// Resolved on every access: the loaded image's CCInfo if ImageA exists, else
        /// ColorInfo.Global. A set and a later get reach the same object only if ImageA has not
        /// changed in between. An image may also hold the global object itself, as GetCCUnique
        /// tests, and then writes change the global settings.
        /// </summary>
        private static ColorInfo CCInfo
        {
            get {
                if (Root.VFB.ImageA != null) {
                    return Root.VFB.ImageA.CCInfo;
                }
                return ColorInfo.Global;
            }
        }

        /// <summary>
        /// Redraws the aperture preview in the depth-of-field panel. Only the aperture setters call
        /// it, after UpdateCC, since only they change the preview's shape.
        /// </summary>
        private static void UpdateAperturePreview()
        {
            Root.CCHostForm.dofPanel.UpdateAperturePreview();
        }

        /// <summary>
        /// Refreshes the colour-correction form and the toolbar's stamper/CC icons. Without it a
        /// value set by command would be in effect but not shown in the controls.
        /// </summary>
        private static void UpdateCC()
        {
            Root.CCHostForm.UpdateUI();
            Root.Toolbar.UpdateStamperandCCIcons();
        }

        /// <summary>
        /// Gets return the property value; sets write value, refresh the UI and break to the shared
        /// 0f. Bool, int and string commands are not handled here and also give 0f, so a 0 result
        /// cannot tell an unknown command from a set or a stored zero.
        /// </summary>
        internal static float ProcessCommand(CommandID cmdID, float value)
        {
            // Logs the raw numeric code, so an unrecognised command still shows up in the log.
            Logger.Log(string.Format("Processing Command: {0}", (int)cmdID));

            switch (cmdID) {
                case CommandID.GetSpinnersExposure:
                    return CCInfo.Exposure;
                // Example: SetSpinnersExposure with 1.5 stores 1.5 in CCInfo.Exposure and returns
                // 0f. A following GetSpinnersExposure returns 1.5 as long as the same image is
                // current.
                case CommandID.SetSpinnersExposure:
                    CCInfo.Exposure = value;
                    UpdateCC();
                    break;
                case CommandID.GetSpinnersOffset:
                    return CCInfo.Offset;
                case CommandID.SetSpinnersOffset:
                    CCInfo.Offset = value;
                    UpdateCC();
                    break;
                case CommandID.GetSpinnersContrast:
                    return CCInfo.Contrast;
                case CommandID.SetSpinnersContrast:
                    CCInfo.Contrast = value;
                    UpdateCC();
                    break;
                case CommandID.GetSpinnersTemperature:
                    return CCInfo.Temperature;
                case CommandID.SetSpinnersTemperature:
                    CCInfo.Temperature = value;
                    UpdateCC();
                    break;
                case CommandID.GetSpinnersSaturation:
                    return CCInfo.Saturation;
                case CommandID.SetSpinnersSaturation:
                    CCInfo.Saturation = value;
                    UpdateCC();
                    break;
                case CommandID.GetSpinnersGamma:
                    return CCInfo.Gamma;
                case CommandID.SetSpinnersGamma:
                    CCInfo.Gamma = value;
                    UpdateCC();
                    break;
                case CommandID.GetVignetteIntensity:
                    return CCInfo.VignetteIntensity;
                case CommandID.SetVignetteIntensity:
                    CCInfo.VignetteIntensity = value;
                    UpdateCC();
                    break;
                case CommandID.GetVignetteOffsetX:
                    return CCInfo.VignetteOffsetX;
                case CommandID.SetVignetteOffsetX:
                    CCInfo.VignetteOffsetX = value;
                    UpdateCC();
                    break;
                case CommandID.GetVignetteOffsetY:
                    return CCInfo.VignetteOffsetY;
                case CommandID.SetVignetteOffsetY:
                    CCInfo.VignetteOffsetY = value;
                    UpdateCC();
                    break;
                case CommandID.GetChromaticAberration:
                    return CCInfo.ChromaticAberration;
                case CommandID.SetChromaticAberration:
                    CCInfo.ChromaticAberration = value;
                    UpdateCC();
                    break;
                case CommandID.GetBlurSharpen:
                    return CCInfo.BlurSharpen;
                case CommandID.SetBlurSharpen:
                    CCInfo.BlurSharpen = value;
                    UpdateCC();
                    break;
                case CommandID.GetBloomSize:
                    return CCInfo.BloomSize;
                case CommandID.SetBloomSize:
                    CCInfo.BloomSize = value;
                    UpdateCC();
                    break;
                case CommandID.GetBloomWeight:
                    return CCInfo.BloomWeight;
                case CommandID.SetBloomWeight:
                    CCInfo.BloomWeight = value;
                    UpdateCC();
                    break;
                case CommandID.GetBloomThresh:
                    return CCInfo.BloomThresh;
                case CommandID.SetBloomThresh:
                    CCInfo.BloomThresh = value;
                    UpdateCC();
                    break;
                case CommandID.GetFirefly:
                    // The Firefly commands read and write the FireflyThresh property.
                    return CCInfo.FireflyThresh;
                case CommandID.SetFirefly:
                    CCInfo.FireflyThresh = value;
                    UpdateCC();
                    break;
                case CommandID.GetNoiseReduction:
                    // The NoiseReduction commands read and write the NoiseThresh property.
                    return CCInfo.NoiseThresh;
                case CommandID.SetNoiseReduction:
                    CCInfo.NoiseThresh = value;
                    UpdateCC();
                    break;
                case CommandID.GetApertureAngle:
                    return CCInfo.ApertureAngle;
                case CommandID.SetApertureAngle:
                    // Aperture setters refresh both the general UI and the aperture preview, in
                    // that order.
                    CCInfo.ApertureAngle = value;
                    UpdateCC();
                    UpdateAperturePreview();
                    break;
                case CommandID.GetApertureRoundness:
                    return CCInfo.ApertureRoundness;
                case CommandID.SetApertureRoundness:
                    CCInfo.ApertureRoundness = value;
                    UpdateCC();
                    UpdateAperturePreview();
                    break;
                case CommandID.GetApertureBorder:
                    return CCInfo.ApertureBorder;
                case CommandID.SetApertureBorder:
                    CCInfo.ApertureBorder = value;
                    UpdateCC();
                    UpdateAperturePreview();
                    break;
                case CommandID.GetZFocalPoint:
                    return CCInfo.ZFocalPoint;
                case CommandID.SetZFocalPoint:
                    CCInfo.ZFocalPoint = value;
                    UpdateCC();
                    break;
                case CommandID.GetDefocusAmount:
                    return CCInfo.DefocusAmount;
                case CommandID.SetDefocusAmount:
                    CCInfo.DefocusAmount = value;
                    UpdateCC();
                    break;
                case CommandID.GetBoostHighlights:
                    return CCInfo.BoostHighlights;
                case CommandID.SetBoostHighlights:
                    CCInfo.BoostHighlights = value;
                    UpdateCC();
                    break;
                case CommandID.GetFilmicShadows:
                    // The Filmic commands are backed by the TonemappingShadows and
                    // TonemappingHighlights properties.
                    return CCInfo.TonemappingShadows;
                case CommandID.SetFilmicShadows:
                    CCInfo.TonemappingShadows = value;
                    UpdateCC();
                    break;
                case CommandID.GetFilmicHighlights:
                    return CCInfo.TonemappingHighlights;
                case CommandID.SetFilmicHighlights:
                    CCInfo.TonemappingHighlights = value;
                    UpdateCC();
                    break;
                case CommandID.GetBloomSaturation:
                    return CCInfo.BloomSaturation;
                case CommandID.SetBloomSaturation:
                    CCInfo.BloomSaturation = value;
                    UpdateCC();
                    break;
                case CommandID.GetVignetteFalloff:
                    return CCInfo.VignetteFalloff;
                case CommandID.SetVignetteFalloff:
                    CCInfo.VignetteFalloff = value;
                    UpdateCC();
                    break;
                case CommandID.GetGlareSize:
                    return CCInfo.GlareSize;
                case CommandID.SetGlareSize:
                    CCInfo.GlareSize = value;
                    UpdateCC();
                    break;
                case CommandID.GetGlareWeight:
                    return CCInfo.GlareWeight;
                case CommandID.SetGlareWeight:
                    CCInfo.GlareWeight = value;
                    UpdateCC();
                    break;
                case CommandID.GetGlareThresh:
                    return CCInfo.GlareThresh;
                case CommandID.SetGlareThresh:
                    CCInfo.GlareThresh = value;
                    UpdateCC();
                    break;
                case CommandID.GetGlareAdditive:
                    return CCInfo.GlareAdditive;
                case CommandID.SetGlareAdditive:
                    CCInfo.GlareAdditive = value;
                    UpdateCC();
                    break;
                case CommandID.GetLutWeight:
                    // The value is stored unclamped; any range limit rests with the property
                    // itself.
                    return CCInfo.LUTWeight;
                case CommandID.SetLutWeight:
                    CCInfo.LUTWeight = value;
                    UpdateCC();
                    break;
                case CommandID.GetIccWeight:
                    return CCInfo.IccWeight;
                case CommandID.SetIccWeight:
                    CCInfo.IccWeight = value;
                    UpdateCC();
                    break;
                // Unknown or non-float commands skip everything and end at the 0f below.
                default:
                    break;
            }
            // Shared result for every set and every unhandled command.
            return 0f;
        }

        /// <summary>
        /// Returns a 1/0 status, a boolean as 1/0, or an int setting. Boolean inputs are read as
        /// intVal &gt; 0, so 0 and negative values both mean off. Most boolean setters echo intVal
        /// rather than a normalised value, e.g. SetLUTActive with 5 enables the LUT and returns 5.
        /// Unlisted commands return 0.
        /// </summary>
        internal static int ProcessCommand(CommandID cmdID, int intVal, string strVal)
        {
            Logger.Log(string.Format("Processing Command: {0}", (int)cmdID));

            switch (cmdID) {
                case CommandID.GetStamperActive:
                    // The stamper's on state lives in the frame buffer's StampingInfo, not in the
                    // form.
                    return Root.VFB.StampingInfo.Active ? 1 : 0;
                case CommandID.SetStamperActive:
                    // Toggles only when the current state differs from the one asked for. An
                    // unconditional toggle would switch it off when it is already on and on is
                    // requested.
                    if (Root.VFB.StampingInfo.Active != ( intVal > 0 ))
                    {
                        Root.StamperForm.Toggle();
                        Root.Toolbar.UpdateStamperandCCIcons();
                    }
                    // Reads the state back so the caller learns whether the toggle took effect.
                    return Root.VFB.StampingInfo.Active ? 1 : 0;
                case CommandID.GetStamperVisible:
                    return Root.StamperForm.Visible ? 1 : 0;
                case CommandID.SetStamperVisible:
                    // A show request only acts when the buffer and the plus toolbar are active,
                    // the form is hidden and history has an entry. Otherwise nothing changes, e.g.
                    // asking to show with empty history returns 0.
                    if( intVal > 0 ) {
                        if( Root.VFB.Active && Root.Toolbar.VFBPlusActive && !Root.StamperForm.Visible && Root.History.Count > 0 ) {
                            Root.StamperForm.Show();
                            Root.Toolbar.Update();
                        }
                    } else {
                        // Hiding needs no conditions beyond the form being visible.
                        if( Root.StamperForm.Visible ) {
                            Root.StamperForm.Hide();
                            Root.Toolbar.Update();
                        }
                    }
                    return Root.StamperForm.Visible ? 1 : 0;
                case CommandID.LoadStamp:
                    // Load and merge share one call; the boolean chooses between them, false here
                    // and true for MergeStamp.
                    return Root.StamperForm.LoadOrMergeStamp( strVal, false ) ? 1 : 0;
                case CommandID.MergeStamp:
                    return Root.StamperForm.LoadOrMergeStamp( strVal, true ) ? 1 : 0;
                case CommandID.SaveStamp:
                    return Root.StamperForm.SaveStamp( strVal ) ? 1 : 0;

                case CommandID.SaveImage:
                    // Without an image the case breaks and the method returns 0.
                    if( Root.VFB.ImageA != null ) {
                        // The second argument is passed as 0f.
                        return Root.VFB.ImageA.SaveToFile( strVal, 0f ) ? 1 : 0;
                    }
                    break;
                case CommandID.LoadImage:
                    return Root.History.AddFromFile( strVal ) ? 1 : 0;
                case CommandID.CopyToClipboard:
                    // No image means nothing to copy, so the case breaks to return 0.
                    if( Root.VFB.ImageA == null ) {
                        break;
                    }
                    // Puts the display bitmap on the clipboard and reports 1 without a result
                    // check.
                    Clipboard.SetImage( Root.VFB.bitmapA );
                    return 1;
                case CommandID.PasteFromClipboard:
                    return Root.History.AddFromClipboard() ? 1 : 0;
                case CommandID.GrabViewport:
                    // GrabViewport is called on the Toolbar type itself, not on the Root.Toolbar
                    // instance.
                    return Toolbar.GrabViewport() > 0 ? 1 : 0;
                case CommandID.ClearHistory:
                    // The argument is passed as true, and the command always reports 1.
                    Root.History.DeleteAllEntries( true );
                    return 1;

                case CommandID.GetCCVisible:
                    return Root.CCHostForm.Visible ? 1 : 0;
                case CommandID.SetCCVisible:
                    if( intVal > 0 ) {
                        // Uses the same gating as the stamper form: the request is ignored unless
                        // the buffer is active, history is not empty and the form is hidden.
                        if( Root.VFB.Active && Root.Toolbar.VFBPlusActive && !Root.CCHostForm.Visible && Root.History.Count > 0 ) {
                            Root.CCHostForm.Show();
                            Root.Toolbar.Update();
                        }
                    } else {
                        if( Root.CCHostForm.Visible ) {
                            Root.CCHostForm.Hide();
                            Root.Toolbar.Update();
                        }
                    }
                    return Root.CCHostForm.Visible ? 1 : 0;
                case CommandID.GetCCUnique:
                    // 0 when no image is loaded or the image uses the global object; 1 only for
                    // per-image settings.
                    if( Root.VFB.ImageA == null || Root.VFB.ImageA.CCInfo == ColorInfo.Global )
                        return 0;
                    return 1;
                case CommandID.SetCCUnique:
                    // The form does the switch to or from per-image settings and reports whether
                    // it succeeded.
                    return Root.CCHostForm.SetUnique( intVal > 0 ) ? 1 : 0;
                // The braces scope dir and ext to this case. Only the target directory must exist,
                // not the file. A bare name such as "look.vcs" has an empty directory part, fails
                // the check and returns 0.
                case CommandID.SaveCCFile:
                {
                    string dir = Path.GetDirectoryName(strVal);
                    if( !Directory.Exists(dir) )
                        return 0;
                    // The extension is compared lower-cased, so ".VCS" and ".vcs" both reach the
                    // CC toolbar.
                    string ext = Path.GetExtension(strVal).ToLowerInvariant();
                    switch (ext) {
                        // .vcs files go to the CC toolbar and .acv files to the curves panel; any
                        // other extension returns 0.
                        case ".vcs":
                            if( !Root.CCHostForm.CCToolbar.SaveCCFile( strVal ) )
                                return 0;
                            break;
                        case ".acv":
                            if( !Root.CCHostForm.curvesPanel.SaveCurvesFile( strVal ) )
                                return 0;
                            break;
                        default:
                            return 0;
                    }
                    return 1;
                }
                case CommandID.LoadCCFile:
                    // Unlike saving, loading needs the file itself to exist, and a null or empty
                    // path is refused first.
                    if( string.IsNullOrEmpty( strVal ) || !File.Exists( strVal ) )
                        return 0;
                    switch (Path.GetExtension(strVal).ToLowerInvariant()) {
                        case ".vcs":
                            if( !Root.CCHostForm.CCToolbar.LoadCCFile( strVal ) )
                                return 0;
                            break;
                        case ".acv":
                            if( !Root.CCHostForm.curvesPanel.LoadCurvesFile( strVal ) )
                                return 0;
                            break;
                        default:
                            return 0;
                    }
                    return 1;
                case CommandID.LoadLUTFile:
                    // The LUT panel does the loading and its boolean becomes the 1/0 status.
                    return Root.CCHostForm.lutPanel.LoadLUTFile( strVal ) ? 1 : 0;

                case CommandID.GetSpinnersActive:
                    // MatrixEnabled backs the spinner (exposure, contrast and related) group.
                    return CCInfo.MatrixEnabled ? 1 : 0;
                case CommandID.SetSpinnersActive:
                    CCInfo.MatrixEnabled = ( intVal > 0 );
                    UpdateCC();
                    // Echoes the requested value as is, not the stored boolean.
                    return intVal;
                case CommandID.GetVignetteActive:
                    return CCInfo.VignetteEnabled ? 1 : 0;
                case CommandID.SetVignetteActive:
                    CCInfo.VignetteEnabled = ( intVal > 0 );
                    UpdateCC();
                    return intVal;
                case CommandID.GetLUTActive:
                    return CCInfo.LUTEnabled ? 1 : 0;
                case CommandID.SetLUTActive:
                    CCInfo.LUTEnabled = ( intVal > 0 );
                    UpdateCC();
                    return intVal;
                case CommandID.GetLUTLogarithmic:
                    return CCInfo.LUTisLogarithmic ? 1 : 0;
                case CommandID.SetLUTLogarithmic:
                    CCInfo.LUTisLogarithmic = ( intVal > 0 );
                    UpdateCC();
                    return intVal;
                case CommandID.GetCurvesActive:
                    return CCInfo.CurvesEnabled ? 1 : 0;
                case CommandID.SetCurvesActive:
                    CCInfo.CurvesEnabled = ( intVal > 0 );
                    UpdateCC();
                    return intVal;
                case CommandID.GetSRGB:
                    return CCInfo.SRGB ? 1 : 0;
                case CommandID.SetSRGB:
                    CCInfo.SRGB = ( intVal > 0 );
                    UpdateCC();
                    return intVal;
                case CommandID.GetCAR:
                    return CCInfo.ChromaticRed ? 1 : 0;
                case CommandID.SetCAR:
                    CCInfo.ChromaticRed = ( intVal > 0 );
                    UpdateCC();
                    return intVal;
                case CommandID.GetCAG:
                    return CCInfo.ChromaticGreen ? 1 : 0;
                case CommandID.SetCAG:
                    CCInfo.ChromaticGreen = ( intVal > 0 );
                    UpdateCC();
                    return intVal;
                case CommandID.GetCAB:
                    return CCInfo.ChromaticBlue ? 1 : 0;
                case CommandID.SetCAB:
                    CCInfo.ChromaticBlue = ( intVal > 0 );
                    UpdateCC();
                    return intVal;

                case CommandID.GetNumTextLayers:
                    // Counts come from the global stamping settings, not from a per-image copy.
                    return StampingInfo.Global.GetNumTextLayers();

                case CommandID.ResolveVariables:
                    // Requests a resolve with true, then breaks, so the command reports 0 even
                    // though it acts.
                    StampingInfo.Global.RequestResolve(true);
                    break;

                case CommandID.GetFiltersActive:
                    return CCInfo.FiltersEnabled ? 1 : 0;
                case CommandID.SetFiltersActive:
                    CCInfo.FiltersEnabled = ( intVal > 0 );
                    UpdateCC();
                    return intVal;
                case CommandID.SaveBufferImage:
                    if( Root.VFB.ImageA == null )
                        return 0;
                    try {
                        // The file is always written as BMP. Any exception, such as a bad path, is
                        // logged and gives 0 rather than reaching the caller.
                        Root.VFB.bitmapA.Save( strVal, System.Drawing.Imaging.ImageFormat.Bmp );
                        return 1;
                    } catch (Exception e) {
                        Logger.Log( e.ToString() );
                        return 0;
                    }
                case CommandID.SetFilmstripViewFilter:
                    // Any string, null included, is stored as the view filter, and the result is
                    // always 0.
                    Root.FilmStrip.ViewFilter = strVal;
                    return 0;
                case CommandID.SaveImageAsPsd:
                    if (Root.VFB.ImageA != null) {
                        // Without an image the case breaks and returns 0.
                        return Root.VFB.ImageA.SaveToPsd(strVal) ? 1 : 0;
                    }
                    break;
                case CommandID.GetDofActive:
                    return CCInfo.DofEnabled ? 1 : 0;
                case CommandID.SetDofActive:
                    CCInfo.DofEnabled = intVal > 0;
                    UpdateCC();
                    return intVal;
                case CommandID.GetDofHighQuality:
                    return CCInfo.DofHighQuality ? 1 : 0;
                case CommandID.SetDofHighQuality:
                    CCInfo.DofHighQuality = intVal > 0;
                    UpdateCC();
                    return intVal;
                case CommandID.GetApertureSides:
                    return CCInfo.ApertureSides;
                case CommandID.SetApertureSides:
                    CCInfo.ApertureSides = intVal;
                    UpdateCC();
                    UpdateAperturePreview();
                    // Returns the property read back after the write rather than echoing intVal.
                    return CCInfo.ApertureSides;
                // A path to an existing file is an external source, loaded on demand; any other
                // name is an element, and one the image lacks falls back to none. Always reports 1.
                case CommandID.SetZSourceName:
                    CCInfo.ZSourceName = strVal;
                    CCInfo.ZSourceType = File.Exists(strVal) ? DoFZSourceType.External : DoFZSourceType.Element;
                    UpdateCC();
                    return 1;
                case CommandID.GetInvertZSource:
                    return CCInfo.InvertZ ? 1 : 0;
                case CommandID.SetInvertZSource:
                    CCInfo.InvertZ = intVal > 0;
                    UpdateCC();
                    return intVal;
                case CommandID.GetReverseLutOrder:
                    return CCInfo.ReverseLutOrder ? 1 : 0;
                case CommandID.SetReverseLutOrder:
                    CCInfo.ReverseLutOrder = intVal > 0;
                    UpdateCC();
                    return intVal;
                case CommandID.GetTonemappingActive:
                    return CCInfo.TonemappingEnabled ? 1 : 0;
                case CommandID.SetTonemappingActive:
                    CCInfo.TonemappingEnabled = intVal > 0;
                    UpdateCC();
                    return intVal;
                case CommandID.GetIccActive:
                    return CCInfo.IccEnabled ? 1 : 0;
                case CommandID.SetIccActive:
                    CCInfo.IccEnabled = intVal > 0;
                    UpdateCC();
                    return intVal;
                case CommandID.SetIccFilename: {
                    // The braces scope ip to this case. The ICC panel owns both removal and
                    // loading, so the profile is not changed through CCInfo here.
                    IccPanel ip = Root.CCHostForm.iccPanel;
                    if (string.IsNullOrEmpty(strVal)) {
                        ip.RemoveIccProfile();
                        return 1;
                    }
                    // The second argument is passed as true.
                    return ip.LoadIccFile(strVal, true) ? 1 : 0;
                }
                case CommandID.GetIccIntent:
                    return CCInfo.IccRenderingIntent;
                // Returns the stored intent read back after the write. The intent and black
                // point are part of the transform, so it is rebuilt.
                case CommandID.SetIccIntent:
                    CCInfo.IccRenderingIntent = intVal;
                    CCInfo.LoadIccProfile();
                    UpdateCC();
                    return CCInfo.IccRenderingIntent;
                case CommandID.GetIccBlackpoint:
                    return CCInfo.IccCompensateBlackpoint ? 1 : 0;
                case CommandID.SetIccBlackpoint:
                    // Black-point compensation is part of the ICC transform like the intent, so
                    // the profile is reloaded before the UI refresh.
                    CCInfo.IccCompensateBlackpoint = intVal > 0;
                    CCInfo.LoadIccProfile();
                    UpdateCC();
                    return intVal;
                case CommandID.GetGlareImageType:
                    return CCInfo.GlareSourceType;
                case CommandID.SetGlareImagePreset:
                    // Only a preset GlareManager knows is accepted: type 1, the name, and a
                    // cleared valid flag so the glare source is rebuilt. An unknown name returns 0
                    // and leaves the settings unchanged.
                    if (GlareManager.HasPreset(strVal)) {
                        CCInfo.GlareSourceType = 1;
                        CCInfo.GlareSourceName = strVal;
                        CCInfo.GlareSourceValid = false;
                        UpdateCC();
                        return 1;
                    }
                    return 0;
                case CommandID.SetGlareImageFile: {
                    // LoadExternalSource returns null on failure. On success the source's FullPath
                    // is stored, not the string as given, and type 2 marks a file.
                    var source = GlareManager.LoadExternalSource(strVal);
                    if (source != null) {
                        CCInfo.GlareSourceType = 2;
                        CCInfo.GlareSourceName = source.FullPath;
                        CCInfo.GlareSourceValid = false;
                        UpdateCC();
                        return 1;
                    }
                    return 0;
                }
                // Unhandled commands return 0 here.
                default:
                    return 0;
            }
            // Reached only from cases that break: SaveImage or CopyToClipboard with no image,
            // ResolveVariables, and SaveImageAsPsd with no image.
            return 0;
        }

        /// <summary>
        /// Serves commands whose result is text. It does not log, unlike the numeric overloads, and
        /// unknown commands return an empty string.
        /// </summary>
        internal static string ProcessCommand(CommandID cmdID, int intVal)
        {
            switch (cmdID) {
                case CommandID.GetTextLayerText:
                    // Example: intVal 1 asks for layer index 0, the first text layer.
                    return StampingInfo.Global.GetTextLayerText( intVal - 1 );
                case CommandID.GetTextLayerResolvedText:
                    return StampingInfo.Global.GetTextLayerResolvedText( intVal - 1 );
                case CommandID.GetFilmstripViewFilter:
                    // A null filter is reported as an empty string, so callers never receive null
                    // here.
                    return Root.FilmStrip.ViewFilter ?? string.Empty;
                case CommandID.GetZSourceName:
                    return CCInfo.ZSourceName;
                case CommandID.GetIccFilename:
                    return CCInfo.IccFilename;
                case CommandID.GetGlareImageName:
                    return CCInfo.GlareSourceName;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Handles only SetWhiteBalance and stores r, g and b unchecked before the refresh. Every
        /// other command returns 0 and changes nothing.
        /// </summary>
        internal static int ProcessCommand(CommandID cmdId, float r, float g, float b)
        {
            if (cmdId == CommandID.SetWhiteBalance) {
                CCInfo.WhiteBalanceR = r;
                CCInfo.WhiteBalanceG = g;
                CCInfo.WhiteBalanceB = b;
                UpdateCC();
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Handles only GetWhiteBalance, returning three values in R, G, B order. Any other command
        /// returns a zero-length array, which callers treat as the failure result.
        /// </summary>
        internal static float[] ProcessCommand(CommandID cmdId)
        {
            if (cmdId == CommandID.GetWhiteBalance) {
                return new float[] { CCInfo.WhiteBalanceR, CCInfo.WhiteBalanceG, CCInfo.WhiteBalanceB };
            }
            return new float[0];
        }

    }
}
