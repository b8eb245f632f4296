// Stand-in for the outside hosts the web API calls, which can't be had here, on this machine:
//  - SAP Business One's Identity & Access Management, an OpenID issuer (Iam.cs), over HTTPS with a self-signed
//    certificate made at start (the program fetches its discovery over HTTPS only); its SHA-256 thumbprint is
//    written to the ThumbprintFile setting, for Authentication:SapB1Iam:AuthorityCertificateThumbprint;
//  - Google's and Microsoft's sign-in (External.cs);
//  - a webhook subscriber (/webhooks/{name}) that records the deliveries and can be told to fail;
//  - the analytics OpenTelemetry collector (/collector/v1/logs) that takes the IAM stand-in's client-credentials
//    tokens and records the exports;
//  - pages for the iframe preflight's HEAD check (/frame/...).
// Everything listens on 127.0.0.1 only: HTTP on Http:Port, the IAM realm on Https:Port.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using OutboundStandIn;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var config = builder.Configuration;
var httpPort = config.GetValue("Http:Port", 40030);
var httpsPort = config.GetValue("Https:Port", 40020);
var certificate = SelfSignedCertificate();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, httpPort);
    kestrel.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(certificate));
});
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

var app = builder.Build();
if (config["ThumbprintFile"] is { Length: > 0 } thumbprintFile)
    File.WriteAllText(thumbprintFile, certificate.GetCertHashString(HashAlgorithmName.SHA256));

var jwt = new Jwt();
var realm = "/auth/realms/" + config.GetValue("Iam:Realm", "sapb1");
var iam = new Iam(config, jwt, config["Iam:Issuer"] ?? $"https://127.0.0.1:{httpsPort}{realm}");
iam.Map(app, realm);
new External(config).Map(app);
app.MapGet("/standin/health", () => "ok");

// ---- Webhook subscriber ----------------------------------------------------------------------

var subscribers = new ConcurrentDictionary<string, Subscriber>(StringComparer.OrdinalIgnoreCase);

app.MapPost("/webhooks/{name}", async (string name, HttpRequest request) =>
{
    var subscriber = subscribers.GetOrAdd(name, _ => new Subscriber());
    var body = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
    var timestamp = request.Headers["X-Webhook-Timestamp"].ToString();
    var signature = request.Headers["X-Webhook-Signature"].ToString();
    bool? signatureValid = subscriber.Secret is { Length: > 0 } secret
        ? signature == "sha256=" + Convert.ToHexStringLower(HMACSHA256.HashData(
            Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(timestamp + "." + body)))
        : null;
    var status = subscriber.NextStatus();
    subscriber.Deliveries.Enqueue(new JsonObject
    {
        ["ReceivedAt"] = DateTime.UtcNow,
        ["Id"] = request.Headers["X-Webhook-Id"].ToString(),
        ["Event"] = request.Headers["X-Webhook-Event"].ToString(),
        ["Timestamp"] = timestamp,
        ["Signature"] = signature,
        ["SignatureValid"] = signatureValid,
        ["AnsweredStatus"] = status,
        ["Payload"] = TryParse(body),
    });
    return Results.StatusCode(status);
});

// Tells a subscriber how to answer: {"FailCount": n (-1 = always, 0 = never), "FailStatus": 500, "Secret": "..."}.
app.MapPost("/webhooks/{name}/config", (string name, JsonObject body) =>
{
    var subscriber = subscribers.GetOrAdd(name, _ => new Subscriber());
    lock (subscriber)
    {
        if (body["FailCount"] is { } count) subscriber.FailCount = (int)count;
        if (body["FailStatus"] is { } failStatus) subscriber.FailStatus = (int)failStatus;
        if (body["Secret"] is { } secret) subscriber.Secret = (string?)secret;
    }
    return Results.NoContent();
});
app.MapGet("/webhooks/{name}/deliveries", (string name) =>
    Results.Json(subscribers.TryGetValue(name, out var s) ? s.Deliveries.ToArray() : []));
app.MapDelete("/webhooks/{name}/deliveries", (string name) =>
{
    subscribers.TryRemove(name, out _);
    return Results.NoContent();
});

// ---- Analytics collector (OTLP/HTTP JSON) ----------------------------------------------------

var collectorClients = config.GetSection("Collector:ClientIds").Get<string[]>() ?? [];
var exports = new ConcurrentQueue<JsonObject>();

app.MapPost("/collector/v1/logs", async (HttpRequest request) =>
{
    var header = request.Headers.Authorization.ToString();
    var claims = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? jwt.Read(header[7..].Trim()) : null;
    if (claims is null || (string?)claims["iss"] != iam.Issuer || !collectorClients.Contains((string?)claims["azp"]))
        return Results.Json(new { code = 16, message = "unauthenticated" }, statusCode: 401);
    var body = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
    if (TryParse(body) is not JsonObject payload)
        return Results.Json(new { code = 3, message = "invalid OTLP/JSON body" }, statusCode: 400);
    var records = (payload["resourceLogs"] as JsonArray ?? [])
        .SelectMany(r => r?["scopeLogs"] as JsonArray ?? [])
        .Sum(s => (s?["logRecords"] as JsonArray)?.Count ?? 0);
    exports.Enqueue(new JsonObject
    {
        ["ReceivedAt"] = DateTime.UtcNow,
        ["ClientId"] = (string?)claims["azp"],
        ["LogRecords"] = records,
        ["Payload"] = payload,
    });
    return Results.Json(new { partialSuccess = new { } });
});
app.MapGet("/collector/exports", () => Results.Json(exports.ToArray()));
app.MapDelete("/collector/exports", () =>
{
    exports.Clear();
    return Results.NoContent();
});

// ---- Pages for the iframe preflight ----------------------------------------------------------

const string Page = "<!doctype html><title>stand-in page</title>";
string[] getHead = ["GET", "HEAD"];
app.MapMethods("/frame/open", getHead, () => Results.Content(Page, "text/html"));
app.MapMethods("/frame/deny", getHead, (HttpResponse r) =>
{
    r.Headers["X-Frame-Options"] = "DENY";
    return Results.Content(Page, "text/html");
});
app.MapMethods("/frame/csp", getHead, (HttpResponse r) =>
{
    r.Headers.ContentSecurityPolicy = "default-src 'self'; frame-ancestors 'self'";
    return Results.Content(Page, "text/html");
});
app.MapMethods("/frame/redirect", getHead, () => Results.Redirect("/frame/open"));

app.Run();

static JsonNode? TryParse(string text)
{
    try { return JsonNode.Parse(text); }
    catch (global::System.Text.Json.JsonException) { return text; }
}

static X509Certificate2 SelfSignedCertificate()
{
    using var rsa = RSA.Create(2048);
    var request = new CertificateRequest("CN=SAP B1 IAM stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddIpAddress(IPAddress.Loopback);
    names.AddDnsName("localhost");
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
    using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
}

sealed class Subscriber
{
    public ConcurrentQueue<JsonObject> Deliveries { get; } = new();
    public int FailCount { get; set; }
    public int FailStatus { get; set; } = 500;
    public string? Secret { get; set; }

    /// <summary>The status the next delivery gets: FailStatus while failures are left (FailCount -1: always), else 200.</summary>
    public int NextStatus()
    {
        lock (this)
        {
            if (FailCount == 0) return 200;
            if (FailCount > 0) FailCount--;
            return FailStatus;
        }
    }
}
