/*
 * Reflects over the web assembly's controllers and MCP types and checks rules that would otherwise
 * only fail at run time. It checks that permission resources exist in the registry and that no two
 * actions share a verb and route. It checks that concurrency filters name a mapped table and real
 * key parameters, that every RENRIZA entity set has a controller, and that the MCP server
 * registers what the code declares. Each check first collects every offender, so one failing run
 * lists them all in the assertion message. WebTypes is read once and shared by the controller
 * filter and the MCP declaration scan.
 */
using System.Reflection;
using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Server;
using Microsoft.OData.Edm;
using ValdaVex.Controllers;
using ValdaVex.Extensions;
using ValdaVex.Infrastructure.Authorization;

namespace Enterprise.Tests.Controllers;

/// <summary>Rules the controllers and the MCP server rest on, read from the built web assembly.</summary>
public class ControllerRulesTests
{
    /// <summary>
    /// All types of the web assembly, read once and shared by Controllers and the Declared scan in
    /// the MCP test.
    /// </summary>
    private static readonly Type[] WebTypes = typeof(BaseODataController).Assembly.GetTypes();

    /// <summary>
    /// Keeps concrete controller classes whose namespace starts with ns, compared ordinally, so
    /// sub-namespaces are included and abstract base controllers are skipped.
    /// </summary>
    private static IEnumerable<Type> Controllers(string ns) => WebTypes.Where(t =>
        !t.IsAbstract && typeof(ControllerBase).IsAssignableFrom(t) && t.Namespace?.StartsWith(ns, StringComparison.Ordinal) == true);

    [Fact]
    public async Task Every_resource_a_controller_permission_names_is_in_the_permission_catalog()
    {
        // Permission codes the registry knows, compared case-sensitively, so a resource that
        // differs from a code only in case counts as missing.
        var catalog = new BeasBusiness.Others.Permissions.PermissionRegistry().GetAll().Select(p => p.Code).ToHashSet(StringComparer.Ordinal);
        // Built with empty AuthorizationOptions; it is asked only for the policy names the
        // controllers carry.
        var provider = new PermissionPolicyProvider(Microsoft.Extensions.Options.Options.Create(new AuthorizationOptions()));

        // Sorted and deduplicated, so a resource named on several actions of one controller is
        // reported once, and the message reads the same on every run.
        var missing = new SortedSet<string>(StringComparer.Ordinal);
        foreach (var controller in Controllers("ValdaVex.Controllers"))
        {
            // Public methods, inherited ones included, plus the class itself, so both action-level
            // and controller-level attributes count; only policies carrying the permission prefix
            // are resolved.
            var attributes = controller.GetMethods().Cast<MemberInfo>().Append(controller)
                .SelectMany(m => m.GetCustomAttributes<AuthorizeAttribute>(true))
                .Where(a => a.Policy?.StartsWith(RequirePermissionAttribute.PolicyPrefix, StringComparison.Ordinal) == true);
            foreach (var attribute in attributes)
            {
                var policy = await provider.GetPolicyAsync(attribute.Policy!);
                // Single fails the test when a resolved policy holds no PermissionRequirement or
                // more than one.
                foreach (var resource in policy!.Requirements.OfType<PermissionRequirement>().Single().Resources)
                {
                    if (!catalog.Contains(resource))
                        missing.Add($"{controller.Name}: {resource}");
                }
            }
        }

        Assert.True(missing.Count == 0, string.Join("\n", missing));
    }

    [Fact]
    public void No_two_actions_answer_the_same_verb_and_route()
    {
        // Two built copies of one endpoint (an old controller beside its renamed successor) make
        // routing throw AmbiguousMatchException on every request to it. Parameter names do not
        // tell routes apart; their constraints do.
        static string Normalize(string template) => string.Join('/', template.Trim('/').Split('/')
            .Select(s => s.StartsWith('{') ? "{" + (s.Contains(':') ? s[s.IndexOf(':')..] : "}") : s.ToLowerInvariant()));

        // As MVC reads them: the routes of the nearest class in the chain that declares any.
        static IEnumerable<string> ControllerRoutes(Type? type)
        {
            // Walks from the controller up through its base classes; inherit false keeps each
            // class's own attributes apart, and the first class that declares any wins, so a
            // subclass's routes hide its base's routes instead of adding to them.
            for (; type != null; type = type.BaseType)
            {
                var own = type.GetCustomAttributes<RouteAttribute>(false).Select(r => r.Template).ToList();
                if (own.Count > 0)
                    return own;
            }
            // With no route anywhere in the chain, the caller falls back to an empty prefix
            // through DefaultIfEmpty.
            return [];
        }

        // Every verb of an action is paired with every template of its HTTP method and Route
        // attributes. A null template stands for the bare prefix unless the action has its own
        // Route. A template starting with '/' or '~/' ignores the prefix, and any other one is
        // joined to it. Example: class route api/Items with [HttpGet("{id:int}")] gives "GET
        // api/items/{:int}", and another action's [HttpGet("/API/items/{key:int}")] normalizes to
        // the same key, so both are reported.
        var routes = Controllers("ValdaVex.Controllers")
            .SelectMany(c => c.GetMethods(BindingFlags.Public | BindingFlags.Instance).SelectMany(m =>
                m.GetCustomAttributes<HttpMethodAttribute>(true).SelectMany(h => h.HttpMethods).SelectMany(verb =>
                    ControllerRoutes(c).DefaultIfEmpty("").SelectMany(prefix =>
                        m.GetCustomAttributes<HttpMethodAttribute>(true).Select(h => h.Template)
                            .Concat(m.GetCustomAttributes<RouteAttribute>(true).Select(r => r.Template))
                            .Where(t => t != null || !m.IsDefined(typeof(RouteAttribute)))
                            .Select(t => t is null ? prefix : t.StartsWith('/') || t.StartsWith("~/") ? t.TrimStart('~') : prefix + "/" + t)
                            .Distinct()
                            .Select(template => (Key: verb + " " + Normalize(template), Action: c.Name + "." + m.Name))))))
            .GroupBy(r => r.Key)
            .Where(g => g.Select(r => r.Action).Distinct().Count() > 1)
            .Select(g => g.Key + ": " + string.Join(", ", g.Select(r => r.Action).Distinct()))
            .ToList();

        // Only keys reached by two or more distinct Class.Method names are listed, so one action
        // answering under several verbs or routes is never flagged against itself.
        Assert.True(routes.Count == 0, string.Join("\n", routes));
    }

    [Fact]
    public void Every_optimistic_concurrency_attribute_names_one_mapped_table_and_the_actions_key_parameters()
    {
        // The filter reads a missing key parameter as null, which never finds the record, and the
        // record version throws on a table mapped by no entity or a key of the wrong arity.
        var options = Microsoft.Extensions.Options.Options.Create(new BeasBusiness.Data.BeasDbOptions { Provider = "HANA", Server = "localhost:5432", User = "beas", Password = "beas" });
        // Only the EF model of this context is read; no query is sent.
        using var db = new BeasBusiness.Data.BeasDbContext(new Microsoft.EntityFrameworkCore.DbContextOptions<BeasBusiness.Data.BeasDbContext>(),
            new BeasBusiness.Others.Tenant.TenantProvider(new Microsoft.AspNetCore.Http.HttpContextAccessor(), options), options);
        var entities = db.Model.GetEntityTypes().ToList();

        var faults = new List<string>();
        var checkedActions = 0;
        foreach (var action in Controllers("ValdaVex.Controllers").SelectMany(c => c.GetMethods()))
        {
            // Filters are picked by implementation type name; Arguments[0] must be the table name
            // and Arguments[1] the key parameter names, or the casts throw and fail the test.
            foreach (var attribute in action.GetCustomAttributes<TypeFilterAttribute>(true).Where(a => a.ImplementationType.Name == "OptimisticConcurrencyFilter"))
            {
                checkedActions++;
                var table = (string)attribute.Arguments![0]!;
                var keys = (string[])attribute.Arguments[1]!;
                var where = $"{action.DeclaringType!.Name}.{action.Name} ({table})";
                // Key names match parameter names ignoring case, so key "maintenanceNumber" is
                // satisfied by a parameter named MaintenanceNumber.
                var parameters = action.GetParameters().Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
                faults.AddRange(keys.Where(k => !parameters.Contains(k)).Select(k => $"{where}: no parameter '{k}'"));
                // Table names compare ignoring case; zero or several mapping entities are both
                // faults, and with exactly one, its primary key column count must equal the number
                // of key names.
                var mapped = entities.Where(e => string.Equals(Microsoft.EntityFrameworkCore.RelationalEntityTypeExtensions.GetTableName(e), table, StringComparison.OrdinalIgnoreCase)).ToList();
                if (mapped.Count != 1)
                    faults.Add($"{where}: mapped by {mapped.Count} entities");
                else if (mapped[0].FindPrimaryKey()!.Properties.Count != keys.Length)
                    faults.Add($"{where}: {mapped[0].FindPrimaryKey()!.Properties.Count}-column key, {keys.Length} key parameters");
            }
        }

        // Keeps the test from passing with nothing checked, for example when no action carries the
        // filter or its type name no longer matches.
        Assert.True(checkedActions > 0);
        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    [Fact]
    public void Every_entity_set_the_odata_query_tool_offers_is_served_by_a_renriza_controller()
    {
        // beas_odata_query takes the RENRIZA model's entity sets as the list of what it can query
        // and calls GET api/renriza/{set} on this program for each.
        var served = Controllers("ValdaVex.Controllers")
            .Where(c => c.GetMethods().Any(m => m.GetCustomAttributes<HttpGetAttribute>().Any(a => a.Template is null)))
            .SelectMany(c => c.GetCustomAttributes<RouteAttribute>(false).Select(r => r.Template.TrimEnd('/')))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // The served set holds the class-level routes, with any trailing slash trimmed, of
        // controllers that have a GET action without its own template, so only a GET answered at
        // the controller path itself counts. Each set then needs "api/renriza/" plus its name
        // among them, ignoring case; set Languages, for example, is served by a controller routed
        // api/renriza/languages/.
        var unserved = BeasBusiness.Data.ODataEdmModel.GetRenrizaEdmModel().EntityContainer.EntitySets()
            .Select(s => s.Name)
            .Where(name => !served.Contains("api/renriza/" + name))
            .ToList();

        Assert.True(unserved.Count == 0, string.Join(", ", unserved));
    }

    [Fact]
    public void The_mcp_server_registers_every_tool_prompt_and_resource_the_code_declares()
    {
        // Mcp:Enabled is the only setting handed to AddBeasMcpServer.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Mcp:Enabled"] = "true" })
            .Build();
        var services = new ServiceCollection().AddLogging().AddHttpContextAccessor();
        services.AddBeasMcpServer(configuration);
        using var provider = services.BuildServiceProvider();

        // Scans types carrying the type-level attribute and all their methods of any visibility,
        // instance or static, and takes the name the member attribute gives; attributes with no
        // name set are dropped by OfType<string>.
        static IEnumerable<string> Declared<TType, TMember>(Func<TMember, string?> name)
            where TType : Attribute where TMember : Attribute
            => WebTypes.Where(t => t.GetCustomAttribute<TType>() != null)
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                .Select(m => m.GetCustomAttribute<TMember>())
                .OfType<TMember>()
                .Select(name)
                .OfType<string>();

        var tools = provider.GetServices<McpServerTool>().Select(t => t.ProtocolTool.Name).ToList();
        // Catches a tool name registered twice even when it is also declared twice, which the
        // ordered comparison alone would accept.
        Assert.Equal(tools.Count, tools.Distinct().Count());
        // Both sides are ordered, so registration order does not matter, but each declared name
        // must appear exactly as often as it is registered.
        Assert.Equal(Declared<McpServerToolTypeAttribute, McpServerToolAttribute>(a => a.Name).Order(), tools.Order());
        Assert.Contains("beas_odata_query", tools);

        var prompts = provider.GetServices<McpServerPrompt>().Select(p => p.ProtocolPrompt.Name).Order();
        Assert.Equal(Declared<McpServerPromptTypeAttribute, McpServerPromptAttribute>(a => a.Name).Order(), prompts);
        // Resources are matched by their URI template rather than by a name.
        var resources = provider.GetServices<McpServerResource>().Select(r => r.ProtocolResourceTemplate.UriTemplate).ToList();
        Assert.Equal(Declared<McpServerResourceTypeAttribute, McpServerResourceAttribute>(a => a.UriTemplate).Order(), resources.Order());
    }
}
