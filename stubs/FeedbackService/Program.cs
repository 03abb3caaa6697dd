/*
 * A stand-in for the feedback service that Keyboardinator's Send feedback posts to; the real
 * service can't be had here. It takes the same request, POST /api/feedback with a multipart form
 * and "Authorization: Bearer <key>", and keeps each accepted submission in a folder: its fields as
 * JSON and the screenshot, if any, beside them.
 *
 *   dotnet run --project stubs/FeedbackService -- --key KEY [--folder DIR] [--urls URL]
 *
 * The key may come from KEYBOARDINATOR_FEEDBACK_API_KEY instead of --key. It listens on
 * http://localhost:5173 unless --urls names another address.
 */
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://localhost:5173");
}

var app = builder.Build();
var apiKey = app.Configuration["key"] ?? Environment.GetEnvironmentVariable("KEYBOARDINATOR_FEEDBACK_API_KEY");
if (string.IsNullOrWhiteSpace(apiKey))
{
    Console.Error.WriteLine("No key: pass --key KEY or set KEYBOARDINATOR_FEEDBACK_API_KEY.");
    return 1;
}

var folder = Path.GetFullPath(app.Configuration["folder"] ?? "feedback-received");
Directory.CreateDirectory(folder);
Console.WriteLine($"Keeping feedback in {folder}");

app.MapPost("/api/feedback", async (HttpRequest request) =>
{
    if (request.Headers.Authorization.ToString() != $"Bearer {apiKey}")
    {
        return Results.Json(new { detail = "A valid API key is required." }, statusCode: StatusCodes.Status401Unauthorized);
    }

    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    if (form is null || string.IsNullOrWhiteSpace(form["message"]))
    {
        return Results.Json(new { detail = "A message is required." }, statusCode: StatusCodes.Status400BadRequest);
    }

    var id = $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}";
    var fields = form.ToDictionary(field => field.Key, field => field.Value.ToString());
    if (form.Files.GetFile("screenshot") is { } screenshot)
    {
        var screenshotName = id + Path.GetExtension(screenshot.FileName);
        await using var stream = File.Create(Path.Combine(folder, screenshotName));
        await screenshot.CopyToAsync(stream);
        fields["screenshot"] = screenshotName;
    }

    var jsonPath = Path.Combine(folder, id + ".json");
    await File.WriteAllTextAsync(jsonPath, JsonSerializer.Serialize(fields, new JsonSerializerOptions { WriteIndented = true }));
    var stored = fields.ContainsKey("screenshot") ? $"{id}.json and its screenshot" : $"{id}.json";
    return Results.Ok(new { message = $"Feedback stored as {stored} in {folder}." });
});

app.Run();
return 0;
