/*
 * Groups one UI theme's colours into a record; IsDark marks whether the palette is dark.
 */
using System.Drawing;

namespace FenleLia.App.UI;

internal sealed record ThemePalette(
    bool IsDark,
    Color WindowBg,
    Color SurfaceBg,
    Color InputBg,
    Color Border,
    Color TextPrimary,
    Color TextSecondary,
    Color AccentBlue,
    Color AccentRed,
    Color AccentPurple,
    Color ButtonBg);
