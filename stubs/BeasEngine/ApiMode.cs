// Stand-in for beas.exe in API mode (`beas.exe apiport=<port> database=<company>`): the engine's HTTP API on
// 127.0.0.1:<port> for one company, as LegacyApiClient, the LegacyApiView terminal links and the follow-ups call
// it: OData-style entity posts and function calls under /odata4/<collection>/<Function>(args). Function calls
// answer an empty body on success and plain text on failure (LegacyFunctionResponse); refusals answer a 4xx
// with { "error": { "code", "message" } } (LegacyApiError); an unknown function answers 404 naming the
// functions the collection has ("functions available: ..."), which PrecalculationEngineService probes.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;

namespace BeasEngineStandIn;

internal sealed record EngineCall(string Company, string? Server, IReadOnlyList<string> Args, JsonElement? Body)
{
    public string Arg(int index) => index < Args.Count ? Args[index] : "";

    public int IntArg(int index) => int.TryParse(Arg(index), out var v) ? v : 0;

    public Task<CompanyDb?> OpenAsync() => CompanyDb.OpenAsync(Server, Company);
}

/// <summary>An answer the engine gives instead of the function's result: a status with its error text.</summary>
internal sealed class EngineRefusal(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

internal static class ApiMode
{
    private delegate Task<IResult> Handler(EngineCall call);

    /// <summary>Functions by collection (the path between /odata4/ and the function name), GET.</summary>
    private static readonly Dictionary<string, Dictionary<string, Handler>> Functions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Calculation"] = new(StringComparer.OrdinalIgnoreCase)
        {
            ["InsertObject"] = Calculation.InsertObjectAsync,
            ["CalculateBatch"] = Calculation.CalculateBatchAsync,
        },
        ["MRP"] = new(StringComparer.OrdinalIgnoreCase)
        {
            ["CalculateATP"] = Calculation.CalculateAtpAsync,
        },
        ["v1/WorkorderPos"] = new(StringComparer.OrdinalIgnoreCase)
        {
            ["RefreshWOPos"] = WorkOrders.RefreshPositionAsync,
            ["RefreshQuantity"] = WorkOrders.RefreshPositionAsync,
            ["WipClear"] = WorkOrders.WipClearAsync,
            ["Print"] = WorkOrders.PrintAsync,
            ["SerialNumberReservation"] = WorkOrders.CheckOrderAsync,
        },
        ["v1/WorkorderBom"] = new(StringComparer.OrdinalIgnoreCase)
        {
            ["CalcTotalQuantity"] = WorkOrders.CalcTotalQuantityAsync,
        },
        ["v1/Reservation"] = new(StringComparer.OrdinalIgnoreCase)
        {
            ["PlantReservation"] = WorkOrders.CheckOrderAsync,
        },
        ["v1/TimeReceipt"] = new(StringComparer.OrdinalIgnoreCase)
        {
            ["TimeCalculation"] = TimeReceipts.TimeCalculationAsync,
        },
    };

    /// <summary>Entity sets that take a POST with a JSON body.</summary>
    private static readonly Dictionary<string, Handler> Posts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["v1/Workorder"] = WorkOrders.CreateOrderAsync,
        ["v1/WorkorderPos"] = WorkOrders.CreatePositionAsync,
        ["v1/TimeReceipt"] = TimeReceipts.BookAsync,
        ["v1/TimeReceiptRunning"] = TimeReceipts.StartRunningAsync,
    };

    public static async Task RunAsync(int port, string company, string? server)
    {
        var builder = WebApplication.CreateSlimBuilder();
        // The engine inherits the web API's environment (ASPNETCORE_*, Kestrel__*): none of it is its own.
        builder.Configuration.Sources.Clear();
        builder.Logging.ClearProviders();
        builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        // The program reads the engine's names as they are (SystemNumber, Duration, LogInfo_Html): no camelCase.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        // Any answer on the root proves the engine is up (LegacyApiInstance.CheckHealthAsync).
        app.MapGet("/", () => Results.Text($"beas engine stand-in: company {company}, port {port}, process {Environment.ProcessId}"));

        // The Delphi terminal page the LegacyApiView terminal URL points at.
        app.MapGet("/beasweb/terminal20", (string? program_id, string? page) => Results.Content(
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>beas terminal</title></head><body>" +
            $"<h1>{WebUtility.HtmlEncode(program_id ?? "terminal20")}</h1>" +
            $"<p>Company {WebUtility.HtmlEncode(company)}, engine on port {port}" +
            (string.IsNullOrEmpty(page) ? "" : $", page {WebUtility.HtmlEncode(page)}") + ".</p></body></html>",
            "text/html"));

        app.MapMethods("/odata4/{**rest}", ["GET", "POST"],
            async (HttpContext http) => await (await DispatchAsync(http, company, server)).ExecuteAsync(http));

        Console.WriteLine($"beas engine stand-in listening on 127.0.0.1:{port} for company '{company}'" +
                          (server == null ? " (no company database: answers from the request only)" : ""));
        await app.RunAsync();
    }

    private static async Task<IResult> DispatchAsync(HttpContext http, string company, string? server)
    {
        // The raw target keeps the escapes: a literal ',' separates arguments, an escaped one (%2C) is data.
        var raw = http.Features.Get<IHttpRequestFeature>()?.RawTarget ?? http.Request.Path.Value ?? "";
        raw = raw.Split('?')[0];
        var rest = raw[(raw.IndexOf("/odata4/", StringComparison.OrdinalIgnoreCase) + "/odata4/".Length)..].TrimEnd('/');

        try
        {
            if (HttpMethods.IsPost(http.Request.Method))
            {
                if (!Posts.TryGetValue(Uri.UnescapeDataString(rest), out var post))
                    return Error(404, $"Entity set '{Uri.UnescapeDataString(rest)}' is not known; entity sets available: {string.Join(", ", Posts.Keys)}");
                JsonElement body;
                try
                {
                    body = (await JsonDocument.ParseAsync(http.Request.Body)).RootElement;
                }
                catch (JsonException e)
                {
                    return Error(400, "The request body is not valid JSON: " + e.Message);
                }
                return await post(new EngineCall(company, server, [], body));
            }

            var open = rest.IndexOf('(');
            var target = open < 0 ? rest : rest[..open];
            var slash = target.LastIndexOf('/');
            var collection = slash < 0 ? target : target[..slash];
            var function = slash < 0 ? "" : target[(slash + 1)..];
            if (!Functions.TryGetValue(collection, out var functions))
                return Error(404, $"Collection '{collection}' is not known; collections available: {string.Join(", ", Functions.Keys)}");
            if (open < 0 || !functions.TryGetValue(function, out var handler))
                return Error(404, $"Function '{function}' is not known in {collection}; functions available: " +
                                  string.Join(", ", functions.Keys.Select(f => f + "()")));

            var close = rest.LastIndexOf(')');
            var argText = close > open ? rest[(open + 1)..close] : "";
            return await handler(new EngineCall(company, server, SplitArguments(argText), null));
        }
        catch (EngineRefusal refusal)
        {
            return Error(refusal.Status, refusal.Message);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"beas engine stand-in: {http.Request.Method} {raw} failed: {e}");
            return Error(500, e.Message);
        }
    }

    /// <summary>Splits on literal commas, then unescapes and drops the quotes around string arguments.</summary>
    internal static List<string> SplitArguments(string argText)
    {
        if (argText.Length == 0) return [];
        return argText.Split(',').Select(a =>
        {
            var value = Uri.UnescapeDataString(a.Trim());
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[^1] == value[0])
                value = value[1..^1];
            return value;
        }).ToList();
    }

    /// <summary>The error document the program reads (LegacyApiError.ExtractSapMessage: error.message).</summary>
    internal static IResult Error(int status, string message) =>
        Results.Json(new { error = new { code = status.ToString(), message } }, statusCode: status);

    /// <summary>A function's plain-text failure: 200 with a non-empty body (LegacyFunctionResponse.IsFailure).</summary>
    internal static IResult Failure(string message) => Results.Text(message, "text/plain");

    /// <summary>A function's success: 200 with an empty body.</summary>
    internal static IResult Done() => Results.Text("", "text/plain");
}
