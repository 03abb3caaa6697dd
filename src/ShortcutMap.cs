/*
 * Loads, stores and queries a per-application table of shortcut names, keyed first by an uppercase
 * process name and then by a combo string such as "Ctrl + Shift + T". Load reads the JSON file in
 * the user's application-data folder and adds any built-in application entries it lacks, writing
 * the file back only when something was added. When the file is missing it falls back to the
 * built-in table and writes that out; when the file cannot be read or parsed it returns the
 * built-in table without writing. Save serializes only the public Apps property, so the file is an
 * object with a single "Apps" member that maps app keys to combo-to-action dictionaries. Lookup is
 * the read path used by callers: it uppercases the process name and matches the combo string
 * exactly.
 */
using System.IO;
using System.Text.Json;

namespace Keyboardinator
{
    /// <summary>
    /// All per-app shortcut mappings loaded from %APPDATA%\Keyboardinator\shortcuts.json.
    /// Structure: { Apps: { PROCESS_TOKEN: { "Ctrl + C": "Copy", ... } } }
    /// </summary>
    public class ShortcutMap
    {
        // ── Data paths ────────────────────────────────────────────────────────

        internal static readonly string DataDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Keyboardinator");

        /// <summary>
        /// Built from DataDir on every access, so Load and Save read and write the same file. That
        /// file is shortcuts.json inside the application's folder under the roaming
        /// application-data directory.
        /// </summary>
        private static string ShortcutsFile => Path.Combine(DataDir, "shortcuts.json");

        // ── Public model ──────────────────────────────────────────────────────

        public Dictionary<string, Dictionary<string, string>> Apps { get; set; }
            = new();

        // ── Load / Save ───────────────────────────────────────────────────────

        public static ShortcutMap Load()
        {
            // Any exception from reading, parsing or merging is swallowed here, and control drops
            // to the defaults path below. For example, a file holding malformed JSON makes
            // Deserialize throw, so Load returns the built-in table instead of failing. Errors
            // raised while writing are caught inside Save itself, so they never reach this catch.
            try
            {
                // The file is read only when it exists. Otherwise control skips straight to the
                // defaults path, which also writes the defaults out as the new file.
                if (File.Exists(ShortcutsFile))
                {
                    // Deserialize runs with default options, so the property name "Apps" must
                    // match exactly in case. Members missing from the JSON keep their
                    // initializers: a file containing "{}" yields an empty Apps dictionary, which
                    // the merge then fills with every built-in app. A file whose whole content is
                    // the JSON literal null deserializes to null, and a fresh default map takes
                    // its place.
                    var map = JsonSerializer.Deserialize<ShortcutMap>(File.ReadAllText(ShortcutsFile))
                              ?? CreateDefaults();
                    // The merge runs before the map is returned, so callers see every built-in app
                    // even when the file lacks some of them. Saving only when the merge reports an
                    // addition keeps an unchanged file from being rewritten on each load.
                    if (map.MergeBuiltInDefaultApps())
                    {
                        // Persists the added apps. The next Load then finds them in the file, the
                        // merge reports nothing new, and no write happens.
                        map.Save();
                    }
                    // Returns the file's contents topped up with any missing built-in apps. User
                    // edits to apps already present are kept exactly as stored.
                    return map;
                }
            }
            catch { }

            // Reached in two cases: when no file exists, or when reading, parsing or merging
            // threw.
            var defaults = CreateDefaults();
            // Defaults are written only when no file exists yet. If the file exists but could not
            // be read or parsed, it stays on disk untouched, and the in-memory defaults are
            // returned without saving. Its contents are therefore not overwritten by this load.
            if (!File.Exists(ShortcutsFile))
            {
                // On a first run this Save creates both the data folder and the file, filled with
                // the built-in table.
                defaults.Save();
            }
            // In the unreadable-file case this map exists only in memory until something calls
            // Save on it.
            return defaults;
        }

        /// <summary>
        /// Replaces the whole file with the current map. Failures such as a locked file or a denied
        /// folder are silently ignored, so a caller cannot tell whether the write took effect. Load
        /// relies on this method both after a merge and on first run.
        /// </summary>
        public void Save()
        {
            // Catching here keeps a failed write from propagating into Load's own try block, and
            // from reaching any other caller.
            try
            {
                // CreateDirectory does nothing when the folder already exists. It is needed on
                // first run because WriteAllText does not create missing folders.
                Directory.CreateDirectory(DataDir);
                // Uses the shared indented options, so the file is written as readable multi-line
                // JSON. Only the instance property Apps is written, because DataDir and
                // ShortcutsFile are static. WriteAllText replaces any existing content entirely.
                File.WriteAllText(ShortcutsFile,
                    JsonSerializer.Serialize(this, _jsonOptions));
            }
            catch { }
        }

        // ── Helpers ───────────────────────────────────────────────────────────

        private static readonly JsonSerializerOptions _jsonOptions =
            new() { WriteIndented = true };

        /// <summary>
        /// Returns the action name for (processName × combo), or null if not found.
        /// combo is in the form "Ctrl + C", "Alt + F4", etc.
        /// </summary>
        public string Lookup(string processName, string combo)
        {
            // Process names are matched after uppercasing with the invariant culture, so "chrome",
            // "Chrome" and "CHROME" all find the "CHROME" entry. App keys in the file therefore
            // have to be uppercase, as the built-in ones are, to be reachable. processName must
            // not be null, because ToUpperInvariant is called on it directly.
            var key = processName.ToUpperInvariant();

            // Both lookups must succeed; a miss on either the app or the combo yields null. The
            // combo is compared with the dictionary's default comparer, which is case- and
            // space-sensitive. For example, "Ctrl + C" under "CHROME" returns "Copy", but "Ctrl+C"
            // or "ctrl + c" return null, as does any unknown app such as "PAINT".
            return Apps.TryGetValue(key, out var bindings) && bindings.TryGetValue(combo, out var action)
                ? action
                : null;
        }

        /// <summary>
        /// Adds each built-in app whose key is absent from Apps and reports whether it added any.
        /// The merge works on whole apps: an app already present keeps exactly its own bindings. So
        /// a combo removed from "EXCEL" in the file is not restored, and built-in combos missing
        /// from an existing app are not added.
        /// </summary>
        private bool MergeBuiltInDefaultApps()
        {
            // Stays false unless the loop below adds at least one app.
            var changed = false;

            // A file with "Apps": null deserializes to a null property. Replacing it with an empty
            // dictionary lets the loop restore all eleven built-in apps instead of throwing on
            // ContainsKey.
            Apps ??= new Dictionary<string, Dictionary<string, string>>();

            // CreateDefaults builds a brand-new map on each call, so the built-in dictionaries it
            // returns are never shared with this instance or any earlier one.
            foreach (var (appKey, bindings) in CreateDefaults().Apps)
            {
                // ContainsKey uses the dictionary's default ordinal, case-sensitive comparer. A
                // user key "excel" therefore does not count as "EXCEL", and the built-in "EXCEL"
                // is added alongside it.
                if (!Apps.ContainsKey(appKey))
                {
                    // Stores a separate copy of the built-in bindings, so later edits to this
                    // app's dictionary touch only this map.
                    Apps[appKey] = new Dictionary<string, string>(bindings);
                    // Any single addition is enough to make Load save the file.
                    changed = true;
                }
            }

            // Example: a file holding only "EXCEL" and "CODE" gets the other nine built-in apps
            // added, so this returns true and Load saves. A file already holding all eleven
            // returns false.
            return changed;
        }

        // ── Built-in defaults ─────────────────────────────────────────────────

        private static ShortcutMap CreateDefaults() => new()
        {
            Apps = new Dictionary<string, Dictionary<string, string>>()
            {
                ["EXCEL"] = new()
                {
                    ["Ctrl + 1"] = "Format Cells",
                    ["Ctrl + 2"] = "Bold",
                    ["Ctrl + 3"] = "Italic",
                    ["Ctrl + 4"] = "Underline",
                    ["Ctrl + 5"] = "Strikethrough",
                    ["Ctrl + 9"] = "Hide Rows",
                    ["Ctrl + 0"] = "Hide Columns",
                    ["Ctrl + A"] = "Select All",
                    ["Ctrl + B"] = "Bold",
                    ["Ctrl + C"] = "Copy",
                    ["Ctrl + D"] = "Fill Down",
                    ["Ctrl + E"] = "Flash Fill",
                    ["Ctrl + F"] = "Find",
                    ["Ctrl + G"] = "Go To",
                    ["Ctrl + H"] = "Find & Replace",
                    ["Ctrl + I"] = "Italic",
                    ["Ctrl + K"] = "Insert Hyperlink",
                    ["Ctrl + N"] = "New Workbook",
                    ["Ctrl + O"] = "Open",
                    ["Ctrl + P"] = "Print",
                    ["Ctrl + R"] = "Fill Right",
                    ["Ctrl + S"] = "Save",
                    ["Ctrl + T"] = "Create Table",
                    ["Ctrl + U"] = "Underline",
                    ["Ctrl + V"] = "Paste",
                    ["Ctrl + W"] = "Close Workbook",
                    ["Ctrl + X"] = "Cut",
                    ["Ctrl + Y"] = "Redo",
                    ["Ctrl + Z"] = "Undo",
                    ["F1"]  = "Help",
                    ["F2"]  = "Edit Cell",
                    ["F4"]  = "Repeat / Toggle Absolute Reference",
                    ["F5"]  = "Go To",
                    ["F7"]  = "Spell Check",
                    ["F11"] = "Create Chart",
                    ["F12"] = "Save As",
                    ["Ctrl + F1"]      = "Collapse Ribbon",
                    ["Ctrl + F2"]      = "Print Preview",
                    ["Ctrl + Shift + L"] = "Toggle AutoFilter",
                    ["Alt + Enter"]    = "New Line in Cell",
                    ["Alt + F1"]       = "Insert Chart",
                    ["Alt + F4"]       = "Exit",
                    ["Alt + F8"]       = "Macros",
                    ["Alt + F11"]      = "Visual Basic Editor",
                },
                ["WINWORD"] = new()
                {
                    ["Ctrl + A"] = "Select All",
                    ["Ctrl + B"] = "Bold",
                    ["Ctrl + C"] = "Copy",
                    ["Ctrl + D"] = "Font Dialog",
                    ["Ctrl + E"] = "Center",
                    ["Ctrl + F"] = "Find",
                    ["Ctrl + G"] = "Go To",
                    ["Ctrl + H"] = "Find & Replace",
                    ["Ctrl + I"] = "Italic",
                    ["Ctrl + J"] = "Justify",
                    ["Ctrl + K"] = "Insert Hyperlink",
                    ["Ctrl + L"] = "Align Left",
                    ["Ctrl + M"] = "Indent",
                    ["Ctrl + N"] = "New Document",
                    ["Ctrl + O"] = "Open",
                    ["Ctrl + P"] = "Print",
                    ["Ctrl + R"] = "Align Right",
                    ["Ctrl + S"] = "Save",
                    ["Ctrl + T"] = "Hanging Indent",
                    ["Ctrl + U"] = "Underline",
                    ["Ctrl + V"] = "Paste",
                    ["Ctrl + W"] = "Close Document",
                    ["Ctrl + X"] = "Cut",
                    ["Ctrl + Y"] = "Redo",
                    ["Ctrl + Z"] = "Undo",
                    ["F1"]  = "Help",
                    ["F2"]  = "Move Text",
                    ["F4"]  = "Repeat Action",
                    ["F5"]  = "Go To",
                    ["F6"]  = "Next Pane",
                    ["F7"]  = "Spell & Grammar Check",
                    ["F8"]  = "Extend Selection",
                    ["F12"] = "Save As",
                    ["Ctrl + F2"]        = "Print Preview",
                    ["Ctrl + Shift + N"]  = "Normal Style",
                    ["Ctrl + Shift + P"]  = "Change Font Size",
                    ["Alt + F4"]    = "Exit",
                },
                ["POWERPNT"] = new()
                {
                    ["Ctrl + A"] = "Select All",
                    ["Ctrl + B"] = "Bold",
                    ["Ctrl + C"] = "Copy",
                    ["Ctrl + D"] = "Duplicate Slide",
                    ["Ctrl + F"] = "Find",
                    ["Ctrl + G"] = "Group Objects",
                    ["Ctrl + H"] = "Find & Replace",
                    ["Ctrl + I"] = "Italic",
                    ["Ctrl + K"] = "Insert Hyperlink",
                    ["Ctrl + M"] = "New Slide",
                    ["Ctrl + N"] = "New Presentation",
                    ["Ctrl + O"] = "Open",
                    ["Ctrl + P"] = "Print",
                    ["Ctrl + S"] = "Save",
                    ["Ctrl + U"] = "Underline",
                    ["Ctrl + V"] = "Paste",
                    ["Ctrl + W"] = "Close",
                    ["Ctrl + X"] = "Cut",
                    ["Ctrl + Y"] = "Redo",
                    ["Ctrl + Z"] = "Undo",
                    ["F5"]  = "Start Slideshow",
                    ["F7"]  = "Spell Check",
                    ["F12"] = "Save As",
                    ["Ctrl + Shift + G"] = "Ungroup Objects",
                    ["Alt + F4"]        = "Exit",
                },
                ["OUTLOOK"] = new()
                {
                    ["Ctrl + 1"]         = "Mail",
                    ["Ctrl + 2"]         = "Calendar",
                    ["Ctrl + 3"]         = "Contacts",
                    ["Ctrl + 4"]         = "Tasks",
                    ["Ctrl + C"]         = "Copy",
                    ["Ctrl + F"]         = "Forward",
                    ["Ctrl + K"]         = "Check Names",
                    ["Ctrl + M"]         = "Check Mail",
                    ["Ctrl + N"]         = "New Mail",
                    ["Ctrl + P"]         = "Print",
                    ["Ctrl + Q"]         = "Mark as Read",
                    ["Ctrl + R"]         = "Reply",
                    ["Ctrl + S"]         = "Save Draft",
                    ["Ctrl + Shift + A"] = "New Appointment",
                    ["Ctrl + Shift + C"] = "New Contact",
                    ["Ctrl + Shift + E"] = "New Folder",
                    ["Ctrl + Shift + K"] = "New Task",
                    ["Ctrl + Shift + M"] = "New Message",
                    ["Ctrl + Shift + R"] = "Reply All",
                    ["F5"]               = "Check Mail",
                    ["F9"]               = "Send & Receive All",
                    ["Alt + F4"]         = "Exit",
                },
                ["CODE"] = new()
                {
                    ["Ctrl + A"]         = "Select All",
                    ["Ctrl + B"]         = "Toggle Sidebar",
                    ["Ctrl + C"]         = "Copy",
                    ["Ctrl + D"]         = "Select Next Occurrence",
                    ["Ctrl + F"]         = "Find",
                    ["Ctrl + G"]         = "Go to Line",
                    ["Ctrl + H"]         = "Find & Replace",
                    ["Ctrl + J"]         = "Toggle Panel",
                    ["Ctrl + L"]         = "Select Line",
                    ["Ctrl + N"]         = "New File",
                    ["Ctrl + O"]         = "Open File",
                    ["Ctrl + P"]         = "Quick Open",
                    ["Ctrl + R"]         = "Open Recent",
                    ["Ctrl + S"]         = "Save",
                    ["Ctrl + V"]         = "Paste",
                    ["Ctrl + W"]         = "Close Tab",
                    ["Ctrl + X"]         = "Cut",
                    ["Ctrl + Y"]         = "Redo",
                    ["Ctrl + Z"]         = "Undo",
                    ["F1"]               = "Command Palette",
                    ["F2"]               = "Rename Symbol",
                    ["F5"]               = "Start Debugging",
                    ["F8"]               = "Next Error",
                    ["F11"]              = "Full Screen",
                    ["F12"]              = "Go to Definition",
                    ["Ctrl + F5"]        = "Run Without Debugging",
                    ["Ctrl + Shift + B"] = "Build",
                    ["Ctrl + Shift + D"] = "Debug View",
                    ["Ctrl + Shift + E"] = "Explorer View",
                    ["Ctrl + Shift + F"] = "Search",
                    ["Ctrl + Shift + G"] = "Source Control",
                    ["Ctrl + Shift + K"] = "Delete Line",
                    ["Ctrl + Shift + L"] = "Select All Occurrences",
                    ["Ctrl + Shift + P"] = "Command Palette",
                    ["Ctrl + Shift + T"] = "Reopen Closed Tab",
                    ["Ctrl + Shift + X"] = "Extensions View",
                    ["Ctrl + Shift + Z"] = "Redo",
                    ["Alt + F4"]         = "Exit",
                    ["Alt + Shift + F"]  = "Format Document",
                },
                ["CODINATOR"] = new()
                {
                    ["Ctrl + C"]         = "Copy step",
                    ["Ctrl + D"]         = "Duplicate step",
                    ["Ctrl + H"]         = "Highlight selected code",
                    ["Ctrl + V"]         = "Paste step or code",
                    ["Ctrl + Y"]         = "Redo",
                    ["Ctrl + Z"]         = "Undo",
                    ["Ctrl + Alt + H"]   = "Add highlight to selected code",
                    ["Ctrl + Shift + H"] = "Clear code highlight",
                    ["Ctrl + ↑"]         = "Previous step",
                    ["Ctrl + ↓"]         = "Next step",
                },
                ["CHROME"] = new()
                {
                    ["Ctrl + 1"]         = "Switch to Tab 1",
                    ["Ctrl + 2"]         = "Switch to Tab 2",
                    ["Ctrl + 3"]         = "Switch to Tab 3",
                    ["Ctrl + 4"]         = "Switch to Tab 4",
                    ["Ctrl + 5"]         = "Switch to Tab 5",
                    ["Ctrl + 6"]         = "Switch to Tab 6",
                    ["Ctrl + 7"]         = "Switch to Tab 7",
                    ["Ctrl + 8"]         = "Switch to Tab 8",
                    ["Ctrl + 9"]         = "Switch to Last Tab",
                    ["Ctrl + A"]         = "Select All",
                    ["Ctrl + C"]         = "Copy",
                    ["Ctrl + D"]         = "Bookmark Page",
                    ["Ctrl + F"]         = "Find",
                    ["Ctrl + G"]         = "Find Next",
                    ["Ctrl + H"]         = "History",
                    ["Ctrl + J"]         = "Downloads",
                    ["Ctrl + K"]         = "Search Bar",
                    ["Ctrl + L"]         = "Address Bar",
                    ["Ctrl + N"]         = "New Window",
                    ["Ctrl + P"]         = "Print",
                    ["Ctrl + R"]         = "Reload",
                    ["Ctrl + S"]         = "Save Page",
                    ["Ctrl + T"]         = "New Tab",
                    ["Ctrl + U"]         = "View Source",
                    ["Ctrl + V"]         = "Paste",
                    ["Ctrl + W"]         = "Close Tab",
                    ["Ctrl + X"]         = "Cut",
                    ["Ctrl + Y"]         = "Redo",
                    ["Ctrl + Z"]         = "Undo",
                    ["F5"]               = "Reload",
                    ["F6"]               = "Address Bar",
                    ["F11"]              = "Full Screen",
                    ["F12"]              = "Developer Tools",
                    ["Ctrl + F5"]        = "Hard Reload",
                    ["Ctrl + Shift + B"] = "Toggle Bookmarks Bar",
                    ["Ctrl + Shift + D"] = "Bookmark All Tabs",
                    ["Ctrl + Shift + I"] = "Developer Tools",
                    ["Ctrl + Shift + J"] = "JavaScript Console",
                    ["Ctrl + Shift + N"] = "Incognito Window",
                    ["Ctrl + Shift + T"] = "Reopen Closed Tab",
                    ["Alt + F4"]         = "Exit",
                    ["Alt + ←"]          = "Back",
                    ["Alt + →"]          = "Forward",
                },
                ["MSEDGE"] = new()
                {
                    ["Ctrl + 1"]         = "Switch to Tab 1",
                    ["Ctrl + 2"]         = "Switch to Tab 2",
                    ["Ctrl + 3"]         = "Switch to Tab 3",
                    ["Ctrl + 4"]         = "Switch to Tab 4",
                    ["Ctrl + 5"]         = "Switch to Tab 5",
                    ["Ctrl + 6"]         = "Switch to Tab 6",
                    ["Ctrl + 7"]         = "Switch to Tab 7",
                    ["Ctrl + 8"]         = "Switch to Tab 8",
                    ["Ctrl + 9"]         = "Switch to Last Tab",
                    ["Ctrl + D"]         = "Bookmark Page",
                    ["Ctrl + F"]         = "Find",
                    ["Ctrl + H"]         = "History",
                    ["Ctrl + J"]         = "Downloads",
                    ["Ctrl + K"]         = "Duplicate Tab",
                    ["Ctrl + L"]         = "Address Bar",
                    ["Ctrl + N"]         = "New Window",
                    ["Ctrl + P"]         = "Print",
                    ["Ctrl + R"]         = "Reload",
                    ["Ctrl + S"]         = "Save Page",
                    ["Ctrl + T"]         = "New Tab",
                    ["Ctrl + W"]         = "Close Tab",
                    ["F5"]               = "Reload",
                    ["F12"]              = "Developer Tools",
                    ["Ctrl + Shift + B"] = "Toggle Favorites Bar",
                    ["Ctrl + Shift + I"] = "Developer Tools",
                    ["Ctrl + Shift + N"] = "InPrivate Window",
                    ["Ctrl + Shift + T"] = "Reopen Closed Tab",
                    ["Alt + F4"]         = "Exit",
                    ["Alt + ←"]          = "Back",
                    ["Alt + →"]          = "Forward",
                },
                ["FIREFOX"] = new()
                {
                    ["Ctrl + D"]         = "Bookmark Page",
                    ["Ctrl + F"]         = "Find",
                    ["Ctrl + H"]         = "History",
                    ["Ctrl + J"]         = "Downloads",
                    ["Ctrl + K"]         = "Search Bar",
                    ["Ctrl + L"]         = "Address Bar",
                    ["Ctrl + N"]         = "New Window",
                    ["Ctrl + P"]         = "Print",
                    ["Ctrl + R"]         = "Reload",
                    ["Ctrl + S"]         = "Save Page",
                    ["Ctrl + T"]         = "New Tab",
                    ["Ctrl + U"]         = "View Source",
                    ["Ctrl + W"]         = "Close Tab",
                    ["F5"]               = "Reload",
                    ["F6"]               = "Address Bar",
                    ["F12"]              = "Developer Tools",
                    ["Ctrl + Shift + B"] = "Toggle Bookmarks Bar",
                    ["Ctrl + Shift + I"] = "Developer Tools",
                    ["Ctrl + Shift + N"] = "Private Window",
                    ["Ctrl + Shift + T"] = "Reopen Closed Tab",
                    ["Alt + F4"]         = "Exit",
                    ["Alt + ←"]          = "Back",
                    ["Alt + →"]          = "Forward",
                },
                ["EXPLORER"] = new()
                {
                    ["Ctrl + A"]         = "Select All",
                    ["Ctrl + C"]         = "Copy",
                    ["Ctrl + E"]         = "Search",
                    ["Ctrl + F"]         = "Search",
                    ["Ctrl + N"]         = "New Window",
                    ["Ctrl + V"]         = "Paste",
                    ["Ctrl + W"]         = "Close Window",
                    ["Ctrl + X"]         = "Cut",
                    ["Ctrl + Y"]         = "Redo",
                    ["Ctrl + Z"]         = "Undo",
                    ["F1"]               = "Help",
                    ["F2"]               = "Rename",
                    ["F3"]               = "Search",
                    ["F4"]               = "Address Bar",
                    ["F5"]               = "Refresh",
                    ["F6"]               = "Next Pane",
                    ["F11"]              = "Full Screen",
                    ["Alt + D"]          = "Address Bar",
                    ["Alt + Enter"]      = "Properties",
                    ["Alt + F4"]         = "Close Window",
                    ["Alt + ←"]          = "Back",
                    ["Alt + →"]          = "Forward",
                    ["Alt + ↑"]          = "Go Up",
                    ["Ctrl + Shift + N"] = "New Folder",
                },
                ["NOTEPAD"] = new()
                {
                    ["Ctrl + A"]         = "Select All",
                    ["Ctrl + C"]         = "Copy",
                    ["Ctrl + F"]         = "Find",
                    ["Ctrl + G"]         = "Go To Line",
                    ["Ctrl + H"]         = "Find & Replace",
                    ["Ctrl + N"]         = "New",
                    ["Ctrl + O"]         = "Open",
                    ["Ctrl + P"]         = "Print",
                    ["Ctrl + S"]         = "Save",
                    ["Ctrl + V"]         = "Paste",
                    ["Ctrl + W"]         = "Close",
                    ["Ctrl + X"]         = "Cut",
                    ["Ctrl + Y"]         = "Redo",
                    ["Ctrl + Z"]         = "Undo",
                    ["F5"]               = "Time/Date",
                    ["Alt + F4"]         = "Exit",
                    ["Ctrl + Shift + S"] = "Save As",
                },
            }
        };
    }
}
