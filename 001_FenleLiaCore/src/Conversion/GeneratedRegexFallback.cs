#if NETFRAMEWORK
using System.Collections.Concurrent;
using System.Reflection;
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

        public static Regex For(Type owner, string methodName) => Cache.GetOrAdd((owner, methodName), key =>
            new Regex(key.Item1.GetMethod(key.Item2, BindingFlags.NonPublic | BindingFlags.Static)!
                .GetCustomAttribute<GeneratedRegexAttribute>()!.Pattern));
    }

    public static partial class CharsetConverter
    {
        private static partial Regex NcrDecRegex() => GeneratedRegexCache.For(typeof(CharsetConverter), nameof(NcrDecRegex));
        private static partial Regex NcrHexRegex() => GeneratedRegexCache.For(typeof(CharsetConverter), nameof(NcrHexRegex));
    }

    public static partial class SubtitleConverter
    {
        private static partial Regex SrtTimestampRegex() => GeneratedRegexCache.For(typeof(SubtitleConverter), nameof(SrtTimestampRegex));
        private static partial Regex AssTagRegex() => GeneratedRegexCache.For(typeof(SubtitleConverter), nameof(AssTagRegex));
    }

    public static partial class TextUtilities
    {
        private static partial Regex HtmlTagRegex() => GeneratedRegexCache.For(typeof(TextUtilities), nameof(HtmlTagRegex));
        private static partial Regex WordTokenRegex() => GeneratedRegexCache.For(typeof(TextUtilities), nameof(WordTokenRegex));
    }

    public static partial class ToolkitService
    {
        private static partial Regex NcrDecDetectRegex() => GeneratedRegexCache.For(typeof(ToolkitService), nameof(NcrDecDetectRegex));
        private static partial Regex NcrHexDetectRegex() => GeneratedRegexCache.For(typeof(ToolkitService), nameof(NcrHexDetectRegex));
        private static partial Regex VniDetectRegex() => GeneratedRegexCache.For(typeof(ToolkitService), nameof(VniDetectRegex));
        private static partial Regex ViqrDetectRegex() => GeneratedRegexCache.For(typeof(ToolkitService), nameof(ViqrDetectRegex));
        private static partial Regex MultiSpaceRegex() => GeneratedRegexCache.For(typeof(ToolkitService), nameof(MultiSpaceRegex));
    }
}
#endif
