using BeasBusiness.Data;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.System.Audit;
using BeasBusiness.Services.Implementations.System.Permissions;
using BeasBusiness.Services.Implementations.Views.MrpDashboard;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Engines;

/// <summary>
/// Permission resolution, the audit trail and the MRP dashboard through the program's own classes, on the PostgreSQL stand-in
/// for the company database; each test writes its rows inside a transaction it rolls back.
/// </summary>
public class EngineRulesTests
{
    private static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddInMemoryCollection(StandInSettings())
        .AddEnvironmentVariables()
        .Build();

    private static string Company => Settings["STANDIN_COMPANY"] ?? "SBODEMO";

    [Fact]
    public async Task Groups_grant_their_highest_level_and_the_users_own_rows_override_them()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await using var tx = await db.Database.BeginTransactionAsync();
        db.SapUsers.Add(new SapUserDB { UserId = 9901, UserCode = "perm.test", Superuser = "N" });
        db.SapUserGroupMemberships.AddRange(
            new SapUserGroupMembershipDB { UserId = 9901, GroupId = 9901 },
            new SapUserGroupMembershipDB { UserId = 9901, GroupId = 9902 });
        db.GroupPermissions.AddRange(
            new GroupPermissionDB { GroupId = 9901, PermissionCode = "t.items", Level = "R" },
            new GroupPermissionDB { GroupId = 9902, PermissionCode = "t.items", Level = "F" },
            new GroupPermissionDB { GroupId = 9901, PermissionCode = "t.orders", Level = "F" },
            new GroupPermissionDB { GroupId = 9902, PermissionCode = "t.stock", Level = "F" },
            new GroupPermissionDB { GroupId = 9903, PermissionCode = "t.other", Level = "F" });
        db.UserPermissions.AddRange(
            new UserPermissionDB { UserId = 9901, PermissionCode = "t.orders", Level = "N" },
            new UserPermissionDB { UserId = 9901, PermissionCode = "t.stock", Level = "R" },
            new UserPermissionDB { UserId = 9901, PermissionCode = "t.reports", Level = "R" });
        await db.SaveChangesAsync();

        var levels = (await scope.ServiceProvider.GetRequiredService<PermissionResolutionService>()
            .ResolveEffectivePermissionsAsync("perm.test")).Levels;

        Assert.Equal("F", levels["t.items"]);
        Assert.False(levels.ContainsKey("t.orders"));
        Assert.Equal("R", levels["t.stock"]);
        Assert.Equal("R", levels["t.reports"]);
        Assert.False(levels.ContainsKey("t.other"));
    }

    [Fact]
    public async Task An_unknown_user_resolves_to_no_permissions()
    {
        using var scope = Scope();
        var resolved = await scope.ServiceProvider.GetRequiredService<PermissionResolutionService>()
            .ResolveEffectivePermissionsAsync("no.such.user");

        Assert.False(resolved.IsSuperuser);
        Assert.Empty(resolved.Levels);
    }

    [Fact]
    public async Task A_change_to_an_audited_entity_writes_a_chained_audit_record()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        var configs = scope.ServiceProvider.GetRequiredService<AuditConfigsService>();
        await using var tx = await db.Database.BeginTransactionAsync();
        await configs.EnsureRegistryEntriesAsync();
        await configs.UpdateAsync("GroupPermission", new() { IsEnabled = true });

        db.GroupPermissions.Add(new GroupPermissionDB { GroupId = 9911, PermissionCode = "t.audit", Level = "R" });
        await db.SaveChangesAsync();
        var row = await db.GroupPermissions.SingleAsync(g => g.GroupId == 9911);
        row.Level = "F";
        await db.SaveChangesAsync();

        var logs = await db.AuditLogs.AsNoTracking().Where(l => l.EntityName == "GroupPermission")
            .OrderBy(l => l.SequenceNumber).ToListAsync();
        Assert.Equal(2, logs.Count);
        Assert.Contains("9911", logs[0].EntityKey);
        Assert.NotEqual(logs[0].Operation, logs[1].Operation);
        Assert.Contains("LEVEL", (logs[1].ChangedProperties ?? "").ToUpperInvariant());
        Assert.Equal(logs[0].Hash, logs[1].PreviousHash);
    }

    [Fact]
    public async Task A_failed_save_leaves_no_audit_record_for_a_later_save()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        var configs = scope.ServiceProvider.GetRequiredService<AuditConfigsService>();
        await using var tx = await db.Database.BeginTransactionAsync();
        await configs.EnsureRegistryEntriesAsync();
        await configs.UpdateAsync("GroupPermission", new() { IsEnabled = true });
        db.GroupPermissions.Add(new GroupPermissionDB { GroupId = 9912, PermissionCode = "t.audit", Level = "R" });
        await db.SaveChangesAsync();

        db.ChangeTracker.Clear();
        db.GroupPermissions.Add(new GroupPermissionDB { GroupId = 9912, PermissionCode = "t.audit", Level = "F" });
        await Assert.ThrowsAnyAsync<DbUpdateException>(() => db.SaveChangesAsync());
        db.ChangeTracker.Clear();
        db.MrpScenarios.Add(new MrpScenarioDB { Id = 9912, Description = "test" });
        await db.SaveChangesAsync();

        Assert.Equal(1, await db.AuditLogs.CountAsync(l => l.EntityName == "GroupPermission" && l.EntityKey.Contains("9912")));
    }

    [Fact]
    public async Task The_mrp_dashboard_of_a_scenario_sums_its_demand_by_customer_and_source()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await using var tx = await db.Database.BeginTransactionAsync();
        db.MrpScenarios.Add(new MrpScenarioDB { Id = 9901, Description = "test" });
        db.MrpResults.AddRange(
            new MrpResultDB { ScenarioId = 9901, ItemCode = "T-A", ItemVersion = "", SalesDemand = 7, OnHand = 2, Balance = -5 },
            new MrpResultDB { ScenarioId = 9901, ItemCode = "T-B", ItemVersion = "", PurchaseInflow = 4, OnHand = 0, Balance = 4 });
        db.MrpDetails.AddRange(
            new MrpDetailDB { ScenarioId = 9901, ItemCode = "T-A", Version = "", Position = 1, Art = "A", Name = "Customer X", SalesDemand = 3, Date = DateTime.Today },
            new MrpDetailDB { ScenarioId = 9901, ItemCode = "T-A", Version = "", Position = 2, Art = "A", Name = "Customer X", SalesDemand = 4, Date = DateTime.Today },
            new MrpDetailDB { ScenarioId = 9901, ItemCode = "T-B", Version = "", Position = 1, Art = "B", TableRef = "OPOR", PurchaseInflow = 4, Date = DateTime.Today });
        await db.SaveChangesAsync();

        var summary = await scope.ServiceProvider.GetRequiredService<MrpDashboardService>().GetSummaryAsync(9901, CancellationToken.None);

        var customer = Assert.Single(summary!.DemandCustomers);
        Assert.Equal("Customer X", customer.Label);
        Assert.Equal(7m, customer.Quantity);
        Assert.Equal(2, customer.Lines);
        Assert.Equal(4m, summary.SupplySources.Sum(s => s.Quantity));
    }

    private static IServiceScope Scope()
    {
        var services = new ServiceCollection();
        services.AddHttpContextAccessor();
        services.AddLogging();
        services.Configure<BeasDbOptions>(Settings.GetSection("Database"));
        services.AddSingleton<IAuditableEntityRegistry, AuditableEntityRegistry>();
        services.AddSingleton<IAuditConfigCache, AuditConfigCache>();
        services.AddScoped<IAuditContext, AuditContext>();
        services.AddScoped<AuditInterceptor>();
        services.AddSingleton<IPermissionRegistry, PermissionRegistry>();
        services.AddDbContext<BeasDbContext>();
        services.AddScoped<TenantProvider>();
        services.AddScoped<PermissionResolutionService>();
        services.AddScoped<AuditConfigsService>();
        services.AddScoped<MrpDashboardService>();
        var scope = services.BuildServiceProvider().CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Company);
        return scope;
    }

    /// <summary>The stand-ins' settings as scripts/standins.sh wrote them (.run/standins.env), for runs outside test.sh.</summary>
    private static Dictionary<string, string?> StandInSettings()
    {
        var settings = new Dictionary<string, string?>();
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var file = Path.Combine(dir.FullName, ".run", "standins.env");
            if (!File.Exists(file)) continue;
            foreach (var line in File.ReadAllLines(file).Where(l => l.Contains('=')))
                settings[line[..line.IndexOf('=')].Replace("__", ":")] = line[(line.IndexOf('=') + 1)..];
            break;
        }
        return settings;
    }
}
