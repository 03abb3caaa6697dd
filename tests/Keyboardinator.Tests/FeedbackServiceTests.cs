using System.Net;
using System.Net.Sockets;
using System.Text;
using Keyboardinator.Services;
using Xunit;

namespace Keyboardinator.Tests;

public sealed class FeedbackServiceTests : IDisposable
{
    private readonly string? _savedUrl = Environment.GetEnvironmentVariable(FeedbackService.FeedbackServiceUrlEnvironmentVariable);
    private readonly string? _savedKey = Environment.GetEnvironmentVariable(FeedbackService.FeedbackApiKeyEnvironmentVariable);
    private readonly HttpListener _listener = new();
    private readonly List<(string Request, string Body)> _received = new();
    private readonly List<string> _tempFiles = new();
    private HttpStatusCode _replyStatus = HttpStatusCode.OK;
    private string _replyBody = "";

    public FeedbackServiceTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = ServeAsync();
        Environment.SetEnvironmentVariable(FeedbackService.FeedbackServiceUrlEnvironmentVariable, $"http://127.0.0.1:{port}/");
        Environment.SetEnvironmentVariable(FeedbackService.FeedbackApiKeyEnvironmentVariable, "test-key");
    }

    public void Dispose()
    {
        _listener.Close();
        _tempFiles.ForEach(File.Delete);
        Environment.SetEnvironmentVariable(FeedbackService.FeedbackServiceUrlEnvironmentVariable, _savedUrl);
        Environment.SetEnvironmentVariable(FeedbackService.FeedbackApiKeyEnvironmentVariable, _savedKey);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                var body = await reader.ReadToEndAsync();
                lock (_received)
                {
                    _received.Add(($"{context.Request.HttpMethod} {context.Request.Url!.AbsolutePath} {context.Request.Headers["Authorization"]}", body));
                }
            }

            context.Response.StatusCode = (int)_replyStatus;
            var reply = Encoding.UTF8.GetBytes(_replyBody);
            await context.Response.OutputStream.WriteAsync(reply);
            context.Response.Close();
        }
    }

    private string TempFile(string name, long length)
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
        _tempFiles.Add(path);
        using var stream = File.Create(path);
        stream.SetLength(length);
        return path;
    }

    [Fact]
    public async Task SendAsync_PostsTheFormWithTheKey_AndReturnsTheServiceMessage()
    {
        _replyBody = """{ "message": "Thanks, stored." }""";
        var screenshot = TempFile("shot.jpg", 16);

        var result = await new FeedbackService().SendAsync(
            new FeedbackRequest("thumbs-down", "The overlay flickers", "me@example.test", screenshot));

        Assert.True(result.IsSent);
        Assert.Equal("Thanks, stored.", result.Message);
        var (request, body) = Assert.Single(_received);
        Assert.Equal("POST /api/feedback Bearer test-key", request);
        foreach (var (field, value) in new[]
                 {
                     ("appName", "Keyboardinator"), ("feedbackType", "thumbs-down"),
                     ("message", "The overlay flickers"), ("email", "me@example.test")
                 })
        {
            Assert.Matches($"name={field}\\r\\n(.+\\r\\n)*\\r\\n{value}\\r\\n", body);
        }

        Assert.Matches("name=installationId\\r\\n(.+\\r\\n)*\\r\\n[0-9a-f]{32}\\r\\n", body);
        Assert.Contains("name=platform", body);
        Assert.Matches("Content-Type: image/jpeg\\r\\nContent-Disposition: form-data; name=screenshot; filename=\\S*shot\\.jpg", body);
    }

    [Theory]
    [InlineData(HttpStatusCode.TooManyRequests, """{ "detail": "Slow down" }""", "Feedback is being sent too often. Try again later.")]
    [InlineData(HttpStatusCode.BadRequest, """{ "detail": "A message is required." }""", "A message is required.")]
    [InlineData(HttpStatusCode.InternalServerError, "<html>Server error</html>", "Feedback could not be sent.")]
    public async Task SendAsync_WhenTheServiceRefuses_ReturnsTheMatchingText(HttpStatusCode status, string reply, string expected)
    {
        _replyStatus = status;
        _replyBody = reply;

        var result = await new FeedbackService().SendAsync(new FeedbackRequest("thumbs-up", "Hi", "", ""));

        Assert.False(result.IsSent);
        Assert.Equal(expected, result.Message);
        Assert.Single(_received);
    }

    [Fact]
    public async Task SendAsync_WithNoKey_SendsNothing()
    {
        Environment.SetEnvironmentVariable(FeedbackService.FeedbackApiKeyEnvironmentVariable, " ");

        var service = new FeedbackService();
        var result = await service.SendAsync(new FeedbackRequest("thumbs-up", "Hi", "", ""));

        Assert.False(service.CanSendFeedback);
        Assert.False(result.IsSent);
        Assert.Equal("Feedback is not configured in this build.", result.Message);
        Assert.Empty(_received);
    }

    [Theory]
    [InlineData(-1, "The screenshot file could not be found.")]
    [InlineData(5 * 1024 * 1024 + 1, "Screenshot must be 5 MB or smaller.")]
    public async Task SendAsync_RefusesAMissingOrTooLargeScreenshotBeforeAnyRequest(long length, string expected)
    {
        var path = length < 0 ? Path.Combine(Path.GetTempPath(), "no-such-shot.png") : TempFile("big.png", length);

        var result = await new FeedbackService().SendAsync(new FeedbackRequest("thumbs-up", "Hi", "", path));

        Assert.False(result.IsSent);
        Assert.Equal(expected, result.Message);
        Assert.Empty(_received);
    }
}
