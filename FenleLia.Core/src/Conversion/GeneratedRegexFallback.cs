#if NETFRAMEWORK
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace System.Text.RegularExpressions
{
    /// <summary>
    /// .NET Framework has no regex source generator. This attribute only carries the pattern, and
    /// the partial methods below build their Regex from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class GeneratedRegexAttribute(string pattern) : Attribute
    {
        public string Pattern { get; } = pattern;
    }
}

namespace FenleLia.Core.Conversion
{
    /// <summary>
    /// Builds each [GeneratedRegex] method's Regex once, from the pattern in that method's own
    /// attribute, so no pattern is written twice.
    /// </summary>
    internal static class GeneratedRegexCache
    {
        private static readonly ConcurrentDictionary<(Type, string), Regex> Cache = new();

        public static Regex For(Type owner, [CallerMemberName] string methodName = "") => Cache.GetOrAdd((owner, methodName), key =>
            new Regex(key.Item1.GetMethod(key.Item2, BindingFlags.NonPublic | BindingFlags.Static)!
                .GetCustomAttribute<GeneratedRegexAttribute>()!.Pattern));
    }

    public static partial class CharsetConverter
    {
        private static partial Regex NcrDecRegex() => GeneratedRegexCache.For(typeof(CharsetConverter));
        private static partial Regex NcrHexRegex() => GeneratedRegexCache.For(typeof(CharsetConverter));
    }

    public static partial class SubtitleConverter
    {
        private static partial Regex SrtTimestampRegex() => GeneratedRegexCache.For(typeof(SubtitleConverter));
        private static partial Regex AssTagRegex() => GeneratedRegexCache.For(typeof(SubtitleConverter));
    }

    public static partial class TextUtilities
    {
        private static partial Regex HtmlTagRegex() => GeneratedRegexCache.For(typeof(TextUtilities));
        private static partial Regex WordTokenRegex() => GeneratedRegexCache.For(typeof(TextUtilities));
    }

    public static partial class ToolkitService
    {
        private static partial Regex NcrDecDetectRegex() => GeneratedRegexCache.For(typeof(ToolkitService));
        private static partial Regex NcrHexDetectRegex() => GeneratedRegexCache.For(typeof(ToolkitService));
        private static partial Regex VniDetectRegex() => GeneratedRegexCache.For(typeof(ToolkitService));
        private static partial Regex ViqrDetectRegex() => GeneratedRegexCache.For(typeof(ToolkitService));
        private static partial Regex MultiSpaceRegex() => GeneratedRegexCache.For(typeof(ToolkitService));
    }
}
#endif
