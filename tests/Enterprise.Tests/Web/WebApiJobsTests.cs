/*
 * Starts the real web host in-process in Production mode over HTTPS and drives its sign-in,
 * company list, OData and sign-out endpoints with HttpClient. LoginAsync posts the user "manager"
 * for the company named by STANDIN_COMPANY, and JsonAsync parses a response body to its root
 * element. The class fixture shares one Host across all tests in the class. Clients from
 * CreateClient keep cookies, so after a successful login the later requests in the same test carry
 * the session cookie. The logout test turns that off and sends the cookie by hand.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Enterprise.Tests.Web;

/// <summary>
/// The web API's jobs through the host Program.cs builds, against the stand-ins whose settings
/// scripts/test.sh exports (.run/standins.env): the demo company and the Service Layer's user.
/// </summary>
public class WebApiJobsTests(WebApiJobsTests.Host factory) : IClassFixture<WebApiJobsTests.Host>
{
    /// <summary>The host as it runs installed (Production), reached over HTTPS as its session cookie requires.</summary>
    public sealed class Host : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Clients made by CreateClient() take this base address. The logout test builds its own
        /// options, which replace these, so it copies the address across.
        /// </summary>
        public Host() => ClientOptions.BaseAddress = new Uri("https://localhost");

        /// <summary>
        /// The environment name picks the environment-specific configuration and code paths, so the
        /// host runs as it does installed rather than as Development.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");
    }

    /// <summary>
    /// This is read once per test process and shared by every test. When the variable is unset, the
    /// fixed company name is used.
    /// </summary>
    private static readonly string Company = Environment.GetEnvironmentVariable("STANDIN_COMPANY") ?? "SBODEMO";

    /// <summary>
    /// Only the password varies between calls. The password "manager" is the one the successful
    /// tests use, and any other exercises the failure path. The caller owns and disposes the
    /// returned response.
    /// </summary>
    private static Task<HttpResponseMessage> LoginAsync(HttpClient client, string password) =>
        client.PostAsJsonAsync("/api/renriza/auth/login", new { CompanyDB = Company, UserName = "manager", Password = password });

    /// <summary>
    /// Reads the whole body as text before parsing it, so a body that is not JSON fails here with a
    /// JsonException rather than at an assertion.
    /// </summary>
    private static async Task<JsonElement> JsonAsync(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task LoginWithAServiceLayerUserSetsTheSessionCookieAndMigratesTheSchema()
    {
        using var client = factory.CreateClient();

        using var response = await LoginAsync(client, "manager");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // GetValues throws when no Set-Cookie header exists, so a login that sets no cookie fails
        // on this line.
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("BeasSession=", StringComparison.Ordinal));
        var body = await JsonAsync(response);
        Assert.True(body.GetProperty("success").GetBoolean());
        // The login body reports the schema state after login: current version "V001" with nothing
        // pending.
        Assert.Equal("V001", body.GetProperty("schemaStatus").GetProperty("currentVersion").GetString());
        Assert.Equal(0, body.GetProperty("schemaStatus").GetProperty("pendingCount").GetInt32());

        // No cookie is added by hand here; the client's cookie container sends the BeasSession
        // cookie set by the login above.
        using var permissions = await client.GetAsync("/api/renriza/auth/me/permissions");
        Assert.True((await JsonAsync(permissions)).GetProperty("isSuperuser").GetBoolean());
    }

    [Fact]
    public async Task WrongPasswordAnswersTheMappedServiceLayerError()
    {
        using var client = factory.CreateClient();

        using var response = await LoginAsync(client, "not-the-password");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // The error code comes from a JSON "error" string property, and Headers.Contains checks
        // for the cookie without throwing when it is absent.
        Assert.Equal("SAP_INVALID_CREDENTIALS", (await JsonAsync(response)).GetProperty("error").GetString());
        Assert.False(response.Headers.Contains("Set-Cookie"));
    }

    [Fact]
    public async Task CompanyListNamesTheDemoCompanyWithoutASession()
    {
        using var client = factory.CreateClient();

        // No login happens first, so this proves the company list answers without a session.
        using var response = await client.GetAsync("/api/views/auth/get-companies");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains((await JsonAsync(response)).EnumerateArray(), c => c.GetProperty("database").GetString() == Company);
    }

    [Fact]
    public async Task SignedInClientReadsTheMetadataAndAnEntitySet()
    {
        using var client = factory.CreateClient();
        (await LoginAsync(client, "manager")).EnsureSuccessStatusCode();

        // GetStringAsync throws on a non-success status, so an unauthenticated metadata request
        // fails here. The metadata is XML and is checked by substring.
        var metadata = await client.GetStringAsync("/api/renriza/$metadata");
        using var items = await client.GetAsync("/api/renriza/Items?$top=1");

        Assert.Contains("<EntitySet Name=\"Items\"", metadata);
        Assert.Equal(HttpStatusCode.OK, items.StatusCode);
        // Only the shape of "value" is checked, so an empty Items set still passes.
        Assert.Equal(JsonValueKind.Array, (await JsonAsync(items)).GetProperty("value").ValueKind);
    }

    [Fact]
    public async Task ItemCreatedThroughTheApiIsReadBackThroughTheODataSet()
    {
        using var client = factory.CreateClient();
        (await LoginAsync(client, "manager")).EnsureSuccessStatusCode();
        // Builds a 13-character code, "T" plus 12 hex digits, so repeated runs on the same
        // database never reuse a code. It holds no quote, so the filter literal below needs no
        // escaping.
        var code = "T" + Guid.NewGuid().ToString("N")[..12];

        using var created = await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = code, ItemName = "Test item" });
        var read = await JsonAsync(await client.GetAsync($"/api/renriza/Items?$filter=ItemCode eq '{code}'"));

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        // Assert.Single fails on zero rows as well as on several, so the filter must match exactly
        // the item just created.
        Assert.Equal("Test item", Assert.Single(read.GetProperty("value").EnumerateArray()).GetProperty("ItemName").GetString());
    }

    [Fact]
    public async Task RequestWithoutSessionGets401WithTheCataloguedText()
    {
        using var client = factory.CreateClient();

        using var response = await client.GetAsync("/api/renriza/Items");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.True(response.Headers.Contains("X-Trace-Id"));
        var error = (await JsonAsync(response)).GetProperty("error");
        Assert.Equal("Unauthenticated", error.GetProperty("code").GetString());
        Assert.Equal("Your session is not valid or has expired. Please sign in again.", error.GetProperty("message").GetString());
    }

    [Fact]
    public async Task LogoutRevokesTheSessionSoItsCookieNoLongerPasses()
    {
        // HandleCookies = false removes the cookie container. The cookie is then sent from
        // DefaultRequestHeaders and keeps being sent after logout even if the server asks to clear
        // it, so a 401 afterwards proves the session was revoked on the server.
        using var client = factory.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = factory.ClientOptions.BaseAddress, HandleCookies = false });
        using var login = await LoginAsync(client, "manager");
        // Split(';')[0] keeps only "BeasSession=value" and drops attributes such as Path or Secure
        // that do not belong in a request Cookie header.
        var cookie = login.Headers.GetValues("Set-Cookie").First(c => c.StartsWith("BeasSession=", StringComparison.Ordinal)).Split(';')[0];
        client.DefaultRequestHeaders.Add("Cookie", cookie);
        (await client.GetAsync("/api/renriza/Items?$top=1")).EnsureSuccessStatusCode();

        using var logout = await client.PostAsync("/api/renriza/auth/logout", null);
        using var after = await client.GetAsync("/api/renriza/Items?$top=1");

        Assert.Equal(HttpStatusCode.OK, logout.StatusCode);
        Assert.Equal("Logged out successfully.", (await JsonAsync(logout)).GetProperty("message").GetString());
        // The same cookie value that passed before logout is now refused.
        Assert.Equal(HttpStatusCode.Unauthorized, after.StatusCode);
    }
}
