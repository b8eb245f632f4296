/*
 * Runs the program's data contexts, registered as Services registers them, against a live company
 * database. It lists companies through SapDbContext, switches BeasDbContext to a company through
 * TenantProvider's override, and checks how DatabaseErrors classifies a missing schema and a
 * not-null failure. Each test builds its own provider and scope. The override must be set on the
 * scope's TenantProvider before BeasDbContext is resolved from that scope.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item;
using BeasBusiness.Models.GridView;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Others.Tenant;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ValdaVex.Infrastructure.Data;

namespace Enterprise.Tests.Database;

/// <summary>
/// The company database as the web API joins it (the Database settings, AddDbContext, TenantProvider) on what
/// scripts/test.sh brings up: PostgreSQL standing in for SAP HANA, with the demo company made from the model.
/// </summary>
public class CompanyDatabaseTests
{
    /// <summary>
    /// Environment variables are added after the file's values, so a variable with the same key
    /// wins over the file.
    /// </summary>
    private static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddInMemoryCollection(StandInSettings())
        .AddEnvironmentVariables()
        .Build();

    /// <summary>
    /// STANDIN_COMPANY chooses the company; SBODEMO is used when it is unset.
    /// </summary>
    private static string Company => Settings["STANDIN_COMPANY"] ?? "SBODEMO";

    [Fact]
    public async Task The_demo_company_is_listed_and_its_schema_answers_through_the_program_contexts()
    {
        using var scope = Services().CreateScope();
        var companies = await scope.ServiceProvider.GetRequiredService<SapDbContext>().SBOCommon.Select(c => c.Database).ToListAsync();
        Assert.Contains(Company, companies);

        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // The provider this context runs on must be one that SapWorkOrderLink.UsesHanaNames
        // accepts.
        Assert.True(SapWorkOrderLink.UsesHanaNames(db.Database.ProviderName));
        Assert.Contains("manager", await db.SapUsers.Select(u => u.UserCode).ToListAsync());
        Assert.Equal("N", await db.SapUsers.Where(u => u.UserCode == "beas").Select(u => u.Superuser).SingleAsync());
        // Runs ItemMapper.FromDbToDto through a real query and filters on its output; the code
        // matches no item, so the result must be empty.
        Assert.Empty(await db.Items.Select(ItemMapper.FromDbToDto).Where(i => i.ItemCode == "no such item").ToListAsync());
    }

    [Fact]
    public async Task A_company_whose_schema_is_not_there_reads_as_a_missing_database()
    {
        using var scope = Services().CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride("NOSUCHCOMPANY");
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();

        // Record.ExceptionAsync hands back the exception instead of throwing it; the
        // null-forgiving below assumes the query fails.
        var thrown = await Record.ExceptionAsync(() => db.SapUsers.AnyAsync());

        Assert.True(DatabaseErrors.IsMissingDatabase(thrown!));
    }

    [Fact]
    public async Task A_null_into_a_column_that_must_hold_a_value_reads_as_a_null_violation()
    {
        using var scope = Services().CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // Never committed, so disposing the transaction rolls back anything the failed save might
        // have left.
        await using var tx = await db.Database.BeginTransactionAsync();
        // A 32-character "N" GUID cut to its first 20 characters gives a fresh Id on each run;
        // Name is forced to null to hit the column that must hold a value.
        db.GridViews.Add(new GridViewDB { Id = Guid.NewGuid().ToString("N")[..20], TableId = "t", Name = null!, OwnerCode = "manager", Visibility = "P" });

        var thrown = await Assert.ThrowsAsync<DbUpdateException>(() => db.SaveChangesAsync());

        Assert.True(DatabaseErrors.IsNullViolation(thrown));
        // The same exception must not also be taken for a missing database.
        Assert.False(DatabaseErrors.IsMissingDatabase(thrown));
    }

    private static ServiceProvider Services()
    {
        var services = new ServiceCollection();
        services.AddHttpContextAccessor();
        // Binds the Database section, so a file line such as Database__Provider=HANA arrives as
        // Database:Provider.
        services.Configure<BeasDbOptions>(Settings.GetSection("Database"));
        services.AddDbContext<BeasDbContext>();
        services.AddDbContext<SapDbContext>();
        // Scoped, so an override set in one scope reaches only the BeasDbContext resolved from
        // that same scope.
        services.AddScoped<TenantProvider>();
        return services.BuildServiceProvider();
    }

    /// <summary>The stand-ins' settings as scripts/standins.sh wrote them (.run/standins.env), for runs outside test.sh.</summary>
    private static Dictionary<string, string?> StandInSettings()
    {
        var settings = new Dictionary<string, string?>();
        // Walks up from the test binaries' directory to the file system root and uses the first
        // .run/standins.env it finds; if there is none, the dictionary stays empty and only
        // environment variables apply.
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
