/*
 * Runs entity services against the company database without the web host. Each test opens a
 * Company, which builds a small service provider holding only the database context and the tenant
 * provider. The Company sets the tenant and begins a transaction that DisposeAsync ends without a
 * commit, so nothing a test writes is kept. Services are created directly from the context, with
 * null for their other dependencies. Rows pass through Filled before they are added, and the
 * calendar week preview runs without the database at all.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WageType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.Entities.FactoryCalendar;
using BeasBusiness.Services.Implementations.Entities.Personnel;
using BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;
using BeasBusiness.Services.Implementations.Entities.PersonnelOrders;
using BeasBusiness.Services.Implementations.Entities.Resources;
using BeasBusiness.Services.Implementations.Entities.Warehouses;
using BeasBusiness.Services.Implementations.Entities.WageTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Services;

/// <summary>
/// Resources, warehouses, personnel rights, wage types and the factory calendar on the demo company
/// (PostgreSQL standing in for SAP HANA); each test's rows are rolled back.
/// </summary>
public class ResourcesAndTimesTests
{
    [Fact]
    public async Task A_resource_is_read_through_Get_with_a_filter()
    {
        // Disposing c at the end of the test rolls back the transaction, together with the rows
        // added below.
        await using var c = await Company.OpenAsync();
        c.Db.Resources.AddRange(new ResourceDB { Code = "TRRES1", Description = "Press one" }, new ResourceDB { Code = "TRRES2" });
        await c.Db.SaveChangesAsync();

        // Get returns a query, so the filter runs in the database when the list is read.
        var found = await new ResourcesService(c.Db, null!, null!).Get().Where(r => r.Code == "TRRES1").ToListAsync();

        Assert.Equal("Press one", Assert.Single(found).Description);
    }

    [Fact]
    public async Task The_dispatch_list_of_a_resource_carries_its_planned_interruption_with_no_hours()
    {
        await using var c = await Company.OpenAsync();
        c.Db.Resources.Add(new ResourceDB { Code = "TRRES3" });
        c.Db.ResourceDowntimes.AddRange(
            new ResourceDowntimeDB { ResourceCode = "TRRES3", InternalNumber = 1, ResourceType = "resource", StatusId = 1, ReasonInfo = "Service", DateFrom = new DateTime(2026, 3, 2) },
            new ResourceDowntimeDB { ResourceCode = "TRRES3", InternalNumber = 2, ResourceType = "resource", StatusId = 0, ReasonInfo = "Cancelled" });
        await c.Db.SaveChangesAsync();

        var dispatches = await new ResourcesService(c.Db, null!, null!).GetDispatchesAsync("TRRES3");

        // Of the two downtimes, only the row with StatusId 1 comes back. The one with StatusId 0
        // is left out.
        var interruption = Assert.Single(dispatches);
        Assert.Equal("Service", interruption.Description);
        Assert.Equal(0m, interruption.TimeHours);
    }

    [Fact]
    public async Task Only_the_finished_goods_receipt_warehouse_is_flagged()
    {
        await using var c = await Company.OpenAsync();
        c.Db.Warehouses.AddRange(Filled(new WarehouseDB { WhsCode = "TRWH1" }), Filled(new WarehouseDB { WhsCode = "TRWH2" }));
        // Existing rows for this variable are removed first, so the row added next is its only
        // value.
        c.Db.BeasSysSetup.RemoveRange(c.Db.BeasSysSetup.Where(s => s.VariableId == "mw_fertzugangwhscode"));
        c.Db.BeasSysSetup.Add(new BeasSysSetupDB { User = "", VariableId = "mw_fertzugangwhscode", Value = "TRWH2" });
        await c.Db.SaveChangesAsync();

        var rows = await new WarehousesService(c.Db).Get().Where(w => w.WhsCode.StartsWith("TRWH")).OrderBy(w => w.WhsCode).ToListAsync();

        // Ordered by code, the rows are TRWH1 then TRWH2. Only the warehouse the setting names is
        // flagged.
        Assert.Equal([false, true], rows.Select(w => w.IsProductionReceiptWarehouse));
    }

    [Fact]
    public async Task A_persons_work_order_bookings_are_listed_with_their_type_name_and_cancel_state()
    {
        await using var c = await Company.OpenAsync();
        c.Db.TimeOperators.Add(Filled(new TimeOperatorDB { Code = "Q", Name = "Setup" }));
        // Two bookings of type Q at the same position: TRP3's with Cancel 1, and TRP4's with none.
        c.Db.ProductionTimes.AddRange(
            Filled(new ProductionTimeDB { BuchNrId = 987601, PersId = "TRP3", Typ = "Q", BelnrId = 1, BelposId = 1, PosId = 10, Cancel = 1 }),
            Filled(new ProductionTimeDB { BuchNrId = 987602, PersId = "TRP4", Typ = "Q", BelnrId = 1, BelposId = 1, PosId = 10 }));
        await c.Db.SaveChangesAsync();

        // The person id is passed with spaces around it and still matches only TRP3's booking.
        var rows = new PersonnelOrdersService(c.Db).Get(" TRP3 ").ToList();

        var booking = Assert.Single(rows);
        // Typ Q yields the name of time operator Q, Cancel 1 becomes true, and PosId 10 becomes
        // the text 10.
        Assert.Equal((987601, "Setup", true, "10"), (booking.BuchNrId, booking.TypeName, booking.Canceled, booking.OpSequence));
    }

    [Fact]
    public async Task Edit_rights_of_an_unknown_person_are_refused_and_a_user_listed_twice_is_refused()
    {
        await using var c = await Company.OpenAsync();
        c.Db.Personnel.Add(Filled(new PersonnelDB { PersId = "TRP1" }));
        await c.Db.SaveChangesAsync();
        var service = new PersonnelEditRightsService(c.Db);

        // A person with no row gives EntityNotFoundException, even with an empty list.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => service.ReplaceAsync("NO-SUCH-P", [], "tester"));
        // The user codes manager and " MANAGER" count as the same user, so case and the leading
        // space are ignored when duplicates are checked.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.ReplaceAsync("TRP1",
            [new PersonnelEditRightDto { PersId = "TRP1", UserCode = "manager" }, new PersonnelEditRightDto { PersId = "TRP1", UserCode = " MANAGER" }], "tester"));
    }

    [Fact]
    public async Task A_wage_type_a_person_uses_cannot_be_deleted()
    {
        await using var c = await Company.OpenAsync();
        c.Db.WageTypes.Add(Filled(new WageTypeDB { WageType = "TRWT" }));
        c.Db.Personnel.Add(Filled(new PersonnelDB { PersId = "TRP2", WageType = "TRWT" }));
        await c.Db.SaveChangesAsync();

        // UsedBy names the table that still uses the wage type.
        var thrown = await Assert.ThrowsAsync<EntityInUseException>(() => new WageTypesService(c.Db).DeleteAsync("TRWT"));
        Assert.Contains("PERSONNEL", thrown.UsedBy);
    }

    [Theory]
    [InlineData(1, 53, 52)] // ISO weeks: 1 January 2027 (a Friday) still belongs to week 53 of 2026
    [InlineData(2, 1, 1)]   // Sunday weeks holding 1 January: 2027 starts in week 1 and its last days are week 1 of 2028
    public void The_year_preview_numbers_its_first_and_last_week_by_the_calendar_system(int system, int firstWeek, int lastWeek)
    {
        // The preview is computed from the year and the week system alone: all three of the
        // service's dependencies are null, and so are the last two arguments.
        var preview = new FactoryCalendarService(null!, null!, null!).PreviewYear(2027, system, null, null);

        Assert.Equal((firstWeek, lastWeek), (preview.FirstWeek, preview.LastWeek));
    }

    [Fact]
    public async Task A_rule_counting_holidays_as_workdays_gives_a_holiday_full_soll_but_not_a_free_weekend_day()
    {
        await using var c = await Company.OpenAsync();
        c.Db.Personnel.Add(Filled(new PersonnelDB { PersId = "TRP4" }));
        c.Db.PeriodRules.Add(Filled(new PeriodRuleDB { StdRglId = "TRHW", HolidayWorkDay = 1 }));
        // From 1 March 2091, TRP4 follows rule TRHW with Sollstunden 8.
        c.Db.PersonnelRuleWorkingTimes.Add(Filled(new PersonnelRuleWorkingTimeDB { PersId = "TRP4", VonDatum = new DateTime(2091, 3, 1), StdRglId = "TRHW", Sollstunden = 8m }));
        // Friday 2 March 2091 is a full workday, Saturday the 3rd a free day, Monday the 5th a holiday.
        foreach (var (day, percent, info) in new[] { (2, 100m, ""), (3, 0m, ""), (5, 0m, "Holiday") })
            c.Db.FactoryCalendars.Add(Filled(new FactoryCalendarDB { DayNumber = day, DateId = new DateTime(2091, 3, day), WorkingDay = percent, DayPatternId = "", Info = info }));
        await c.Db.SaveChangesAsync();

        // TRP4's data for 2 to 5 March is loaded once. Soll computes one day at a time from it,
        // with a new resolver on each call.
        var data = await FdcDataSetLoader.LoadAsync(c.Db, "TRP4", new DateTime(2091, 3, 2), new DateTime(2091, 3, 5));
        int? Soll(int day) => FdcRosterCalculator.CalculateDay(data, data.CreateResolver(), "TRP4", new DateTime(2091, 3, day), new DateTime(2091, 3, day)).PlanMinutes;

        // Eight hours give 480 minutes on the full workday, and the free Saturday gives 0. The
        // holiday also has WorkingDay 0, yet it gets the full 480 because the rule's
        // HolidayWorkDay is 1.
        Assert.Equal((480, 0, 480), (Soll(2), Soll(3), Soll(5)));
    }

    /// <summary>Blank text in every unset non-nullable text column, which the company schema declares NOT NULL.</summary>
    private static T Filled<T>(T row)
    {
        // Only writable string properties that are still null are examined, and only those whose
        // annotation is non-nullable get an empty string. So string? properties stay null, and
        // values already set, such as PersId, are kept.
        var nullability = new System.Reflection.NullabilityInfoContext();
        foreach (var p in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(row) is null))
            if (nullability.Create(p).WriteState == System.Reflection.NullabilityState.NotNull) p.SetValue(row, "");
        return row;
    }

    /// <summary>
    /// The constructor is private, so OpenAsync is the only way to get a Company, and every
    /// instance has its transaction begun.
    /// </summary>
    private sealed class Company : IAsyncDisposable
    {
        /// <summary>
        /// Environment variables are added after the file's values, so they override them.
        /// </summary>
        private static readonly IConfiguration Settings = new ConfigurationBuilder()
            .AddInMemoryCollection(StandInSettings()).AddEnvironmentVariables().Build();

        private readonly ServiceProvider provider;
        private readonly IServiceScope scope;
        private IDbContextTransaction? transaction;

        public BeasDbContext Db { get; }

        private Company()
        {
            // A provider of its own, holding only what the context needs here: the HTTP context
            // accessor, the Database section bound to BeasDbOptions, the context and a scoped
            // TenantProvider.
            var services = new ServiceCollection();
            services.AddHttpContextAccessor();
            services.Configure<BeasDbOptions>(Settings.GetSection("Database"));
            services.AddDbContext<BeasDbContext>();
            services.AddScoped<TenantProvider>();
            provider = services.BuildServiceProvider();
            scope = provider.CreateScope();
            // The tenant is set on the scope's TenantProvider before the context is resolved from
            // the same scope.
            scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Settings["STANDIN_COMPANY"] ?? "SBODEMO");
            Db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        }

        public static async Task<Company> OpenAsync()
        {
            var company = new Company();
            company.transaction = await company.Db.Database.BeginTransactionAsync();
            return company;
        }

        /// <summary>
        /// The transaction is disposed without a commit, which rolls back the test's rows. Then the
        /// scope disposes the context, and the provider is disposed last.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (transaction is not null) await transaction.DisposeAsync();
            scope.Dispose();
            await provider.DisposeAsync();
        }

        /// <summary>
        /// Walks up from the build output to the first directory holding .run/standins.env and
        /// reads only that file; if none is found, the result is empty. Each line containing '=' is
        /// split at its first '=', and __ in the key becomes ':', so A__B=x=y gives key A:B and
        /// value x=y.
        /// </summary>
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
}
