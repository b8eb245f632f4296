/*
 * Exercises the N–Z entity services directly against a real BeasDbContext. Each test opens a
 * Company, which builds its own container, sets the tenant and starts a transaction on the
 * context. The test then seeds T-prefixed rows, constructs the service over Company.Db and checks
 * its reads. DisposeAsync ends the uncommitted transaction before tearing down the scope and the
 * provider. Settings come from the env file found above the test binaries, overridden by
 * environment variables.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.UdfConfig;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Implementations.Entities.QcBlockageReasons;
using BeasBusiness.Services.Implementations.Entities.ResourceGroups;
using BeasBusiness.Services.Implementations.Entities.Resources.ResourceCostRates;
using BeasBusiness.Services.Implementations.Entities.UdfConfigs;
using BeasBusiness.Services.Implementations.Entities.UnitsOfMeasure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Services;

/// <summary>
/// Rules of the entity services N-Z on the demo company (PostgreSQL standing in for SAP HANA).
/// Each test writes its rows inside a transaction that is rolled back.
/// </summary>
public class EntityRulesN_ZTests
{
    // ---- Resources: groups ----

    [Fact]
    public async Task A_resource_group_that_resources_point_at_cannot_be_deleted()
    {
        // await using makes the rollback happen even when an assertion fails.
        await using var c = await Company.OpenAsync();
        c.Db.ResourceGroups.Add(new ResourceGroupDB { Code = "TGRP1" });
        c.Db.Resources.Add(new ResourceDB { Code = "TRES1", Group = "TGRP1" });
        await c.Db.SaveChangesAsync();

        // Deleting a group that a resource still references throws EntityInUseException, whose
        // UsedBy names RESOURCE.
        var thrown = await Assert.ThrowsAsync<EntityInUseException>(() => new ResourceGroupsService(c.Db).DeleteAsync("TGRP1"));
        Assert.Contains("RESOURCE", thrown.UsedBy);
    }

    [Fact]
    public async Task The_group_list_filters_by_text_and_by_member_resource_and_counts_only_active_members()
    {
        await using var c = await Company.OpenAsync();
        c.Db.ResourceGroups.AddRange(new ResourceGroupDB { Code = "TGRPA", Description = "Alpha press" }, new ResourceGroupDB { Code = "TGRPB", Description = "Beta" });
        c.Db.Resources.AddRange(new ResourceDB { Code = "TRESA1", Group = "TGRPA", Active = "Y" }, new ResourceDB { Code = "TRESA2", Group = "TGRPA", Active = "N" });
        await c.Db.SaveChangesAsync();
        var service = new ResourceGroupsService(c.Db);

        // "lpha pr" matches only inside TGRPA's description "Alpha press", not any code, so the
        // search matches part of the description text.
        var bySearch = await service.Get(search: "lpha pr").ToListAsync();
        // Filtering by member TRESA2 finds its group even though TRESA2 itself is inactive.
        var byResource = await service.Get(resources: ["TRESA2"]).ToListAsync();

        var alpha = Assert.Single(bySearch);
        Assert.Equal("TGRPA", alpha.Code);
        // Of the two members only TRESA1 is active (Y), so the count is 1.
        Assert.Equal(1, alpha.ResourceCount);
        Assert.Equal("TGRPA", Assert.Single(byResource).Code);
    }

    // ---- Resources: cost rates ----

    [Fact]
    public async Task Cost_rates_of_an_unknown_resource_are_refused()
    {
        await using var c = await Company.OpenAsync();
        // An unknown resource code is refused with ArgumentException rather than answered with an
        // empty list.
        await Assert.ThrowsAsync<ArgumentException>(() => new ResourceCostRatesService(c.Db).GetForResourceAsync("NO-SUCH-RES"));
    }

    [Fact]
    public async Task Every_cost_rate_head_is_listed_and_only_the_resources_own_assignment_counts()
    {
        await using var c = await Company.OpenAsync();
        c.Db.Resources.AddRange(new ResourceDB { Code = "TRESC1" }, new ResourceDB { Code = "TRESC2" });
        c.Db.ResourceCostRateHeads.AddRange(new ResourceCostRateHeadDB { CostRateCode = "TCR1" }, new ResourceCostRateHeadDB { CostRateCode = "TCR2" });
        c.Db.ResourceCostRates.AddRange(
            new ResourceCostRateDB { ResourceCode = "TRESC1", CostRateCode = "TCR1", Overhead = 12.5m },
            new ResourceCostRateDB { ResourceCode = "TRESC2", CostRateCode = "TCR2", Overhead = 3m });
        await c.Db.SaveChangesAsync();

        // The padded code " TRESC1 " must still find the resource; the TCR filter hides cost rate
        // heads already in the company.
        var rows = (await new ResourceCostRatesService(c.Db).GetForResourceAsync(" TRESC1 ")).Where(r => r.CostRate.StartsWith("TCR")).ToList();

        // Both heads are listed in code order, although TCR2 is assigned only to TRESC2.
        Assert.Equal(["TCR1", "TCR2"], rows.Select(r => r.CostRate));
        Assert.True(rows[0].IsAssigned);
        Assert.Equal(12.5m, rows[0].Overhead);
        // TCR2 belongs to another resource, so for TRESC1 it is unassigned, with a null overhead
        // instead of TRESC2's 3.
        Assert.False(rows[1].IsAssigned);
        Assert.Null(rows[1].Overhead);
    }

    // ---- Quality: blockage reasons ----

    [Fact]
    public async Task A_blockage_reason_shows_its_group_only_when_the_group_exists()
    {
        await using var c = await Company.OpenAsync();
        // Group TQG1 exists with a bitmap and a colour; TQB2 points at TQGX, which is never
        // created.
        c.Db.QcGroups.Add(new QcGroupDB { Code = "TQG1", Bitmap = "bmp", ColorId = 4 });
        c.Db.QcBlockageReasons.AddRange(new QcBlockageReasonDB { Code = "TQB1", GroupId = "TQG1" }, new QcBlockageReasonDB { Code = "TQB2", GroupId = "TQGX" });
        await c.Db.SaveChangesAsync();

        var reasons = await new QcBlockageReasonsService(c.Db).Get().Where(r => r.Code.StartsWith("TQB")).OrderBy(r => r.Code).ToListAsync();

        // The first reason takes GroupExists and the colour from its group, while the second gets
        // GroupExists false and null group fields.
        Assert.True(reasons[0].GroupExists);
        Assert.Equal(4, reasons[0].GroupColorId);
        Assert.False(reasons[1].GroupExists);
        Assert.Null(reasons[1].GroupBitmap);
    }

    // ---- Units of measure ----

    [Fact]
    public async Task A_unit_without_stored_parameters_reads_with_two_decimals_and_a_stored_one_with_its_own()
    {
        await using var c = await Company.OpenAsync();
        // UomEntry values from 90001 up let the >= filter below separate the test units from
        // existing ones.
        c.Db.UnitsOfMeasure.AddRange(new UnitOfMeasureSapDB { UomEntry = 90001, UomCode = "TU1" }, new UnitOfMeasureSapDB { UomEntry = 90002, UomCode = "TU2" });
        // Only TU2 has a row in the second units table, with 4 decimals and a singular text.
        c.Db.UnitsOfMeasureBeas.Add(new UnitOfMeasureBeasDB { UomCode = "TU2", Decimals = 4m, TextSingular = "piece" });
        await c.Db.SaveChangesAsync();

        var units = await new UnitsOfMeasureService(c.Db, null!).Get().Where(u => u.UomEntry >= 90001).OrderBy(u => u.UomEntry).ToListAsync();

        // With no parameters row, TU1 reads 2 decimals and no singular text.
        Assert.Equal(2m, units[0].Decimals);
        Assert.Null(units[0].TextSingular);
        Assert.Equal(4m, units[1].Decimals);
        Assert.Equal("piece", units[1].TextSingular);
    }

    // ---- UDF settings ----

    [Fact]
    public async Task A_udf_setting_is_found_by_its_entity_and_field_key_and_a_key_without_field_finds_none()
    {
        await using var c = await Company.OpenAsync();
        c.Db.UdfConfigs.Add(new UdfConfigDB { EntityName = "TENT", FieldName = "UDF1", Label = "Colour", Visible = 1 });
        await c.Db.SaveChangesAsync();
        var service = new UdfConfigsService(c.Db);

        // The key is the entity and field name joined by "|", with spaces around each part
        // trimmed; Code comes back in compact form, and Name appends the label after ": ".
        var found = await service.GetByKeyAsync(" TENT | UDF1 ");

        Assert.Equal("TENT|UDF1", found!.Code);
        Assert.Equal("TENT|UDF1: Colour", found.Name);
        // A key with no "|" separator finds nothing and gives null.
        Assert.Null(await service.GetByKeyAsync("TENT"));
    }

    [Fact]
    public async Task A_batch_saves_new_udf_settings_under_the_entity_it_is_sent_for()
    {
        await using var c = await Company.OpenAsync();

        // Code, Name and EntityName are sent empty; the setting must be stored under the entity
        // passed as the first argument, TENT.
        var saved = await new UdfConfigsService(c.Db).BatchSaveAsync("TENT",
            [new UdfConfigDto { Code = "", Name = "", EntityName = "", FieldName = "UDF2", Label = "Size" }]);

        Assert.Equal("Size", Assert.Single(saved, s => s.FieldName == "UDF2").Label);
        // Checks that the row was written through the context inside the transaction, not only
        // returned in the list.
        Assert.True(await c.Db.UdfConfigs.AnyAsync(u => u.EntityName == "TENT" && u.FieldName == "UDF2"));
    }

    /// <summary>The demo company's BeasDbContext inside a transaction that is rolled back on dispose.</summary>
    private sealed class Company : IAsyncDisposable
    {
        /// <summary>
        /// Environment variables are added last, so they override file values.
        /// </summary>
        private static readonly IConfiguration Settings = new ConfigurationBuilder()
            .AddInMemoryCollection(StandInSettings())
            .AddEnvironmentVariables()
            .Build();

        private readonly ServiceProvider provider;
        private readonly IServiceScope scope;
        /// <summary>
        /// Assigned by OpenAsync; the null check in DisposeAsync covers the time before it is set.
        /// </summary>
        private IDbContextTransaction? transaction;

        public BeasDbContext Db { get; }

        /// <summary>
        /// The constructor is private, so OpenAsync is the only way in, and it starts the
        /// transaction.
        /// </summary>
        private Company()
        {
            var services = new ServiceCollection();
            services.AddHttpContextAccessor();
            services.Configure<BeasDbOptions>(Settings.GetSection("Database"));
            services.AddDbContext<BeasDbContext>();
            services.AddScoped<TenantProvider>();
            provider = services.BuildServiceProvider();
            scope = provider.CreateScope();
            // The tenant override is set before the context is resolved from the same scope;
            // STANDIN_COMPANY comes from the file or the environment, else the fixed fallback name
            // applies.
            scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Settings["STANDIN_COMPANY"] ?? "SBODEMO");
            Db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        }

        public static async Task<Company> OpenAsync()
        {
            var company = new Company();
            // Started right after construction; nothing here commits it.
            company.transaction = await company.Db.Database.BeginTransactionAsync();
            return company;
        }

        public async ValueTask DisposeAsync()
        {
            // Disposing the uncommitted transaction rolls it back; the scope then disposes the
            // context, and the provider goes last.
            if (transaction is not null) await transaction.DisposeAsync();
            scope.Dispose();
            await provider.DisposeAsync();
        }

        private static Dictionary<string, string?> StandInSettings()
        {
            var settings = new Dictionary<string, string?>();
            // Uses the first .run/standins.env found walking up from the test binary's directory;
            // if none exists, the dictionary stays empty and only environment variables apply.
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
}
