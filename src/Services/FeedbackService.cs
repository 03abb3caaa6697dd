/*
 * Posts user feedback to a web service as a multipart form with a bearer key and reports the
 * outcome as a FeedbackSendResult, a success flag plus a message for the user. The service base
 * URL and the key are resolved once when the object is built, from environment variables or
 * assembly metadata, and nothing is sent without a key. SendAsync first validates the optional
 * screenshot. It then assembles the form fields, including an installation id kept in a file under
 * local application data, and finally takes the user-facing text from the service's JSON reply
 * when there is one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;

namespace Keyboardinator.Services;

public sealed class FeedbackService
{
    public const string FeedbackApiKeyEnvironmentVariable = "KEYBOARDINATOR_FEEDBACK_API_KEY";
    public const string FeedbackServiceUrlEnvironmentVariable = "KEYBOARDINATOR_FEEDBACK_SERVICE_URL";

    private const string FeedbackApiKeyMetadataKey = "KeyboardinatorFeedbackApiKey";
    /// <summary>
    /// 5 × 1024 × 1024 = 5,242,880 bytes; a file of exactly that size passes because the check is
    /// strictly greater-than.
    /// </summary>
    private const long MaxScreenshotBytes = 5 * 1024 * 1024;
    private const string DefaultDevelopmentServiceBaseUrl = "http://localhost:5173";
    private const string DefaultProductionServiceBaseUrl = "https://apps.example";

    /// <summary>
    /// Both values are resolved once in the constructor, so environment changes made later are not
    /// seen by this instance.
    /// </summary>
    private readonly string _serviceBaseUrl;
    private readonly string _apiKey;

    public FeedbackService()
    {
        _serviceBaseUrl = ResolveServiceBaseUrl();
        _apiKey = ResolveApiKey();
    }

    /// <summary>
    /// Mirrors the first check in SendAsync: false means every send returns the not-configured
    /// result.
    /// </summary>
    public bool CanSendFeedback => !string.IsNullOrWhiteSpace(_apiKey);

    public async Task<FeedbackSendResult> SendAsync(FeedbackRequest request)
    {
        if (string.IsNullOrWhiteSpace(_apiKey))
        {
            return new FeedbackSendResult(false, "Feedback is not configured in this build.");
        }

        // A null or empty ScreenshotPath means no attachment; a given path must exist and fit the
        // size limit before any request is built.
        if (!string.IsNullOrEmpty(request.ScreenshotPath))
        {
            var screenshotInfo = new FileInfo(request.ScreenshotPath);
            if (!screenshotInfo.Exists)
            {
                return new FeedbackSendResult(false, "The screenshot file could not be found.");
            }
            if (screenshotInfo.Length > MaxScreenshotBytes)
            {
                return new FeedbackSendResult(false, "Screenshot must be 5 MB or smaller.");
            }
        }

        using var client = new HttpClient();
        // A null Email is sent as an empty field, and the installation id field is empty when the
        // id file could not be read or written.
        using var content = new MultipartFormDataContent
        {
            { new StringContent("Keyboardinator"), "appName" },
            { new StringContent(AppUpdateService.DisplayVersion), "appVersion" },
            { new StringContent(request.FeedbackType), "feedbackType" },
            { new StringContent(request.Message), "message" },
            { new StringContent(request.Email ?? ""), "email" },
            { new StringContent(GetInstallationId()), "installationId" },
            { new StringContent(GetPlatformDescription()), "platform" }
        };

        if (!string.IsNullOrEmpty(request.ScreenshotPath))
        {
            // The whole file is read into memory, bounded by the size check; an I/O error here
            // happens outside the try below and reaches the caller.
            var bytes = await File.ReadAllBytesAsync(request.ScreenshotPath);
            var fileContent = new ByteArrayContent(bytes);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(GetContentType(request.ScreenshotPath));
            content.Add(fileContent, "screenshot", Path.GetFileName(request.ScreenshotPath));
        }

        // ResolveServiceBaseUrl strips trailing slashes from a configured URL, so appending the
        // path leaves a single slash.
        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, _serviceBaseUrl + "/api/feedback")
        {
            Content = content
        };
        httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _apiKey);

        try
        {
            // The body is read before the status is checked, so the service's own text can be
            // shown for both success and failure.
            using var response = await client.SendAsync(httpRequest);
            var responseMessage = await ReadResponseMessageAsync(response);

            if (response.IsSuccessStatusCode)
            {
                return new FeedbackSendResult(true, string.IsNullOrWhiteSpace(responseMessage) ? "Feedback sent." : responseMessage);
            }

            // HTTP 429 always gets the fixed too-often message, whatever the body says; other
            // failures use the service message or a generic one.
            return response.StatusCode == HttpStatusCode.TooManyRequests
                ? new FeedbackSendResult(false, "Feedback is being sent too often. Try again later.")
                : new FeedbackSendResult(false, string.IsNullOrWhiteSpace(responseMessage) ? "Feedback could not be sent." : responseMessage);
        }
        catch (HttpRequestException)
        {
            // Only HttpRequestException becomes a result; other exceptions, such as a cancellation
            // on timeout, propagate to the caller.
            return new FeedbackSendResult(false, "Feedback could not be sent. Check your connection and try again.");
        }
    }

    /// <summary>
    /// Prefers a string message property, then a string detail property. A body that is not JSON, a
    /// root that is not an object, or properties of another type all yield an empty string.
    /// </summary>
    private static async Task<string> ReadResponseMessageAsync(HttpResponseMessage response)
    {
        try
        {
            await using var stream = await response.Content.ReadAsStreamAsync();
            using var json = await JsonDocument.ParseAsync(stream);
            if (json.RootElement.TryGetProperty("message", out var message) && message.ValueKind == JsonValueKind.String)
            {
                return message.GetString() ?? "";
            }

            if (json.RootElement.TryGetProperty("detail", out var detail) && detail.ValueKind == JsonValueKind.String)
            {
                return detail.GetString() ?? "";
            }
        }
        catch
        {
            // Keep the generic result message when the service is unavailable.
        }

        return "";
    }

    private static string ResolveServiceBaseUrl()
    {
        var configuredUrl = Environment.GetEnvironmentVariable(FeedbackServiceUrlEnvironmentVariable);
        if (!string.IsNullOrWhiteSpace(configuredUrl))
        {
            return configuredUrl.TrimEnd('/');
        }

        return DefaultProductionServiceBaseUrl;
    }

    /// <summary>
    /// Reads the environment variable, then assembly metadata; a missing or blank value gives an
    /// empty key, which turns sending off.
    /// </summary>
    private static string ResolveApiKey()
    {
        var environmentValue = Environment.GetEnvironmentVariable(FeedbackApiKeyEnvironmentVariable);
        if (!string.IsNullOrWhiteSpace(environmentValue))
        {
            return environmentValue;
        }

        var metadataValue = Assembly
            .GetExecutingAssembly()
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attribute => attribute.Key == FeedbackApiKeyMetadataKey)
            ?.Value;

        return string.IsNullOrWhiteSpace(metadataValue) ? "" : metadataValue;
    }

    /// <summary>
    /// Reuses the GUID in installation.id under the app's local application data folder when it
    /// parses. Otherwise it writes a new one in N format (32 hex digits, no hyphens) over the old
    /// content. Any file system exception gives an empty id instead of failing the send.
    /// </summary>
    private static string GetInstallationId()
    {
        try
        {
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Keyboardinator");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "installation.id");

            if (File.Exists(path))
            {
                var existing = File.ReadAllText(path).Trim();
                if (Guid.TryParse(existing, out _))
                {
                    return existing;
                }
            }

            var created = Guid.NewGuid().ToString("N");
            File.WriteAllText(path, created);
            return created;
        }
        catch
        {
            return "";
        }
    }

    private static string GetPlatformDescription()
    {
        // Joins the OS description and the process architecture with '; '.
        return $"{RuntimeInformation.OSDescription}; {RuntimeInformation.ProcessArchitecture}";
    }

    private static string GetContentType(string path)
    {
        // The extension match ignores case; anything other than .jpg, .jpeg or .webp, including
        // .gif or no extension, is labelled image/png.
        var extension = Path.GetExtension(path);
        if (string.Equals(extension, ".jpg", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(extension, ".jpeg", StringComparison.OrdinalIgnoreCase))
        {
            return "image/jpeg";
        }

        if (string.Equals(extension, ".webp", StringComparison.OrdinalIgnoreCase))
        {
            return "image/webp";
        }

        return "image/png";
    }
}

/// <summary>
/// A null or empty ScreenshotPath sends the feedback without an attachment.
/// </summary>
public sealed record FeedbackRequest(
    string FeedbackType,
    string Message,
    string Email,
    string ScreenshotPath);

/// <summary>
/// IsSent is true only for a 2xx response, and Message is always text meant for the user.
/// </summary>
public sealed record FeedbackSendResult(
    bool IsSent,
    string Message);
