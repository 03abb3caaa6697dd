/*
 * Resolves update settings and text: the running version string, the update feed URL and the
 * release-notes page URL. Each URL is read from an environment variable first, then from an
 * assembly metadata attribute, then from a built-in default. Release-notes HTML is also reduced to
 * a short plain-text bullet list. The runner passes the result of GetUpdateUrl into
 * GetReleaseNotesUrl, so a derived notes page comes from the same feed.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Keyboardinator.Services;

public static class AppUpdateService
{
    public const string DefaultUpdateUrl =
        "https://apps.example/releases/keyboardinator/win";

    public const string DefaultReleaseNotesUrl =
        "https://apps.example/release-notes/keyboardinator";

    private const string UpdateUrlEnvironmentVariable = "KEYBOARDINATOR_UPDATE_URL";
    private const string UpdateUrlMetadataKey = "KeyboardinatorUpdateUrl";
    private const string ReleaseNotesUrlEnvironmentVariable = "KEYBOARDINATOR_RELEASE_NOTES_URL";
    private const string ReleaseNotesUrlMetadataKey = "KeyboardinatorReleaseNotesUrl";

    /// <summary>
    /// Uses the informational version with any build metadata after '+' cut off, so 1.4.2+abc123
    /// becomes 1.4.2. It falls back to the assembly version, then to Unknown.
    /// </summary>
    public static string DisplayVersion
    {
        get
        {
            var assembly = Assembly.GetExecutingAssembly();
            var informationalVersion = assembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion;

            if (!string.IsNullOrWhiteSpace(informationalVersion))
            {
                var metadataIndex = informationalVersion.IndexOf('+');
                if (metadataIndex >= 0)
                {
                    informationalVersion = informationalVersion[..metadataIndex];
                }
            }

            if (string.IsNullOrWhiteSpace(informationalVersion))
            {
                informationalVersion = assembly.GetName().Version?.ToString();
            }

            return string.IsNullOrWhiteSpace(informationalVersion)
                ? "Unknown"
                : informationalVersion;
        }
    }

    /// <summary>
    /// A whitespace-only environment value is skipped, and the default is used only when no
    /// metadata attribute with this key exists.
    /// </summary>
    public static string GetUpdateUrl()
    {
        var environmentValue = Environment.GetEnvironmentVariable(UpdateUrlEnvironmentVariable);
        if (!string.IsNullOrWhiteSpace(environmentValue))
        {
            return environmentValue;
        }

        var metadataValue = Assembly
            .GetExecutingAssembly()
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attribute => attribute.Key == UpdateUrlMetadataKey)
            ?.Value;

        return metadataValue ?? DefaultUpdateUrl;
    }

    /// <summary>
    /// Unlike the update URL, a blank metadata value falls through to derivation here.
    /// </summary>
    public static string GetReleaseNotesUrl(string? updateUrl = null)
    {
        var environmentValue = Environment.GetEnvironmentVariable(ReleaseNotesUrlEnvironmentVariable);
        if (!string.IsNullOrWhiteSpace(environmentValue))
        {
            return environmentValue;
        }

        var metadataValue = Assembly
            .GetExecutingAssembly()
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attribute => attribute.Key == ReleaseNotesUrlMetadataKey)
            ?.Value;

        if (!string.IsNullOrWhiteSpace(metadataValue))
        {
            return metadataValue;
        }

        // With no explicit page, the URL is derived from the feed URL: scheme, host and port are
        // kept, the path is replaced with the fixed release-notes path, and query and fragment are
        // dropped. A feed value that is not an absolute URI yields the default page.
        updateUrl ??= GetUpdateUrl();
        if (Uri.TryCreate(updateUrl, UriKind.Absolute, out var baseUri))
        {
            return new UriBuilder(baseUri)
            {
                Path = "/release-notes/keyboardinator",
                Query = "",
                Fragment = ""
            }.Uri.ToString().TrimEnd('/');
        }

        return DefaultReleaseNotesUrl;
    }

    public static string BuildReleaseNotesSummary(string? releaseNotesHtml)
    {
        if (string.IsNullOrWhiteSpace(releaseNotesHtml))
        {
            return "";
        }

        // Line endings are normalised to \n first, so the later split sees a single separator.
        var text = releaseNotesHtml
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Replace("\r", "\n", StringComparison.Ordinal);

        // Closing list-item, paragraph and heading tags, and any br tag, become line breaks. All
        // remaining tags are then stripped with a lazy match, and entities are decoded.
        text = Regex.Replace(text, "</(li|p|h\\d)>", "\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, "<.*?>", "", RegexOptions.Singleline);
        text = WebUtility.HtmlDecode(text);

        // Each line is trimmed and its inner whitespace collapsed. Blank lines and lines starting
        // with the app name and a space are dropped, and at most three lines remain, each prefixed
        // with '- '. For <li>Faster &amp; smaller</li><li>Fix</li> the result is '- Faster &
        // smaller' and '- Fix' on separate lines.
        var lines = text
            .Split('\n')
            .Select(line => Regex.Replace(line.Trim(), "\\s+", " "))
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Where(line => !line.StartsWith("Keyboardinator ", StringComparison.OrdinalIgnoreCase))
            .Take(3)
            .Select(line => $"- {line}")
            .ToArray();

        return string.Join(Environment.NewLine, lines);
    }
}
