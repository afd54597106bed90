namespace FenleLia.Core.Models
{
    /// <summary>
    /// Input method selector.
    /// </summary>
    public enum InputMethod
    {
        /// <summary>
        /// First member, so an unset InputMethod is Telex.
        /// </summary>
        Telex,
        Vni,
        Viqr,
        Custom
    }

    /// <summary>
    /// Vietnamese charset/output-table selector.
    /// </summary>
    public enum VietnameseCharset
    {
        /// <summary>
        /// Value 0, so an unset charset means precomposed Unicode; numeric values follow
        /// declaration order.
        /// </summary>
        Unicode,                 // Unicode precomposed
        UnicodeCompound,         // Unicode with combining marks
        Tcvn3,                   // TCVN3 (ABC)
        VniWindows,              // VNI-Windows
        Viqr,                    // VIQR
        Viscii,                  // VISCII
        Vps,                     // VPS
        BkHcm1,                  // BK HCM1
        BkHcm2,                  // BK HCM2
        VietWareX,               // VietWare_X
        VietWareF,               // VietWare_F
        NcrDecimal,              // NCR Decimal
        NcrHex,                  // NCR Hex
        NoDiacritics             // no-diacritic fallback
    }

    /// <summary>
    /// Tone marking rule (modern vs traditional).
    /// </summary>
    public enum ToneRule
    {
        /// <summary>
        /// First member, so Modern is the default rule.
        /// </summary>
        Modern,      // oà, uý
        Traditional  // òa, úy
    }

    /// <summary>
    /// Case conversion mode.
    /// </summary>
    public enum CaseConversionMode
    {
        /// <summary>
        /// Value 0, so by default ConvertCase returns the text unchanged.
        /// </summary>
        None,
        UpperCase,
        LowerCase,
        SentenceCase,
        TitleCase
    }

    /// <summary>
    /// UI theme selection.
    /// </summary>
    public enum AppThemeMode
    {
        /// <summary>
        /// First member, so the default theme follows the system.
        /// </summary>
        System,
        Light,
        Dark
    }

    /// <summary>
    /// Switch-language hotkey variant.
    /// </summary>
    public enum SwitchKeyMode
    {
        CtrlShift,
        AltZ
    }
}
