using Xunit;

namespace Keyboardinator.Tests;

public class ShortcutMapTests
{
    private static string ShortcutsFile => Path.Combine(TestSetup.DataDir, "shortcuts.json");

    [Fact]
    public void Load_WithNoFile_WritesDefaultsAndLooksUpByProcessNameInAnyCase()
    {
        File.Delete(ShortcutsFile);

        var map = ShortcutMap.Load();

        Assert.True(File.Exists(ShortcutsFile));
        Assert.Equal("Copy", map.Lookup("excel", "Ctrl + C"));
        Assert.Null(map.Lookup("unknownapp", "Ctrl + C"));
        Assert.Null(map.Lookup("EXCEL", "Ctrl + Shift + Q"));
    }

    [Fact]
    public void Load_MergesMissingBuiltInAppsAndKeepsTheUsersEdits()
    {
        Directory.CreateDirectory(TestSetup.DataDir);
        File.WriteAllText(ShortcutsFile, """{ "Apps": { "EXCEL": { "Ctrl + C": "My copy" } } }""");

        var map = ShortcutMap.Load();

        Assert.Equal("My copy", map.Lookup("EXCEL", "Ctrl + C"));
        Assert.Null(map.Lookup("EXCEL", "Ctrl + V"));
        Assert.Equal("New Tab", map.Lookup("chrome", "Ctrl + T"));
        var saved = ShortcutMap.Load();
        Assert.Equal("My copy", saved.Lookup("EXCEL", "Ctrl + C"));
        Assert.Contains("\"CHROME\"", File.ReadAllText(ShortcutsFile));
    }

    [Fact]
    public void Load_WithABrokenFile_UsesDefaultsAndLeavesTheFileAlone()
    {
        const string broken = """{ "Apps": { "EXCEL": { "Ctrl + C": "My copy", } }""";
        File.WriteAllText(ShortcutsFile, broken);

        var map = ShortcutMap.Load();

        Assert.Equal("Copy", map.Lookup("EXCEL", "Ctrl + C"));
        Assert.Equal(broken, File.ReadAllText(ShortcutsFile));
    }
}
