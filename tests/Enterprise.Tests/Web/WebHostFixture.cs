using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using BeasBusiness.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Enterprise.Tests.Web;

/// <summary>One host for the controller job tests (they run one after another in this collection).</summary>
[CollectionDefinition(Name)]
public sealed class WebHostCollection : ICollectionFixture<WebHost>
{
    public const string Name = "Web host: controller jobs";
}

/// <summary>
/// The host Program.cs builds, as it runs installed (Production, over HTTPS for the session cookie),
/// against the stand-ins whose settings scripts/test.sh exports (.run/standins.env).
/// </summary>
public sealed class WebHost : WebApplicationFactory<Program>
{
    public static readonly string Company = Environment.GetEnvironmentVariable("STANDIN_COMPANY") ?? "SBODEMO";

    private readonly Lazy<IReadOnlyDictionary<Type, string>> unresolved;

    public WebHost()
    {
        ClientOptions.BaseAddress = new Uri("https://localhost");
        unresolved = new(FindUnresolvedControllers);
    }

    // Its webhook dispatcher stays off: the webhook tests run their own host's dispatcher over the same company.
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseEnvironment("Production").UseSetting("Webhooks:Enabled", "false");

    private HttpClient? manager;

    /// <summary>
    /// One client signed in as the company's administrator for the collection's tests, so that they
    /// do not push other test classes' sessions of the same user past the per-user session limit.
    /// </summary>
    public async Task<HttpClient> ManagerAsync()
    {
        if (manager is not null)
        {
            using var check = await manager.GetAsync("/api/renriza/auth/me/permissions");
            if (check.IsSuccessStatusCode) return manager;
        }
        return manager = await SignInAsync();
    }

    /// <summary>
    /// The Service Layer stand-in's second user ("beas"), which the demo company holds as a company user who is
    /// no administrator (SAP B1 keeps its users in OUSR; the program only reads them). Returns its user id.
    /// </summary>
    public static async Task<short> EnsurePlainUserAsync() => Assert.IsType<short>(
        await ExecuteCompanySqlAsync("SELECT \"USERID\" FROM {0}.\"OUSR\" WHERE \"USER_CODE\" = 'beas' AND \"SUPERUSER\" = 'N'"));

    /// <summary>A client signed in through the login endpoint (its cookie kept by the client).</summary>
    public async Task<HttpClient> SignInAsync(string user = "manager", string password = "manager")
    {
        var client = CreateClient();
        using var login = await client.PostAsJsonAsync("/api/renriza/auth/login", new { CompanyDB = Company, UserName = user, Password = password });
        login.EnsureSuccessStatusCode();
        return client;
    }

    public static async Task<JsonElement> JsonAsync(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.Clone();

    /// <summary>Every controller of the web API.</summary>
    public static IEnumerable<Type> Controllers() =>
        typeof(Program).Assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false } && typeof(ControllerBase).IsAssignableFrom(t));

    /// <summary>
    /// Controllers whose constructor takes a service that the host cannot make, each with the reason
    /// (an interface whose implementation is not in the build yet, or the resolution error).
    /// </summary>
    public IReadOnlyDictionary<Type, string> UnresolvedControllers => unresolved.Value;

    /// <summary>Whether a service interface has a built implementation in the program's assemblies.</summary>
    public static bool HasImplementation(Type service) =>
        !service.IsInterface || service.IsGenericType
        || typeof(Program).Assembly.GetTypes().Concat(typeof(BeasDbContext).Assembly.GetTypes())
            .Any(t => t is { IsClass: true, IsAbstract: false } && service.IsAssignableFrom(t));

    private Dictionary<Type, string> FindUnresolvedControllers()
    {
        var result = new Dictionary<Type, string>();
        using var scope = Services.CreateScope();
        foreach (var controller in Controllers())
        {
            foreach (var parameter in controller.GetConstructors().SelectMany(c => c.GetParameters()).Where(p => !p.HasDefaultValue))
            {
                try
                {
                    scope.ServiceProvider.GetRequiredService(parameter.ParameterType);
                }
                catch (Exception e)
                {
                    result[controller] = $"{parameter.ParameterType.Name}: {e.GetBaseException().Message}";
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>Runs SQL on the stand-in database (company data the program itself does not write); {0} names the company schema.</summary>
    public static async Task<object?> ExecuteCompanySqlAsync(string sql, params (string Name, object Value)[] parameters)
    {
        Func<string, string?> env = Environment.GetEnvironmentVariable;
        var connection = $"Host={env("PG_HOST") ?? "127.0.0.1"};Port={env("PG_PORT") ?? "5432"};Username={env("PG_USER") ?? "beas"};"
            + $"Password={env("PG_PASSWORD") ?? "beas"};Database={env("PG_DATABASE") ?? "beas"}";
        await using var db = new NpgsqlConnection(connection);
        await db.OpenAsync();
        await using var command = new NpgsqlCommand(string.Format(sql, $"\"{Company}\""), db);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
        return await command.ExecuteScalarAsync();
    }
}
