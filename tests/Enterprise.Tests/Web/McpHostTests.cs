using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Others.Tenant;
using Enterprise.Tests.Outbound;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace Enterprise.Tests.Web;

/// <summary>
/// The tests through these hosts run on their own, after the others: the hosts share the demo company, where parallel
/// sign-ins of one user collide (SessionsService numbers sessions by max + 1) and revoke each other's sessions.
/// </summary>
[CollectionDefinition(StandInHost.Collection, DisableParallelization = true)]
public class StandInHostCollection;

/// <summary>The host Program.cs builds (Production, HTTPS as its cookie needs) on the stand-ins, with the given settings.</summary>
public class StandInHost : WebApplicationFactory<Program>
{
    /// <summary>
    /// The one name that binds the collection definition to the [Collection] attributes of the host
    /// test classes.
    /// </summary>
    public const string Collection = "Web hosts on the stand-ins";

    /// <summary>
    /// Per-host overrides, laid over the AddStandIns base configuration.
    /// </summary>
    private readonly IDictionary<string, string?> settings;

    public StandInHost(IDictionary<string, string?> settings)
    {
        this.settings = settings;
        // Every client from CreateClient inherits this base address.
        ClientOptions.BaseAddress = new Uri("https://localhost");
    }

    public StandInHost() : this(new Dictionary<string, string?>()) { }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Production environment. Then every key of the built configuration is set on the host,
        // using a fresh base port from StandIns.NewBasePort for each host. Keys with null values,
        // such as section nodes, are skipped.
        builder.UseEnvironment("Production");
        // As host settings, so the start sees them too (Program.cs reads some while it registers services).
        foreach (var (key, value) in new ConfigurationBuilder().AddStandIns(StandIns.NewBasePort(), settings).Build().AsEnumerable())
            if (value != null) builder.UseSetting(key, value);
    }

    /// <summary>A client signed in as the Service Layer stand-in's user (session cookie).</summary>
    public async Task<HttpClient> SignedInAsync(string user = "manager")
    {
        // The factory's client keeps cookies, so the login's session cookie is sent on later
        // calls. The password equals the user name.
        var client = CreateClient();
        (await client.PostAsJsonAsync("/api/renriza/auth/login", new { CompanyDB = StandIns.Company, UserName = user, Password = user }))
            .EnsureSuccessStatusCode();
        return client;
    }

    /// <summary>A property of a JSON row, whatever the case of its name.</summary>
    public static JsonElement Prop(JsonElement row, string name) =>
        row.EnumerateObject().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>
    /// Parses the whole body as JSON. An empty body makes JsonDocument.Parse throw.
    /// </summary>
    public static async Task<JsonElement> JsonAsync(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    /// <summary>The answer's JSON when it succeeded, else a failure naming its status and body.</summary>
    public static async Task<JsonElement> OkJsonAsync(Task<HttpResponseMessage> call)
    {
        // The task is awaited here, so the response is disposed inside this helper.
        using var response = await call;
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {response.RequestMessage?.RequestUri}: {body}");
        // An empty successful body gives a default JsonElement, whose ValueKind is Undefined,
        // instead of throwing.
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
    }
}

/// <summary>The MCP server (Mcp:Enabled) at /mcp through the host, reached with the package's own client.</summary>
[Collection(StandInHost.Collection)]
public class McpHostTests(McpHostTests.Host host) : IClassFixture<McpHostTests.Host>
{
    /// <summary>
    /// The same key is set in Host's settings, so connecting with it is accepted.
    /// </summary>
    private const string ApiKey = "test-mcp-key-0123456789";

    /// <summary>
    /// Enables MCP, the API key and OAuth for this class's host.
    /// </summary>
    public sealed class Host() : StandInHost(new Dictionary<string, string?>
    {
        ["Mcp:Enabled"] = "true", ["Mcp:ApiKey"] = ApiKey, ["Mcp:OAuth:Enabled"] = "true",
    });

    /// <summary>
    /// bearer is the API key, a session id or an access token. X-Beas-UserCode is sent only when
    /// userCode is given; with the API key, the user code decides which user's grants apply, as the
    /// last assertions of the write test show.
    /// </summary>
    private Task<McpClient> ConnectAsync(string bearer, string? userCode, Func<ElicitRequestParams?, ElicitResult>? confirm = null)
    {
        var headers = new Dictionary<string, string> { ["Authorization"] = "Bearer " + bearer, ["X-Beas-CompanyDB"] = StandIns.Company };
        if (userCode != null) headers["X-Beas-UserCode"] = userCode;
        // The transport owns the client it is given, so disposing the McpClient also disposes its
        // HTTP client.
        var transport = new HttpClientTransport(new HttpClientTransportOptions
        {
            Endpoint = new Uri(host.Server.BaseAddress, "/mcp"), TransportMode = HttpTransportMode.StreamableHttp, AdditionalHeaders = headers,
        }, host.CreateClient(), ownsHttpClient: true);
        var options = new McpClientOptions();
        // The elicitation handler is set only when confirm is given, and it answers every
        // elicitation with confirm's result.
        if (confirm != null)
            options.Handlers.ElicitationHandler = (request, _) => ValueTask.FromResult(confirm(request));
        return McpClient.CreateAsync(transport, options);
    }

    /// <summary>An access token of the IAM stand-in for the MCP client (the realm Mcp:OAuth:Authority names).</summary>
    private static async Task<string> IamTokenAsync(string user)
    {
        using var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
        // A password-grant token request for client beas-mcp, with the password equal to the user
        // name.
        using var response = await http.PostAsync(StandIns.Settings["Mcp:OAuth:Authority"] + "/protocol/openid-connect/token",
            new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["client_id"] = "beas-mcp", ["username"] = user, ["password"] = user,
            }));
        response.EnsureSuccessStatusCode();
        return (await StandInHost.JsonAsync(response)).GetProperty("access_token").GetString()!;
    }

    /// <summary>
    /// Joins only the text blocks of a tool result and ignores every other content kind.
    /// </summary>
    private static string Text(CallToolResult result) => string.Join("", result.Content.OfType<TextContentBlock>().Select(c => c.Text));

    private async Task<string> NewItemAsync(HttpClient manager)
    {
        // M followed by twelve lowercase hex characters; unlike the other test file, the code is
        // not uppercased.
        var code = "M" + Guid.NewGuid().ToString("N")[..12];
        await StandInHost.OkJsonAsync(manager.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = code, ItemName = "MCP test item" }));
        return code;
    }

    [Fact]
    public async Task The_api_key_lists_the_tools_reads_an_item_is_read_only_and_the_calls_show_in_the_call_log()
    {
        using var manager = await host.SignedInAsync();
        var item = await NewItemAsync(manager);

        await using var client = await ConnectAsync(ApiKey, "manager");
        var tools = await client.ListToolsAsync();
        var read = await client.CallToolAsync("items_get", new Dictionary<string, object?> { ["itemCode"] = item });
        var write = await client.CallToolAsync("work_orders_create", new Dictionary<string, object?>
        {
            ["itemCode"] = item, ["quantity"] = 1, ["deliveryDate"] = "2027-01-15",
        });

        // More than 90 tools must be listed, work_orders_create among them.
        Assert.True(tools.Count > 90, $"{tools.Count} tools");
        Assert.Contains(tools, t => t.Name == "work_orders_create");
        Assert.NotEqual(true, read.IsError);
        Assert.Contains("MCP test item", Text(read));
        // With the API key, the write tool is listed but its call returns an error saying the key
        // is read-only.
        Assert.True(write.IsError);
        Assert.Contains("API-key authentication is read-only", Text(write));

        // The 20 newest log rows, newest first. P reads a property whatever the case of its name,
        // and gives a string value's raw text.
        var calls = (await StandInHost.OkJsonAsync(manager.GetAsync("/api/system/McpCallLogs?$orderby=Id desc&$top=20"))).EnumerateArray().ToList();
        string? P(JsonElement c, string name) => StandInHost.Prop(c, name).ToString();
        // The read is logged with outcome OK, auth method api-key, and arguments that contain the
        // item code.
        Assert.Contains(calls, c => P(c, "ToolName") == "items_get" && P(c, "Outcome") == "OK" && P(c, "AuthMethod") == "api-key" && P(c, "Arguments")!.Contains(item));
        Assert.Contains(calls, c => P(c, "ToolName") == "work_orders_create" && P(c, "Outcome") == "ERROR");
    }

    [Fact]
    public async Task The_session_token_of_a_sign_in_opens_an_mcp_session()
    {
        using var http = host.CreateClient();
        var login = await StandInHost.OkJsonAsync(http.PostAsJsonAsync("/api/renriza/auth/login", new { CompanyDB = StandIns.Company, UserName = "manager", Password = "manager" }));
        var item = await NewItemAsync(http);

        // The sessionId from the login body is the bearer. No user code is sent, so the user comes
        // from the session.
        await using var client = await ConnectAsync(StandInHost.Prop(login, "sessionId").GetString()!, null);
        var read = await client.CallToolAsync("items_get", new Dictionary<string, object?> { ["itemCode"] = item });

        Assert.NotEqual(true, read.IsError);
        Assert.Contains(item, Text(read));
    }

    [Fact]
    public async Task Mrp_results_list_and_a_tools_own_argument_error_answer_the_caller()
    {
        // Signed in first, as the other tests are: a company's first sign-in brings its schema up to date.
        using var manager = await host.SignedInAsync();
        await using var client = await ConnectAsync(ApiKey, "manager");
        var results = await client.CallToolAsync("mrp_results_list", new Dictionary<string, object?> { ["scenarioId"] = 1 });
        // An unknown status comes back as an error result of the tool whose text names the bad
        // value, not as a protocol failure.
        var badStatus = await client.CallToolAsync("work_orders_search", new Dictionary<string, object?> { ["status"] = "bogus" });

        Assert.NotEqual(true, results.IsError);
        Assert.Contains("TotalCount", Text(results));
        Assert.True(badStatus.IsError);
        Assert.Contains("Unknown status 'bogus'", Text(badStatus));
    }

    [Fact]
    public async Task An_iam_token_writes_a_work_order_only_with_the_write_grant_and_the_users_confirmation()
    {
        using var manager = await host.SignedInAsync();
        var item = await NewItemAsync(manager);
        // The id of beas, created in the company's user table if it is missing.
        var beas = await EnsureUserAsync("beas");
        // The permission screen reads the catalog first, which brings it up to date with the program's declarations.
        Assert.Contains((await StandInHost.OkJsonAsync(manager.GetAsync("/api/system/Permissions"))).EnumerateArray(),
            p => StandInHost.Prop(p, "Code").GetString() == "mcp.write-tools");
        // A grant left by an earlier run is taken back first.
        await manager.DeleteAsync($"/api/system/UserPermissions/{beas}/mcp.write-tools");
        // beas gets items at level R and work-orders at level F, but not mcp.write-tools.
        foreach (var (code, level) in new[] { ("items", "R"), ("work-orders", "F") })
            await StandInHost.OkJsonAsync(manager.PutAsJsonAsync("/api/system/UserPermissions", new { UserId = beas, PermissionCode = code, Level = level }));
        // The same order arguments are used for every attempt below.
        var order = new Dictionary<string, object?> { ["itemCode"] = item, ["quantity"] = 2, ["deliveryDate"] = "2027-01-15" };

        // Without the write grant the tool is neither listed nor run.
        await using (var withoutGrant = await ConnectAsync(await IamTokenAsync("beas"), null, _ => Accept(true)))
        {
            Assert.DoesNotContain(await withoutGrant.ListToolsAsync(), t => t.Name == "work_orders_create");
            // RefusedAsync counts either an error result or an McpException as a refusal.
            Assert.True(await RefusedAsync(withoutGrant, order));
        }

        // With the grant (an administrator holds it), the user is asked; a "no" leaves nothing written, a "yes" writes.
        await using (var declining = await ConnectAsync(await IamTokenAsync("manager"), null, _ => Accept(false)))
        {
            // The manager's token with a handler answering confirmed = false: the call returns an
            // error saying it was not approved.
            var declined = await declining.CallToolAsync("work_orders_create", order);
            Assert.True(declined.IsError);
            Assert.Contains("not approved", Text(declined));
        }
        await using var confirming = await ConnectAsync(await IamTokenAsync("manager"), null, _ => Accept(true));
        var created = await confirming.CallToolAsync("work_orders_create", order);
        Assert.NotEqual(true, created.IsError);
        // The created work order's DocEntry is read from the JSON text of the result and must be
        // positive.
        var docEntry = JsonDocument.Parse(Text(created)).RootElement.GetProperty("DocEntry").GetInt32();
        Assert.True(docEntry > 0);
        // Reading the new order back must show the item it was created for.
        var read = await confirming.CallToolAsync("work_orders_get", new Dictionary<string, object?> { ["docEntry"] = docEntry });
        Assert.Contains(item, Text(read));

        // The grant is in the permission catalog, so an administrator can give it to the user.
        await StandInHost.OkJsonAsync(manager.PutAsJsonAsync("/api/system/UserPermissions", new { UserId = beas, PermissionCode = "mcp.write-tools", Level = "R" }));
        // After the grant, the API key with beas's user code now lists the write tool.
        await using var granted = await ConnectAsync(ApiKey, "beas");
        Assert.Contains(await granted.ListToolsAsync(), t => t.Name == "work_orders_create");
    }

    /// <summary>
    /// Both answers use the action "accept". A "no" is accept with confirmed = false in the
    /// content.
    /// </summary>
    private static ElicitResult Accept(bool confirmed) => new()
    {
        Action = "accept",
        Content = new Dictionary<string, JsonElement> { ["confirmed"] = JsonSerializer.SerializeToElement(confirmed) },
    };

    private static async Task<bool> RefusedAsync(McpClient client, Dictionary<string, object?> order)
    {
        try
        {
            // IsError is nullable, so only an explicit true counts as a refusal.
            return (await client.CallToolAsync("work_orders_create", order)).IsError == true;
        }
        catch (ModelContextProtocol.McpException)
        {
            return true;
        }
    }

    /// <summary>The SAP user (OUSR) of the IAM stand-in's second user, an ordinary one (not an administrator).</summary>
    private async Task<short> EnsureUserAsync(string userCode)
    {
        using var scope = host.Services.CreateScope();
        // The tenant is pinned to StandIns.Company before BeasDbContext is resolved from the same
        // scope.
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        var user = await db.SapUsers.FirstOrDefaultAsync(u => u.UserCode == userCode);
        if (user is null)
        {
            // A new user gets the highest existing UserId plus one, cast to short. On an empty
            // table EF Core's MaxAsync throws, since UserId is not nullable.
            user = new SapUserDB { UserId = (short)(await db.SapUsers.MaxAsync(u => u.UserId) + 1), UserCode = userCode, UserName = userCode, Superuser = "N", Locked = "N" };
            db.SapUsers.Add(user);
            await db.SaveChangesAsync();
        }
        // An existing user is returned unchanged, so repeated runs reuse the same id.
        return user.UserId;
    }
}

/// <summary>The API-key throttle at /mcp (its own host: the throttle counts per client address).</summary>
[Collection(StandInHost.Collection)]
public class McpApiKeyThrottleHostTests(McpApiKeyThrottleHostTests.Host host) : IClassFixture<McpApiKeyThrottleHostTests.Host>
{
    /// <summary>
    /// Two permits per five-minute window, so the third request in a run is over the limit.
    /// </summary>
    public sealed class Host() : StandInHost(new Dictionary<string, string?>
    {
        ["Mcp:Enabled"] = "true", ["Mcp:ApiKey"] = "test-mcp-key-0123456789",
        ["Mcp:ApiKeyRateLimit:PermitLimit"] = "2", ["Mcp:ApiKeyRateLimit:WindowMinutes"] = "5",
    });

    [Fact]
    public async Task A_wrong_api_key_is_refused_and_after_the_limit_throttled()
    {
        using var http = host.CreateClient();
        // Posts a raw JSON-RPC tools/list with a wrong key. The Accept header names both JSON and
        // event streams, for the streamable HTTP transport.
        async Task<HttpResponseMessage> PostAsync()
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "/mcp")
            {
                Content = JsonContent.Create(new { jsonrpc = "2.0", id = 1, method = "tools/list" }),
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "not-the-key");
            request.Headers.Add("X-Beas-CompanyDB", StandIns.Company);
            request.Headers.Add("X-Beas-UserCode", "manager");
            request.Headers.Accept.ParseAdd("application/json, text/event-stream");
            return await http.SendAsync(request);
        }

        var answers = new List<HttpResponseMessage>();
        // Three posts in a row, all from the one client.
        for (var i = 0; i < 3; i++) answers.Add(await PostAsync());

        // The first two wrong-key posts are refused with 401; the third, beyond the limit of 2, is
        // throttled with 429.
        Assert.Equal([HttpStatusCode.Unauthorized, HttpStatusCode.Unauthorized, HttpStatusCode.TooManyRequests], answers.Select(a => a.StatusCode));
        // The throttled answer carries a Retry-After header with a positive delay.
        Assert.True(answers[2].Headers.RetryAfter!.Delta > TimeSpan.Zero);
    }
}
