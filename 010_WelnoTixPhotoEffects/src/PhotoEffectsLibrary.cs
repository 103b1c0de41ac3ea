using System;
using System.Windows.Media.Effects;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
	/// <summary>
	/// Member values come from their order, so inserting one in the middle renumbers all that
	/// follow it.
	/// </summary>
	public enum PhotoEffects : int
	{
        /// <summary>
        /// Undefined is 0, the value an unset field defaults to.
        /// </summary>
        Undefined,

        Rotate,
        Crop,
        Resize,
        BrightnessAndContrast,
        RemoveRedEye,
        WhitenTeeth,
        FixBlemish,
        WrinkleSmoother,
        EyeColor,
        HairColor,
        LipColor,
        Blush,
        BlackAndWhite,
        Sepia,
        ColorTone,
        GrayScale,
        InvertColor,
        Monochrome,
        PencilSketch,
        OilPainting,
        PastelFilter,
        AddNoise,
        Portrait,
        Glow,
        SurfaceBlur,
        OldPhoto,
        Unfocus,
        FrostedGlass,
        TileReflection,
        Pixelate,
        Emboss,
        Sharpen,
        Soften,
        PumpUp,
        SlimDown,
        Gloom,
        BandedSwirl,
        Ripple,
        Twist,
        SmoothMagnify,
        ZoomBlur,


        //From Shader Effects
        BandsEffect,
        BloomEffect,
        BrightExtract,
        DirectionBlur,
        GrowablePoissonDisk,
        HSB,
        LightStreak,
        Magnify,
        OldMovie,
        Pinch,
        SketchGranite,
        Swirl,
        Tiler,
        ToneMapping,
        ToonShader,
        WaveWarper,
        AutoFix,
        ScratchRemove,
        TemperatureAdjust

        
	}

    /// <summary>
    /// ColorPicker makes the screen show a colour control in place of a slider.
    /// </summary>
    public enum EffectParameterDisplayOpts
    {
        None,
        ColorPicker,
        CenterX,
        CenterY,
        // Names the main program uses for the same options.
        Continuous = None,
        GeneralParameter = None,
        Colors = ColorPicker,
        ColorParameter = ColorPicker
    }

    /// <summary>
    /// Values are single bits so they can be combined, e.g. brush and grid = 3.
    /// </summary>
    [Flags]
    public enum EffectUIFlags : int
    {
        None = 0,
        ShouldProvideBrushableOverlay = 1,
        ShouldShowGridOverlay = 2,
        ShouldShow3rdsGridOverlay = 4,
        ShouldShowRuler = 8,
        ShouldSupportRectRegion = 16,
        // Names the main program uses: painted (freehand) touch-ups, and the rectangle-region
        // touch-ups whose result lives in a rectangle on the sticker canvas, which stays visible
        // while the photo is rendered.
        RetouchFreehand = ShouldProvideBrushableOverlay,
        StaticPhoto = ShouldSupportRectRegion
    }
}
