/*
 * Turns VietnameseCharset and InputMethod values into the labels shown for them. A value not
 * listed falls back to its enum ToString, which is the member name or, for an undefined value, its
 * number.
 */
namespace FenleLia.Core.Models;

public static class CharsetMetadata
{
    /// <summary>
    /// This is an extension method, called as charset.GetDisplayName(). GetInputMethodName below is
    /// a plain static call.
    /// </summary>
    public static string GetDisplayName(this VietnameseCharset charset)
    {
        return charset switch
        {
            VietnameseCharset.Unicode => "Unicode (Dựng sẵn - NFC)",
            VietnameseCharset.UnicodeCompound => "Unicode Tổ hợp (NFD)",
            VietnameseCharset.Tcvn3 => "TCVN3 (ABC)",
            VietnameseCharset.VniWindows => "VNI Windows",
            VietnameseCharset.Viqr => "VIQR",
            VietnameseCharset.Viscii => "VISCII",
            VietnameseCharset.Vps => "VPS Windows",
            VietnameseCharset.BkHcm1 => "BK HCM 1",
            VietnameseCharset.BkHcm2 => "BK HCM 2",
            VietnameseCharset.VietWareX => "VietWare X",
            VietnameseCharset.VietWareF => "VietWare F",
            VietnameseCharset.NcrDecimal => "NCR Decimal (&#...;)",
            VietnameseCharset.NcrHex => "NCR Hex (&#x...;)",
            VietnameseCharset.NoDiacritics => "Không dấu (ASCII)",
            _ => charset.ToString()
        };
    }

    public static string GetInputMethodName(InputMethod method)
    {
        return method switch
        {
            InputMethod.Telex => "Telex",
            InputMethod.Vni => "VNI",
            InputMethod.Viqr => "VIQR",
            InputMethod.Custom => "Tự định nghĩa (Custom)",
            _ => method.ToString()
        };
    }
}
