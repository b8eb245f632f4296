/*
 * Exercises entity services directly against a real BeasDbContext. WithDb builds a small container
 * with the context, its options and the tenant provider, sets the tenant, opens a transaction and
 * runs the test body. Each body seeds rows with T_-prefixed keys and queries a service it
 * constructs over that context. The transaction is never committed, so disposing it when WithDb
 * ends discards every seeded row. Connection settings come from the file found by StandInSettings,
 * overridden by environment variables.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.ItemPrice;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.Entities.BeasProtokolls;
using BeasBusiness.Services.Implementations.Entities.BusinessPartners;
using BeasBusiness.Services.Implementations.Entities.DowntimeReasons;
using BeasBusiness.Services.Implementations.Entities.InterruptionReasons;
using BeasBusiness.Services.Implementations.Entities.ItemPrices;
using BeasBusiness.Services.Implementations.Entities.Items.OperationTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Services;

/// <summary>
/// Rules of the entity services A–M (and the ones reading shared tables) on the demo company that
/// scripts/test.sh brings up; each test writes inside a transaction that is rolled back.
/// </summary>
public class EntityRulesA_MTests
{
    /// <summary>
    /// Environment variables are added last, so they override values read from the file.
    /// </summary>
    private static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddInMemoryCollection(StandInSettings())
        .AddEnvironmentVariables()
        .Build();

    // --- interruption reasons: CFL visibility, key handling ---

    [Fact]
    public async Task Cfl_shows_only_active_reasons_whose_filters_name_the_context()
    {
        await WithDb(async db =>
        {
            // Four reasons cover a wildcard base type, a matching resource list, a non-matching
            // resource and an inactive one (flag N rather than J).
            db.InterruptionReasons.AddRange(
                Reason("T_ALL", active: "J", baseType: "all", resources: null),
                Reason("T_LIST", active: "J", baseType: "MACHINE", resources: "M01, M02"),
                Reason("T_OTHER", active: "J", baseType: null, resources: "M03"),
                Reason("T_OFF", active: "N", baseType: null, resources: null));
            await db.SaveChangesAsync();
            var service = new InterruptionReasonsService(db);

            // Keeping only T_ ids stops existing reasons from affecting the result; for context
            // MACHINE and resource M02, T_ALL (base type all) and T_LIST (M02 in its list)
            // qualify, while T_OTHER lists only M03 and T_OFF is inactive.
            var ids = await service.GetForCfl("MACHINE", "", "M02").Select(r => r.ReasonId).Where(id => id.StartsWith("T_")).ToListAsync();
            // For base type TOOL, T_LIST drops out because its base type is MACHINE, leaving only
            // T_ALL.
            var forTool = await service.GetForCflDropdown("TOOL", "", "M02").Select(r => r.ReasonId).Where(id => id.StartsWith("T_")).ToListAsync();

            // Order() makes the check independent of the service's sort.
            Assert.Equal(["T_ALL", "T_LIST"], ids.Order());
            Assert.Equal(["T_ALL"], forTool);
        });
    }

    [Fact]
    public async Task Creating_a_reason_whose_trimmed_id_exists_is_refused_and_updating_an_unknown_one_is_not_found()
    {
        await WithDb(async db =>
        {
            var service = new InterruptionReasonsService(db);
            await service.CreateAsync(new InterruptionReasonDto { ReasonId = "T_DUP" }, "tester");

            // The id is trimmed before the existence check, so " T_DUP " clashes with the T_DUP
            // created above.
            var duplicate = await Assert.ThrowsAsync<AlreadyExistsException>(() => service.CreateAsync(new InterruptionReasonDto { ReasonId = " T_DUP " }, "tester"));
            // Updating a missing key throws EntityNotFoundException instead of creating the row.
            await Assert.ThrowsAsync<EntityNotFoundException>(() => service.UpdateAsync("T_NONE", new InterruptionReasonDto { ReasonId = "T_NONE" }, "tester"));

            Assert.Contains("T_DUP", duplicate.Message);
        });
    }

    [Fact]
    public async Task Downtime_reasons_read_the_interruption_reason_table()
    {
        await WithDb(async db =>
        {
            db.InterruptionReasons.Add(Reason("T_SHARED", active: "J", baseType: null, resources: null));
            await db.SaveChangesAsync();

            // A row written through InterruptionReasons is found by key through
            // DowntimeReasonsService, so both read the same table.
            var read = await new DowntimeReasonsService(db).GetByKeyAsync("T_SHARED");

            Assert.NotNull(read);
        });
    }

    // --- operation types: duplicate keys ---

    [Fact]
    public async Task Creating_an_operation_type_with_a_taken_code_names_the_record_type()
    {
        await WithDb(async db =>
        {
            db.OperationTypes.Add(new OperationTypeDB { Code = "T_OP" });
            await db.SaveChangesAsync();

            // The padded code is trimmed before the duplicate check, and the message starts with
            // the record type and the trimmed code.
            var thrown = await Assert.ThrowsAsync<AlreadyExistsException>(() =>
                new OperationTypesService(db).CreateAsync(new OperationTypeDto { Code = " T_OP " }, "tester"));

            Assert.StartsWith("Operation type 'T_OP'", thrown.Message);
        });
    }

    // --- protocol log: paging bounds and filters ---

    [Fact]
    public async Task Recent_protocol_entries_skip_deleted_rows_and_apply_the_priority_floor()
    {
        await WithDb(async db =>
        {
            // New numbers are taken above the current maximum (0 on an empty table), so the seeded
            // rows are the newest.
            int top = await db.BeasProtokolls.Select(p => (int?)p.Nr).MaxAsync() ?? 0;
            db.BeasProtokolls.AddRange(
                new BeasProtokollDB { Nr = top + 1, Priority = 5, Information = "kept" },
                new BeasProtokollDB { Nr = top + 2, Priority = 1, Information = "low" },
                new BeasProtokollDB { Nr = top + 3, Priority = 9, Information = "gone", Deleted = 1 });
            await db.SaveChangesAsync();

            // With minPriority 3, priority 5 stays, priority 1 falls below the floor, and the
            // Deleted = 1 row is left out although its priority 9 passes.
            var recent = await new BeasProtokollsService(db).GetRecentAsync(0, minPriority: 3);

            // The kept row comes first, as the remaining row with the highest Nr.
            Assert.Equal("kept", recent[0].Information);
            Assert.DoesNotContain(recent, p => p.Information == "gone" || p.Information == "low");
            // The result never holds more than DEFAULT_TOP rows.
            Assert.True(recent.Count <= BeasProtokollsService.DEFAULT_TOP);
        });
    }

    // --- business partners and special prices: joined reads ---

    [Fact]
    public async Task A_partner_reads_with_its_group_name_and_an_unknown_card_code_gives_null()
    {
        await WithDb(async db =>
        {
            // Group 901, joined by GroupCode, supplies the partner's GroupName.
            db.CardGroups.Add(new CardGroupDB { GroupCode = 901, GroupName = "Test group" });
            db.BusinessPartners.Add(new BusinessPartnerDB { CardCode = "T_C1", CardName = "Test", GroupCode = 901 });
            await db.SaveChangesAsync();
            var service = new BusinessPartnersService(db);

            Assert.Equal("Test group", (await service.GetByKeyAsync("T_C1"))?.GroupName);
            // An unknown card code gives null rather than throwing.
            Assert.Null(await service.GetByKeyAsync("T_NONE"));
        });
    }

    [Fact]
    public async Task A_special_price_without_period_lines_reads_once_with_the_header_dates()
    {
        await WithDb(async db =>
        {
            var from = new DateTime(2026, 1, 1);
            // T_I2 has no period lines, so it must read as one row with LineNum 0 and FromDate
            // taken from the header's ValidFrom.
            db.ItemSpecialPrices.Add(new ItemSpecialPriceDB { CardCode = "T_C2", ItemCode = "T_I2", Price = 10m, ValidFrom = from });
            db.ItemSpecialPrices.Add(new ItemSpecialPriceDB { CardCode = "T_C2", ItemCode = "T_I3", Price = 20m });
            // T_I3 has two period lines, so it reads as one row per line with PeriodPrice 18 and
            // 16; a header row would have a null PeriodPrice and fail the Value read below.
            db.ItemSpecialPricePeriods.Add(new ItemSpecialPricePeriodDB { CardCode = "T_C2", ItemCode = "T_I3", LineNum = 1, Price = 18m });
            db.ItemSpecialPricePeriods.Add(new ItemSpecialPricePeriodDB { CardCode = "T_C2", ItemCode = "T_I3", LineNum = 2, Price = 16m });
            await db.SaveChangesAsync();

            var rows = await new ItemPricesService(db).Get().Where(p => p.CardCode == "T_C2").ToListAsync();

            var plain = Assert.Single(rows, p => p.ItemCode == "T_I2");
            Assert.Equal((short)0, plain.LineNum);
            Assert.Equal(from, plain.FromDate);
            // Order() sorts the period prices, so 16 comes before 18 whatever the row order.
            Assert.Equal([16m, 18m], rows.Where(p => p.ItemCode == "T_I3").Select(p => p.PeriodPrice!.Value).Order());
        });
    }

    /// <summary>
    /// Sets only the fields the visibility filter looks at; a null filter means no filter value is
    /// stored.
    /// </summary>
    private static InterruptionReasonDB Reason(string id, string active, string? baseType, string? resources) => new()
    {
        ReasonId = id,
        Active = active,
        FilterBaseType = baseType,
        FilterResourceId = resources,
    };

    private static async Task WithDb(Func<BeasDbContext, Task> body)
    {
        var services = new ServiceCollection();
        services.AddHttpContextAccessor();
        // The Database section binds BeasDbOptions; file keys written with "__" reach it because
        // StandInSettings turns "__" into the ":" section separator.
        services.Configure<BeasDbOptions>(Settings.GetSection("Database"));
        services.AddDbContext<BeasDbContext>();
        services.AddScoped<TenantProvider>();
        await using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();
        // The tenant override is set on the scope's provider before the context is resolved from
        // the same scope.
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Settings["STANDIN_COMPANY"] ?? "SBODEMO");
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // The transaction is disposed without a commit once the body returns or throws, which
        // rolls back the seeded rows.
        await using var tx = await db.Database.BeginTransactionAsync();
        await body(db);
    }

    /// <summary>The stand-ins' settings as scripts/standins.sh wrote them (.run/standins.env), for runs outside test.sh.</summary>
    private static Dictionary<string, string?> StandInSettings()
    {
        var settings = new Dictionary<string, string?>();
        // Walks up from the test binary's directory and uses the first .run/standins.env found; if
        // there is none, the dictionary stays empty and only environment variables apply.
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
