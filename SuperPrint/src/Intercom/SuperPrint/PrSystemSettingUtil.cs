/*
 * Tells whether five system settings equal one of three fixed presets. Each public check passes
 * its own preset values, together with the values under test, to mf_IsPreset, which requires all
 * five pairs to be equal. The presets differ in preview resolution (1.0, 0.5 and 4.0), so at most
 * one check can be true for a given set of values. None is true when auto-change is on or when the
 * resolution is any other value.
 */
namespace Intercom.SuperPrint
{
    /// <summary>
    /// システム設定のプリセット判定クラス
    /// </summary>
    public static class PrSystemSettingUtil
    {
        /// <summary>
        /// おすすめ設定かどうか
        /// </summary>
        public static bool IsRecommendationSettings(float _fltPreviewResolution, bool _bolMonochromePreviewFlag, bool _bolIsReflectSavingRate2Preview, bool _bolEnablePrinterAbility, bool _bolIsAutoChangeDisablePrintedPage)
        {
            // Recommended means resolution 1.0 with monochrome preview on and the other three
            // flags off. For example, (1.0, true, false, false, false) passes here and fails the
            // other two checks.
            return mf_IsPreset(1.0F, true, false, false, false, _fltPreviewResolution, _bolMonochromePreviewFlag, _bolIsReflectSavingRate2Preview, _bolEnablePrinterAbility, _bolIsAutoChangeDisablePrintedPage);
        }

        /// <summary>
        /// 速度重視かどうか
        /// </summary>
        public static bool IsSpeedValuingSettings(float _fltPreviewResolution, bool _bolMonochromePreviewFlag, bool _bolIsReflectSavingRate2Preview, bool _bolEnablePrinterAbility, bool _bolIsAutoChangeDisablePrintedPage)
        {
            // Speed means resolution 0.5 with all four flags off, so it differs from recommended
            // only in resolution and monochrome preview.
            return mf_IsPreset(0.5F, false, false, false, false, _fltPreviewResolution, _bolMonochromePreviewFlag, _bolIsReflectSavingRate2Preview, _bolEnablePrinterAbility, _bolIsAutoChangeDisablePrintedPage);
        }

        /// <summary>
        /// 画質重視かどうか
        /// </summary>
        public static bool IsQualityValuingSettings(float _fltPreviewResolution, bool _bolMonochromePreviewFlag, bool _bolIsReflectSavingRate2Preview, bool _bolEnablePrinterAbility, bool _bolIsAutoChangeDisablePrintedPage)
        {
            // Quality differs from recommended in resolution 4.0 and in having saving-rate
            // reflection and printer ability on; auto-change is off in all three presets.
            return mf_IsPreset(4.0F, true, true, true, false, _fltPreviewResolution, _bolMonochromePreviewFlag, _bolIsReflectSavingRate2Preview, _bolEnablePrinterAbility, _bolIsAutoChangeDisablePrintedPage);
        }

        /// <summary>
        /// PrSystemSettingForm.GetSettings のプリセット値と一致するか
        /// </summary>
        private static bool mf_IsPreset(float _fltPresetResolution, bool _bolPresetMonochrome, bool _bolPresetReflect, bool _bolPresetAbility, bool _bolPresetAutoChange,
                                        float _fltPreviewResolution, bool _bolMonochromePreviewFlag, bool _bolIsReflectSavingRate2Preview, bool _bolEnablePrinterAbility, bool _bolIsAutoChangeDisablePrintedPage)
        {
            // The resolution is compared with ==, so only an exact 0.5, 1.0 or 4.0 can match, and
            // a value such as 0.999 matches no preset.
            return _fltPreviewResolution == _fltPresetResolution
                && _bolMonochromePreviewFlag == _bolPresetMonochrome
                && _bolIsReflectSavingRate2Preview == _bolPresetReflect
                && _bolEnablePrinterAbility == _bolPresetAbility
                && _bolIsAutoChangeDisablePrintedPage == _bolPresetAutoChange;
        }
    }
}
