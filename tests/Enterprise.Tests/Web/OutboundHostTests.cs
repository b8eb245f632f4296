/*
 * Runs the host with MCP OAuth, webhooks and analytics switched on, then checks sign-in and
 * outbound traffic against the outbound service at StandIns.OutboundUrl. Calls into the program go
 * through host.CreateClient or host.SignedInAsync. Calls to the outside services go through the
 * shared Outside client, which does not follow redirects, so ExternalLoginAsync can read the
 * authorization code from the Location header. IamAsync fetches tokens from the configured OAuth
 * authority, McpInitializeAsync presents a bearer token to /mcp, and WithDbAsync seeds rows
 * through a scope pinned to the test company. Tests that wait on background work poll in 200 ms
 * steps up to a fixed bound, then assert on the last state they read.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Auth;
using BeasBusiness.Models.BeasWebSysSetup;
using BeasBusiness.Others.Tenant;
using Enterprise.Tests.Outbound;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Web;

/// <summary>Sign-in variants and outbound calls through the host, against the outbound stand-in (stubs/Outbound).</summary>
[Collection(StandInHost.Collection)]
public class OutboundHostTests(OutboundHostTests.Host host) : IClassFixture<OutboundHostTests.Host>
{
    /// <summary>
    /// The settings make the webhook dispatcher poll every second and retry after a one-second base
    /// delay, so the retry in the webhook test arrives within its polling window. As a class
    /// fixture, one host serves every test in this class.
    /// </summary>
    public sealed class Host() : StandInHost(new Dictionary<string, string?>
    {
        ["Mcp:Enabled"] = "true", ["Mcp:OAuth:Enabled"] = "true",
        ["Webhooks:Enabled"] = "true", ["Webhooks:PollIntervalSeconds"] = "1", ["Webhooks:BaseDelaySeconds"] = "1",
        ["Analytics:Enabled"] = "true", ["Analytics:TrackApiCalls"] = "true", ["Analytics:Sync:Enabled"] = "true",
    });

    /// <summary>
    /// Sent both to the provider's authorize page and in the program's login body, so the two
    /// requests carry the same redirect URI.
    /// </summary>
    private const string RedirectUri = "http://localhost:5173/auth/callback";
    /// <summary>
    /// AllowAutoRedirect is off so the authorize page's redirect comes back as a response and its
    /// Location header stays readable.
    /// </summary>
    private static readonly HttpClient Outside = new(new HttpClientHandler { AllowAutoRedirect = false, ServerCertificateCustomValidationCallback = (_, _, _, _) => true });

    [Fact]
    public async Task An_iam_token_signs_a_user_in_and_the_token_its_refresh_grant_renews_signs_in_too()
    {
        // A password grant for the manager user returns both an access token and a refresh token.
        // IamAsync throws on any non-success status.
        var token = await IamAsync(new() { ["grant_type"] = "password", ["client_id"] = "beas-mcp", ["username"] = "manager", ["password"] = "manager" });
        // Renews the first token through the refresh_token grant, using the refresh token from the
        // first answer.
        var renewed = await IamAsync(new() { ["grant_type"] = "refresh_token", ["client_id"] = "beas-mcp", ["refresh_token"] = token.GetProperty("refresh_token").GetString()! });

        Assert.Equal(HttpStatusCode.OK, await McpInitializeAsync(token.GetProperty("access_token").GetString()!));
        Assert.Equal(HttpStatusCode.OK, await McpInitializeAsync(renewed.GetProperty("access_token").GetString()!));
        // Drops the last four characters and appends "AAAA". The host must refuse the altered
        // token with 401, while both unaltered tokens pass.
        Assert.Equal(HttpStatusCode.Unauthorized, await McpInitializeAsync(renewed.GetProperty("access_token").GetString()![..^4] + "AAAA"));
    }

    /// <summary>
    /// Runs once per provider. authorizePath is that provider's authorize path on the outbound
    /// service, and section names the ExternalAuth settings section that holds its client id.
    /// </summary>
    [Theory]
    [InlineData("google", "/o/oauth2/v2/auth", "Google")]
    [InlineData("microsoft", "/common/oauth2/v2.0/authorize", "Microsoft")]
    public async Task A_provider_code_signs_a_mapped_user_in_and_an_unmapped_one_is_refused(string provider, string authorizePath, string section)
    {
        // "T" plus 12 hex characters of a new GUID gives each run its own mapping Code, so reruns
        // do not clash on it.
        var mapping = "T" + Guid.NewGuid().ToString("N")[..12];
        await WithDbAsync(db =>
        {
            // Removes earlier mappings for this provider and email, so exactly one remains. The
            // two theory rows differ by provider, so neither removes the other's mapping.
            db.OAuthUsers.RemoveRange(db.OAuthUsers.Where(m => m.Provider == provider && m.Email == "manager@demo.example"));
            db.OAuthUsers.Add(new OAuthUsersDB { Code = mapping, Name = "manager", Provider = provider, ProviderUserId = "-", Email = "manager@demo.example", SapUserCode = 1 });
            return db.SaveChangesAsync();
        });

        // The outbound service issues a code for whichever login hint it receives. Only the email
        // mapped above should sign in.
        using var mapped = await ExternalLoginAsync(provider, authorizePath, section, "manager@demo.example");
        using var unmapped = await ExternalLoginAsync(provider, authorizePath, section, "stranger@demo.example");

        Assert.Equal(HttpStatusCode.OK, mapped.StatusCode);
        var signedIn = await StandInHost.JsonAsync(mapped);
        Assert.True(StandInHost.Prop(signedIn, "success").GetBoolean());
        Assert.Equal("manager", StandInHost.Prop(signedIn, "userCode").GetString());
        // A successful external login sets the BeasSession cookie, just as a password login does.
        Assert.Contains(mapped.Headers.GetValues("Set-Cookie"), c => c.StartsWith("BeasSession=", StringComparison.Ordinal));
        Assert.Equal(HttpStatusCode.Unauthorized, unmapped.StatusCode);
        // The refusal carries the unlinked email after the prefix EXTERNAL_NOT_LINKED:.
        Assert.Equal("EXTERNAL_NOT_LINKED:stranger@demo.example", StandInHost.Prop(await StandInHost.JsonAsync(unmapped), "error").GetString());
    }

    [Fact]
    public async Task A_webhook_subscription_receives_the_event_of_a_change_and_a_failed_delivery_is_retried()
    {
        using var manager = await host.SignedInAsync();
        // A unique name gives this subscription its own endpoint path on the outbound service, so
        // deliveries from other runs never show up in its log.
        var name = "h" + Guid.NewGuid().ToString("N")[..12];
        // The config posted next makes this endpoint answer its first delivery with 503. That
        // failure is what forces the dispatcher to retry.
        var url = $"{StandIns.OutboundUrl}/webhooks/{name}";
        (await Outside.PostAsJsonAsync(url + "/config", new { FailCount = 1, FailStatus = 503 })).EnsureSuccessStatusCode();
        // Subscribes to items.created only, so the item created below is the event under test.
        var subscription = await StandInHost.OkJsonAsync(manager.PostAsJsonAsync("/api/system/WebhookSubscriptions",
            new { Name = name, Url = url, EventTypes = "items.created", Active = true }));

        var item = "W" + Guid.NewGuid().ToString("N")[..12];
        // Creating an item through the API raises the items.created event that the subscription
        // listens for.
        await StandInHost.OkJsonAsync(manager.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item, ItemName = "Webhook test item" }));

        // The dispatcher starts 30 s after the host, then polls every second; the retry waits BaseDelaySeconds.
        static string Id(JsonElement d) => d.GetProperty("Payload").GetProperty("id").GetString()!;
        // Holds the endpoint's delivery log as last read. It stays empty until the first delivery
        // lands.
        JsonElement[] deliveries = [];
        // True once some later delivery carries the same payload id as the first one and was
        // answered 200, meaning the failed delivery was sent again and then accepted.
        bool Retried() => deliveries.Length >= 2 && deliveries.Skip(1).Any(d => Id(d) == Id(deliveries[0]) && d.GetProperty("AnsweredStatus").GetInt32() == 200);
        // At least 450 × 200 ms = 90 s of waiting, enough to cover the dispatcher's 30 s start,
        // its one-second polls and the retry delay.
        for (var i = 0; i < 450 && !Retried(); i++)
        {
            await Task.Delay(200);
            deliveries = (await Outside.GetFromJsonAsync<JsonElement[]>(url + "/deliveries"))!;
        }
        // Later runs on this database queue no events for it.
        (await manager.DeleteAsync($"/api/system/WebhookSubscriptions/{StandInHost.Prop(subscription, "Id")}")).EnsureSuccessStatusCode();
        // The first recorded delivery is the one the endpoint failed. If nothing arrived in time,
        // deliveries is still empty and this index makes the test fail.
        Assert.Equal(503, deliveries[0].GetProperty("AnsweredStatus").GetInt32());
        Assert.True(Retried());
        Assert.Equal("items.created", deliveries[0].GetProperty("Event").GetString());
        // The payload's data.key names the item whose creation raised the event.
        Assert.Equal(item, deliveries[0].GetProperty("Payload").GetProperty("data").GetProperty("key").GetString());
    }

    [Fact]
    public async Task The_analytics_kpis_count_the_calls_made_and_sync_now_reaches_the_collector()
    {
        using var manager = await host.SignedInAsync();
        // Adds a CustomerIdentifier setup row only when none exists, so reruns keep any value
        // already stored.
        await WithDbAsync(async db =>
        {
            if (!await db.BeasWebSysSetup.AnyAsync(s => s.Code == "CustomerIdentifier"))
                db.BeasWebSysSetup.Add(new BeasWebSysSetupDB { Code = "CustomerIdentifier", Name = "CustomerIdentifier", Value = "C-TEST-0001" });
            await db.SaveChangesAsync();
        });
        // Reads TotalApiCalls over the last day from the KPI view.
        async Task<int> CallsAsync() => StandInHost.Prop(await StandInHost.OkJsonAsync(manager.GetAsync("/api/views/analytics/kpis?days=1")), "TotalApiCalls").GetInt32();
        // The baseline is taken before the three counted calls are made.
        var before = await CallsAsync();

        // Three tracked API reads. With TrackApiCalls on, each one should raise TotalApiCalls.
        for (var i = 0; i < 3; i++) await StandInHost.OkJsonAsync(manager.GetAsync("/api/renriza/Items?$top=1"));
        var after = before;
        // The count can lag behind the calls, so this polls up to 100 times at 200 ms. It checks
        // for "at least three more" because other calls may be counted as well.
        for (var i = 0; i < 100 && after < before + 3; i++)
        {
            await Task.Delay(200);
            after = await CallsAsync();
        }
        Assert.True(after >= before + 3, $"{before} -> {after}");

        // Counts the collector's exports before the sync, so the check afterwards needs only "more
        // than before".
        var exported = (await Outside.GetFromJsonAsync<JsonElement[]>(StandIns.OutboundUrl + "/collector/exports"))!.Length;
        // sync-now sends analytics to the collector. At least one tenant must be reported as sent,
        // and the raw answer is shown if not.
        var sync = await StandInHost.OkJsonAsync(manager.PostAsync("/api/views/analytics/sync-now", null));
        Assert.True(StandInHost.Prop(sync, "TenantsSent").GetInt32() >= 1, sync.GetRawText());
        Assert.True((await Outside.GetFromJsonAsync<JsonElement[]>(StandIns.OutboundUrl + "/collector/exports"))!.Length > exported);
    }

    /// <summary>
    /// The preflight answers for a public address that does not answer (TEST-NET-1), and refuses the stand-in's page
    /// on loopback by design: the reachable case needs a public host, which these machines lack.
    /// </summary>
    [Fact]
    public async Task The_iframe_preflight_answers_for_an_unreachable_url_and_refuses_loopback()
    {
        using var manager = await host.SignedInAsync();

        // An address that never answers still gets an answer from the preflight, not an error:
        // Framable true with a Reason prefixed "preflight-".
        var unreachable = await StandInHost.OkJsonAsync(manager.GetAsync("/api/system/iframe-preflight?url=" + Uri.EscapeDataString("http://192.0.2.1/page")));
        // The same endpoint pointed at the outbound service on loopback must be refused with 400.
        using var loopback = await manager.GetAsync("/api/system/iframe-preflight?url=" + Uri.EscapeDataString(StandIns.OutboundUrl + "/frame/open"));

        Assert.True(StandInHost.Prop(unreachable, "Framable").GetBoolean());
        Assert.StartsWith("preflight-", StandInHost.Prop(unreachable, "Reason").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, loopback.StatusCode);
    }

    /// <summary>
    /// Posts the form to the token endpoint under the configured Mcp:OAuth:Authority and returns
    /// the parsed JSON body. Any non-success status throws here instead of in the caller.
    /// </summary>
    private static async Task<JsonElement> IamAsync(Dictionary<string, string> form)
    {
        using var response = await Outside.PostAsync(StandIns.Settings["Mcp:OAuth:Authority"] + "/protocol/openid-connect/token", new FormUrlEncodedContent(form));
        response.EnsureSuccessStatusCode();
        return await StandInHost.JsonAsync(response);
    }

    /// <summary>
    /// Sends an MCP JSON-RPC initialize request with the given bearer token and returns only the
    /// status code: 200 when the token is accepted, 401 when it is refused.
    /// </summary>
    private async Task<HttpStatusCode> McpInitializeAsync(string bearer)
    {
        using var http = host.CreateClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, "/mcp")
        {
            Content = JsonContent.Create(new
            {
                jsonrpc = "2.0", id = 1, method = "initialize",
                @params = new { protocolVersion = "2025-06-18", capabilities = new { }, clientInfo = new { name = "test", version = "1" } },
            }),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        // The X-Beas-CompanyDB header names the company the MCP call runs against.
        request.Headers.Add("X-Beas-CompanyDB", StandIns.Company);
        // The Accept header lists both JSON and event-stream, the two answer types an MCP
        // streamable HTTP client declares.
        request.Headers.Accept.ParseAdd("application/json, text/event-stream");
        using var response = await http.SendAsync(request);
        return response.StatusCode;
    }

    /// <summary>The browser's part (the provider's page, which the stand-in answers for the login hint), then the program's login.</summary>
    private async Task<HttpResponseMessage> ExternalLoginAsync(string provider, string authorizePath, string section, string login)
    {
        // The PKCE code verifier: 32 random bytes written as 64 hex characters.
        var verifier = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        // The challenge is the SHA-256 of the verifier in base64url form: '=' padding trimmed, '+'
        // turned to '-' and '/' to '_'. That matches the S256 method sent alongside it.
        using var authorize = await Outside.GetAsync(QueryHelpers.AddQueryString(StandIns.OutboundUrl + authorizePath, new Dictionary<string, string?>
        {
            ["client_id"] = StandIns.Settings[$"ExternalAuth:{section}:ClientId"], ["redirect_uri"] = RedirectUri, ["response_type"] = "code",
            ["code_challenge"] = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
            ["code_challenge_method"] = "S256", ["login_hint"] = login,
        }));
        // The authorize page answers with a redirect, and the code is read from the Location
        // query. A missing Location header makes this line throw.
        var code = QueryHelpers.ParseQuery(authorize.Headers.Location!.Query)["code"].ToString();
        // The program's login receives the code together with the plain verifier and the same
        // redirect URI used above.
        return await host.CreateClient().PostAsJsonAsync("/api/renriza/auth/external/login", new
        {
            CompanyDB = StandIns.Company, Provider = provider, AuthorizationCode = code, CodeVerifier = verifier, RedirectUri,
        });
    }

    /// <summary>
    /// Runs database work in a fresh scope. The tenant override is set before BeasDbContext is
    /// resolved from that scope, so the context works on the test company.
    /// </summary>
    private async Task WithDbAsync(Func<BeasDbContext, Task> work)
    {
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        await work(scope.ServiceProvider.GetRequiredService<BeasDbContext>());
    }
}
