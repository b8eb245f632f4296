/*
 * Checks, by reflection over the services assembly, two rules that the scanning registration
 * depends on. ScannedServices gives both tests their set of classes: public, non-nested and
 * concrete, in a namespace that starts with one of the scanned prefixes (so sub-namespaces count
 * too), and implementing at least one interface whose namespace starts with
 * BeasBusiness.Services.Repositories.
 */
using System.Reflection;
using BeasBusiness.Services.Implementations.Entities.PostCalculations;

namespace Enterprise.Tests.Services;

/// <summary>
/// The web API registers every class in BeasBusiness.Services.Implementations.Entities/Views with
/// Scrutor (AsImplementedInterfaces), so each such service must offer DI exactly one public
/// constructor, and no repository interface may end up with two implementations.
/// </summary>
public class ServiceRegistrationRulesTests
{
    private static readonly string[] ScannedNamespaces =
    [
        "BeasBusiness.Services.Implementations.Entities",
        "BeasBusiness.Services.Implementations.Views",
    ];

    private static IEnumerable<Type> ScannedServices() =>
        typeof(PostCalculationRunGate).Assembly.GetTypes()
            .Where(t => t is { IsClass: true, IsAbstract: false, IsPublic: true } && !t.IsNested
                && ScannedNamespaces.Any(ns => t.Namespace?.StartsWith(ns, StringComparison.Ordinal) == true)
                && t.GetInterfaces().Any(i => i.Namespace?.StartsWith("BeasBusiness.Services.Repositories", StringComparison.Ordinal) == true));

    [Fact]
    public void EveryScannedService_HasExactlyOnePublicConstructor()
    {
        // Offenders are listed by full name, so a failing run names every class with no public
        // instance constructor or with several.
        var offenders = ScannedServices()
            .Where(t => t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Length != 1)
            .Select(t => t.FullName)
            .ToList();
        Assert.Empty(offenders);
    }

    [Fact]
    public void NoRepositoryInterface_IsImplementedByTwoScannedServices()
    {
        // Each service is paired with each repository interface it implements, and the pairs are
        // grouped by interface. Any group of two or more becomes a line such as "IFoo: A, B" in
        // the failure message.
        var doubles = ScannedServices()
            .SelectMany(t => t.GetInterfaces()
                .Where(i => i.Namespace?.StartsWith("BeasBusiness.Services.Repositories", StringComparison.Ordinal) == true)
                .Select(i => (Interface: i, Service: t)))
            .GroupBy(x => x.Interface)
            .Where(g => g.Count() > 1)
            .Select(g => $"{g.Key.Name}: {string.Join(", ", g.Select(x => x.Service.Name))}")
            .ToList();
        Assert.Empty(doubles);
    }
}
