/*
 * Declares enumerations and one interface shared across the program. Only ImageFlags holds
 * combinable bits; the other enumerations each name a single choice, such as a display channel,
 * render type or split layout. IVfbPlusControl gives controls one method for refreshing interface
 * colors.
 */
using System;

namespace VFBPlus2
{
    public enum CheckForUpdatesPeriod
    {
        /// <summary>
        /// Members take the values 0 to 3 in declaration order, so inserting or reordering names
        /// changes the numbers behind existing ones.
        /// </summary>
        Session, Day, Week, Month
    }

    public enum DisplayChannel
    {
        Opaque,
        Checker,
        Mask,
        Color,
        Red,
        RedIntensity,
        Green,
        GreenIntensity,
        Blue,
        BlueIntensity
    }

    public enum ElementType
    {
        Main, RenderElement, GBuffer, BakeElement
    }

    public enum EntryType
    {
        Render,
        Loaded,
        Viewport,
        Clipboard
    }

    public enum ExternalAppType
    {
        Commandline, Function
    }

    internal enum FileCategory
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero value matches no named category.
        /// </summary>
        ColorInfo = 1,
        Curves = 2,
        Lut3D = 3,
        IccProfile = 4,
        Stamper = 5,
        Applications = 6,
        ApplicationIcons = 7,
        Psd = 8
    }
    
    internal interface IVfbPlusControl
    {
        void UpdateInterfaceColors();
    }

    /// <summary>
    /// Each member is a distinct power of two, so options combine with bitwise OR; for example
    /// PRC_CURVES | PRC_SRGB gives 5, and HasFlag tests single bits.
    /// </summary>
    [Flags]
    internal enum ImageFlags
    {
        PRC_CURVES = 1,
        PRC_LUTLOG = 2,
        PRC_SRGB = 4,
        PRC_REDUCERECT = 8,
        PRC_SKIPPOPULATE = 16,
        PRC_CARED = 32,
        PRC_CAGREEN = 64,
        PRC_CABLUE = 128,
        PRC_MATRIX = 256,
        PRC_LUTREVERSE = 512,
        PRC_SCURVECONTRAST = 1024,
        PRC_CHANNEL_CLAMPED = 4096,
        PRC_CHANNEL_OPAQUE = 8192,
        PRC_CHANNEL_RGB = 16384,
        PRC_CHANNEL_RED = 32768,
        PRC_CHANNEL_RED_INT = 65536,
        PRC_CHANNEL_GREEN = 131072,
        PRC_CHANNEL_GREEN_INT = 262144,
        PRC_CHANNEL_BLUE = 524288,
        PRC_CHANNEL_BLUE_INT = 1048576,
        PRC_CHANNEL_ALPHA_INT = 2097152,
    }

    public enum IndexType
    {
        Previous, Next, First, Last
    }

    internal enum PickCommandMode
    {
        None, FocalPoint, WhitePoint, VignetteCenter
    }

    public enum ProcessingPhase
    {
        DoF, Denoise, Glare
    }

    public enum RenderType
    {
        View, Region, Bake, Other
    }

    public enum SplitType
    {
        Vertical, Horizontal, CompositeBA, CompositeAB
    }
}
