using System.IO;
using System.Text.Json;

namespace Keyboardinator
{
    /// <summary>
    /// User settings loaded from %APPDATA%\Keyboardinator\settings.json, beside shortcuts.json.
    /// </summary>
    public class AppSettings
    {
        // ── Data paths ────────────────────────────────────────────────────────

        private static string SettingsFile => Path.Combine(ShortcutMap.DataDir, "settings.json");

        // ── Public model ──────────────────────────────────────────────────────

        public int TargetMonitorIndex { get; set; }

        public string? ToggleHotkey { get; set; }

        public double ShortcutFadeDelaySeconds { get; set; } = 2;

        public bool HideZoominatorKeys { get; set; }

        public List<string> IgnoredCombos { get; set; } = new();

        // ── Load / Save ───────────────────────────────────────────────────────

        public static AppSettings Load()
        {
            try
            {
                if (File.Exists(SettingsFile))
                {
                    return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsFile))
                           ?? new AppSettings();
                }
            }
            catch { }

            return new AppSettings();
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(ShortcutMap.DataDir);
                File.WriteAllText(SettingsFile,
                    JsonSerializer.Serialize(this, _jsonOptions));
            }
            catch { }
        }

        private static readonly JsonSerializerOptions _jsonOptions =
            new() { WriteIndented = true };
    }
}
