using System.Windows.Input;

namespace Keyboardinator;

/// <summary>
/// Turns a key and its modifiers into the combo spelling that shortcuts.json uses, such as
/// "Ctrl + Shift + L" or "Alt + ←", and reads such a combo back.
/// </summary>
internal static class HotkeyParser
{
    private const string Separator = " + ";

    private static readonly (ModifierKeys Modifier, string Name)[] ModifierNames =
    {
        (ModifierKeys.Control, "Ctrl"),
        (ModifierKeys.Alt, "Alt"),
        (ModifierKeys.Shift, "Shift"),
        (ModifierKeys.Windows, "Win"),
    };

    private static readonly Dictionary<Key, string> KeyNames = new()
    {
        [Key.Enter] = "Enter",
        [Key.Left] = "←",
        [Key.Right] = "→",
        [Key.Up] = "↑",
        [Key.Down] = "↓",
    };

    public static bool IsModifierKey(Key key) => key is
        Key.LeftCtrl or Key.RightCtrl or
        Key.LeftAlt or Key.RightAlt or
        Key.LeftShift or Key.RightShift or
        Key.LWin or Key.RWin;

    public static string Format(Key key, ModifierKeys modifiers)
    {
        var parts = ModifierNames
            .Where(m => modifiers.HasFlag(m.Modifier))
            .Select(m => m.Name)
            .Append(FormatKey(key));
        return string.Join(Separator, parts);
    }

    /// <summary>Reads a combo written by Format; an empty or unreadable one gives false.</summary>
    public static bool TryParse(string? combo, out Key key, out ModifierKeys modifiers)
    {
        key = Key.None;
        modifiers = ModifierKeys.None;
        if (string.IsNullOrWhiteSpace(combo))
        {
            return false;
        }

        var parts = combo.Split(Separator);
        foreach (var part in parts[..^1])
        {
            var match = ModifierNames.FirstOrDefault(m => m.Name == part);
            if (match.Name is null)
            {
                return false;
            }

            modifiers |= match.Modifier;
        }

        key = ParseKey(parts[^1]);
        return key != Key.None && !IsModifierKey(key);
    }

    private static string FormatKey(Key key)
    {
        if (KeyNames.TryGetValue(key, out var name))
        {
            return name;
        }

        return key is >= Key.D0 and <= Key.D9
            ? ((char)('0' + (key - Key.D0))).ToString()
            : key.ToString();
    }

    private static Key ParseKey(string name)
    {
        foreach (var (key, keyName) in KeyNames)
        {
            if (keyName == name)
            {
                return key;
            }
        }

        if (name.Length == 1 && char.IsAsciiDigit(name[0]))
        {
            return Key.D0 + (name[0] - '0');
        }

        return Enum.TryParse<Key>(name, out var parsed) ? parsed : Key.None;
    }
}
