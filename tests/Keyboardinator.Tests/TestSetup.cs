using System.Runtime.CompilerServices;
using Xunit;

// The tests share one data folder and change process-wide environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keyboardinator.Tests;

internal static class TestSetup
{
    /// <summary>The folder ShortcutMap and AppSettings use, under a temporary folder.</summary>
    public static string DataDir { get; private set; } = "";

    /// <summary>
    /// The data folders are read once, so the user's application-data folders are pointed at a
    /// temporary folder before any test touches them. They are made here, since on Linux a folder
    /// that does not exist is read as "".
    /// </summary>
    [ModuleInitializer]
    internal static void PointDataFoldersAtTemp()
    {
        var root = Path.Combine(Path.GetTempPath(), "keyboardinator-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
        DataDir = Path.Combine(root, "config", "Keyboardinator");
        Directory.CreateDirectory(DataDir);
        Directory.CreateDirectory(Path.Combine(root, "data"));
    }
}
