using BeasBusiness.Data;
using Xunit.Abstractions;

namespace Enterprise.Tests.Web;

/// <summary>
/// The service provider Program.cs builds (every Add* registration, the real BeasDbContext on the
/// PostgreSQL stand-in) makes every service a controller's constructor takes.
/// </summary>
[Collection(WebHostCollection.Name)]
public class ServiceProviderTests(WebHost host, ITestOutputHelper output)
{
    [Fact]
    public void EveryControllerDependencyWithABuiltImplementationResolves()
    {
        var notBuilt = new SortedSet<string>();
        var faults = new List<string>();
        foreach (var (controller, reason) in host.UnresolvedControllers)
        {
            // A service whose implementation (or one of whose dependencies' implementations) is not
            // in the build is named apart from the other faults.
            var missing = controller.GetConstructors().SelectMany(c => c.GetParameters())
                .Select(p => p.ParameterType)
                .Concat(MentionedTypes(reason))
                .FirstOrDefault(t => !WebHost.HasImplementation(t));
            if (missing is not null) notBuilt.Add($"{controller.Name}: {missing.Name}");
            else faults.Add($"{controller.Name}: {reason}");
        }

        output.WriteLine($"{WebHost.Controllers().Count()} controllers; waiting for an implementation in the build ({notBuilt.Count}):");
        foreach (var line in notBuilt) output.WriteLine("  " + line);
        Assert.Empty(faults);
        Assert.Empty(notBuilt);
    }

    /// <summary>The service types named in a resolution error ("Unable to resolve service for type 'X'").</summary>
    private static IEnumerable<Type> MentionedTypes(string reason)
    {
        var assemblies = new[] { typeof(Program).Assembly, typeof(BeasDbContext).Assembly };
        foreach (var part in reason.Split('\'').Where((_, i) => i % 2 == 1))
            if (assemblies.Select(a => a.GetType(part)).FirstOrDefault(t => t is not null) is { } type)
                yield return type;
    }
}
