// Stand-in for Thronedream's server (the real one is not rebuilt). A plain local HTTP server on 127.0.0.1 that answers
// what the client calls: the status document, sign-in (a token for one local user; Google's sign-in is not rebuilt),
// credits and estimated costs, the generate-/enrich- operations (plain content made from each request, with image URLs
// that it serves as blank images), and billing, which stays unpaid: a checkout address that adds nothing, and every
// promo code refused. Credits start at 0; only a test's own call to /test/credits sets them, and /test/status the
// status document (server availability, minimum client version, messages, news). /test/fail-next with
// {"Status":503,"Count":3} answers the next Count generate-/enrich- operations with that status, charging nothing.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Thronedream.EnrichmentServer;

public static class Program
{
    public static void Main(string[] args)
    {
        var app = Build(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        app.Run();
    }

    // The port and paths are those of the client's appsettings.json (AppSettings:ApiBaseUrl, StatusUrl).
    public static WebApplication Build(string appSettingsPath)
    {
        var settings = JsonNode.Parse(File.ReadAllText(appSettingsPath))["AppSettings"];
        var apiBase = new Uri((string)settings["ApiBaseUrl"]);
        var statusUrl = new Uri((string)settings["StatusUrl"]);
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{apiBase.Port}");
        var app = builder.Build();
        var server = new ServerState($"http://{apiBase.Host}:{apiBase.Port}");

        app.MapGet(statusUrl.AbsolutePath, () => Results.Text(server.Status.ToJsonString(), "application/json"));
        app.MapGet("/images/{name}", (string name) => Results.Bytes(BlankImage.Png, "image/png"));
        app.MapGet("/checkout/{pack}", (string pack) => Results.Text("Checkout is not available here: nothing was paid and no credits were added."));
        app.MapPost("/test/credits", async (HttpRequest request) => { server.Credits = (int)JsonNode.Parse(await ReadBody(request)); return Results.Ok(); });
        app.MapPost("/test/status", async (HttpRequest request) => { server.Status = JsonNode.Parse(await ReadBody(request)); return Results.Ok(); });
        app.MapPost("/test/fail-next", async (HttpRequest request) =>
        {
            var fail = JsonNode.Parse(await ReadBody(request));
            (server.FailStatus, server.FailCount) = ((int)fail["Status"], (int)fail["Count"]);
            return Results.Ok();
        });

        var api = apiBase.AbsolutePath;
        app.MapPost(api + "sign-in", () => Json(new JsonObject { ["Token"] = server.Token }));
        app.MapPost(api + "{operation}", async (string operation, HttpRequest request) =>
        {
            if (request.Headers.Authorization.ToString() != "Bearer " + server.Token)
                return Results.Unauthorized();
            var body = JsonNode.Parse(await ReadBody(request) is { Length: > 0 } text ? text : "null");
            switch (operation)
            {
                case "get-available-credits":
                    return Json(new JsonObject { ["AvailableCredits"] = server.Credits });
                case "get-estimated-costs":
                    return Json(Content.EstimatedCosts());
                case "get-top-up-checkout-session":
                    return Json(JsonValue.Create($"{server.BaseUrl}/checkout/{(int)body}"));
                case "redeem-promo-code":
                    return Results.BadRequest();
            }
            if (!Content.Costs.TryGetValue(operation, out var cost))
                return Results.NotFound();
            int credits;
            // Operations come in together: each charge and the credits it answers are one step.
            lock (server)
            {
                if (server.FailCount > 0)
                {
                    server.FailCount--;
                    return Results.StatusCode(server.FailStatus);
                }
                if (server.Credits < cost)
                    return Json(new JsonObject { ["AvailableCredits"] = server.Credits }, StatusCodes.Status402PaymentRequired);
                credits = server.Credits -= cost;
            }
            var value = new Content(server.BaseUrl, body["Request"]).For(operation);
            return Json(new JsonObject { ["AvailableCredits"] = credits, ["Value"] = value });
        });
        return app;
    }

    static IResult Json(JsonNode node, int status = StatusCodes.Status200OK) =>
        Results.Text(node.ToJsonString(), "application/json", statusCode: status);

    static async Task<string> ReadBody(HttpRequest request) => await new StreamReader(request.Body).ReadToEndAsync();
}

public class ServerState(string baseUrl)
{
    public readonly string BaseUrl = baseUrl;
    public readonly string Token = Guid.NewGuid().ToString("N");
    public int Credits;
    public int FailStatus, FailCount;
    public JsonNode Status = new JsonObject
    {
        ["MinimumClientVersion"] = "0.1.0",
        ["IsServerAvailable"] = true,
        ["Messages"] = new JsonArray(),
        ["News"] = "Local server stand-in: the game plays without enrichment."
    };
}
