/*
 * Checks that the RequirePermission attributes on the RENRIZA controllers become policies that the
 * custom policy provider and handler evaluate against permission claims. A minimal container
 * holding only these two registrations evaluates hand-built principals against the class-level and
 * Cancel-level policy names read by reflection. A third test scans every RENRIZA controller type
 * and method and asks the provider directly for each policy's permission requirement.
 */
using System.Reflection;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using ValdaVex.Controllers.RENRIZA.TimeReceipts;
using ValdaVex.Infrastructure.Authorization;

namespace Enterprise.Tests.Renriza;

/// <summary>
/// The controllers' level names (View, Edit, ...) reach the permission handler as the level they mean.
/// </summary>
public class PermissionLevelTests
{
    /// <summary>
    /// Built once and shared by all tests; PermissionPolicyProvider replaces the default provider,
    /// so attribute policy names are resolved by it, and the registered handler decides the
    /// PermissionRequirement.
    /// </summary>
    private static readonly IAuthorizationService Authorization = new ServiceCollection()
        .AddLogging()
        .AddAuthorization()
        .AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>()
        .AddSingleton<IAuthorizationHandler, PermissionAuthorizationHandler>()
        .BuildServiceProvider()
        .GetRequiredService<IAuthorizationService>();

    /// <summary>
    /// The policy name the class-level attribute builds from its level name; if the attribute is
    /// missing, the test fails with an exception.
    /// </summary>
    private static string ClassPolicy => typeof(TimeReceiptActionsController).GetCustomAttribute<RequirePermissionAttribute>()!.Policy!;

    private static string CancelPolicy => typeof(TimeReceiptActionsController)
        .GetMethod(nameof(TimeReceiptActionsController.Cancel))!.GetCustomAttribute<RequirePermissionAttribute>()!.Policy!;

    /// <summary>
    /// Giving the identity the authentication type "test" makes the principal authenticated; only
    /// whether the policy succeeded is returned.
    /// </summary>
    private static async Task<bool> Allowed(string policy, params Claim[] claims)
        => (await Authorization.AuthorizeAsync(new ClaimsPrincipal(new ClaimsIdentity(claims, "test")), policy)).Succeeded;

    [Fact]
    public async Task View_needs_read_and_Edit_needs_full_control_of_the_resource()
    {
        var read = new Claim("Perm:production-times", "R");
        var full = new Claim("Perm:production-times", "F");

        // A read grant on production-times passes the class policy but not Cancel's; full control
        // passes Cancel.
        Assert.True(await Allowed(ClassPolicy, read));
        Assert.False(await Allowed(CancelPolicy, read));
        Assert.True(await Allowed(CancelPolicy, full));
    }

    [Fact]
    public async Task No_grant_or_another_resource_is_refused_and_a_superuser_passes()
    {
        // An empty principal and a full grant on another resource are refused, while the
        // IsSuperuser claim alone passes.
        Assert.False(await Allowed(ClassPolicy));
        Assert.False(await Allowed(CancelPolicy, new Claim("Perm:items", "F")));
        Assert.True(await Allowed(CancelPolicy, new Claim("IsSuperuser", "true")));
    }

    [Fact]
    public async Task Every_permission_attribute_of_the_RENRIZA_controllers_asks_for_read_or_full_control()
    {
        // The provider is built directly with default options, outside the container.
        var provider = new PermissionPolicyProvider(Microsoft.Extensions.Options.Options.Create(new AuthorizationOptions()));
        // Collects attributes declared on each type and its methods (inherit false); every
        // AuthorizeAttribute subtype counts, and Distinct drops policy names shared by several
        // actions.
        var policies = typeof(TimeReceiptActionsController).Assembly.GetTypes()
            .Where(t => t.Namespace?.StartsWith("ValdaVex.Controllers.RENRIZA", StringComparison.Ordinal) == true)
            .SelectMany(t => t.GetMethods().Cast<MemberInfo>().Append(t))
            .SelectMany(m => m.GetCustomAttributes<AuthorizeAttribute>(false))
            .Select(a => a.Policy!)
            .Distinct()
            .ToList();

        Assert.NotEmpty(policies);
        foreach (var name in policies)
        {
            // Each policy must carry exactly one PermissionRequirement, with a level of Read or
            // FullControl and at least one resource.
            var requirement = Assert.Single((await provider.GetPolicyAsync(name))!.Requirements.OfType<PermissionRequirement>());
            Assert.Contains(requirement.RequiredLevel, new[] { BeasBusiness.Models.Permission.AccessLevel.Read, BeasBusiness.Models.Permission.AccessLevel.FullControl });
            Assert.NotEmpty(requirement.Resources);
        }
    }
}
