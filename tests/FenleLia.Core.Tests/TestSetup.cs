using System.Runtime.CompilerServices;

namespace FenleLia.Core.Tests;

internal static class TestSetup
{
    /// <summary>Settings and the Chinese dictionaries are written under a fresh temporary folder.</summary>
    [ModuleInitializer]
    internal static void UseTemporaryConfigFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "fenlelia-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
    }
}
