/*
 * Tests time receipts on work orders that the tests write themselves. The first test books, reads
 * and deletes a receipt through the HTTP API. Before that it puts the station, personnel and order
 * rows in place through WithCompanyAsync, and afterwards it removes the order through
 * RemoveOrderAsync. The defaults tests call ITimeReceiptsRepository.GetDefaultsAsync directly for
 * refused inputs and for the open quantity of an operation. Blank fills the text columns that a
 * written row leaves null.
 */
using System.Net;
using System.Net.Http.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysStation;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using Enterprise.Tests.Outbound;
using Enterprise.Tests.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.TimeAndMaintenance;

/// <summary>Time receipts through the web API and its services, with the stand-in engine (stubs/BeasEngine).</summary>
[Collection(StandInHost.Collection)]
public class TimeReceiptTests
{
    /// <summary>
    /// One random DocEntry, from 950000 to 989999, is shared by the class. The defaults test uses
    /// DocEntry + 1, and the refusal test uses DocEntry + 50000.
    /// </summary>
    private static readonly int DocEntry = 950_000 + Random.Shared.Next(40_000);

    [Fact]
    public async Task A_time_receipt_booked_through_the_api_is_read_back_and_its_deletion_clears_the_order_work_time()
    {
        await using var host = new StandInHost();
        using var manager = await host.SignedInAsync();
        await WithCompanyAsync(host, async db =>
        {
            // The station and personnel rows are added only when absent and are never deleted
            // here, so they stay between runs.
            if (!await db.BeasSysStations.AnyAsync(s => s.StationId == Environment.MachineName))
                db.BeasSysStations.Add(new BeasSysStationDB { StationId = Environment.MachineName, DiApiUser = "manager", DiApiPassword = "manager" });
            if (!await db.Personnel.AnyAsync(p => p.PersId == "TR1"))
                db.Personnel.Add(Blank(new PersonnelDB { PersId = "TR1", Name1 = "time receipt test" }));
            // The order starts with Worktime 99, so the zero checked after the deletion shows that
            // the value was summed again.
            AddOrder(db);
            await db.SaveChangesAsync();
        });
        try
        {
            var booked = await StandInHost.OkJsonAsync(manager.PostAsJsonAsync("/api/renriza/TimeReceipts", new
            {
                DocEntry, LineNumber = 1, LineNumber2 = 10, PersonnelId = "TR1", Duration = 45m, QuantityGood = 2m,
                ValuationDate = DateTime.Today
            }));
            var number = StandInHost.Prop(booked, "SystemNumber").GetInt32();
            Assert.True(number > 0);
            Assert.Equal(DocEntry, StandInHost.Prop(booked, "DocEntry").GetInt32());

            var read = await StandInHost.OkJsonAsync(manager.GetAsync($"/api/renriza/TimeReceipts/{number}"));
            // The id is trimmed before comparing, so padding in the returned value does not
            // matter.
            Assert.Equal("TR1", StandInHost.Prop(read, "PersonnelId").GetString()!.Trim());

            using var deleted = await manager.DeleteAsync($"/api/renriza/TimeReceipts/{number}");
            // The response body is the failure message, so a refused deletion shows the server's
            // reason.
            Assert.True(deleted.IsSuccessStatusCode, await deleted.Content.ReadAsStringAsync());
            await WithCompanyAsync(host, async db =>
            {
                Assert.False(await db.ProductionTimes.AnyAsync(t => t.BuchNrId == number));
                // The order's booked work time is summed again without the deleted receipt.
                Assert.Equal(0m, (await db.WorkOrders.AsNoTracking().SingleAsync(o => o.DocEntry == DocEntry)).Worktime);
            });
        }
        finally
        {
            // Runs in a fresh scope even when an assertion above failed.
            await WithCompanyAsync(host, RemoveOrderAsync);
        }
    }

    [Fact]
    public async Task Defaults_refuse_a_barcode_that_is_no_number_a_request_without_operation_and_an_unknown_operation()
    {
        await using var host = new StandInHost();
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        var service = scope.ServiceProvider.GetRequiredService<ITimeReceiptsRepository>();

        var barcode = await Assert.ThrowsAsync<RenrizaOperationException>(() => service.GetDefaultsAsync(null, null, null, "12a", null));
        Assert.Equal(400, barcode.StatusCode);
        // A blank barcode, with no order, line or operation, also gives 400.
        var nothing = await Assert.ThrowsAsync<RenrizaOperationException>(() => service.GetDefaultsAsync(null, null, null, " ", null));
        Assert.Equal(400, nothing.StatusCode);
        // DocEntry + 50000 is a number no test here writes, so the operation is unknown and the
        // answer is 404.
        var unknown = await Assert.ThrowsAsync<RenrizaOperationException>(() => service.GetDefaultsAsync(DocEntry + 50_000, 1, 10, null, null));
        Assert.Equal(404, unknown.StatusCode);
    }

    [Fact]
    public async Task Defaults_of_an_operation_give_its_planned_quantity_less_what_is_booked()
    {
        await using var host = new StandInHost();
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // Never committed, so the order and receipt below are rolled back when tx is disposed and
        // need no cleanup.
        await using var tx = await db.Database.BeginTransactionAsync();
        AddOrder(db, DocEntry + 1);
        db.ProductionTimes.Add(Blank(new ProductionTimeDB { BuchNrId = DocEntry + 1, BelnrId = DocEntry + 1, BelposId = 1, PosId = 10, Zeit = 10m, MengeGut = 3m }));
        await db.SaveChangesAsync();

        var defaults = await scope.ServiceProvider.GetRequiredService<ITimeReceiptsRepository>().GetDefaultsAsync(DocEntry + 1, 1, 10, null, null);

        // The line plans 5 and 3 are booked, so 5 - 3 = 2 is open.
        Assert.Equal(5m, defaults.PlannedQuantity);
        Assert.Equal(2m, defaults.OpenQuantity);
        Assert.Equal("WO-TR", defaults.ItemCode);
    }

    private static void AddOrder(BeasDbContext db, int? docEntry = null)
    {
        // Without an argument the class-wide DocEntry is used, which is the one RemoveOrderAsync
        // deletes.
        var order = docEntry ?? DocEntry;
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = order, Worktime = 99m }));
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB
        {
            DocEntry = order, LineNumber = 1, ItemCode = "WO-TR", QuantityPlanned = 5m, DeliveryDate = DateTime.Today
        }));
        // An active routing line ("J") with PosId 10, the operation that the tests book and query.
        db.WorkOrderRoutings.Add(Blank(new WorkOrderRoutingDB { DocEntry = order, LineNumber = 1, PosId = 10, SortId = 10, Active = "J" }));
    }

    /// <summary>The company schema keeps text columns NOT NULL; rows written here give them empty text.</summary>
    private static T Blank<T>(T row)
    {
        // Only properties of the static type T are filled, and only those still null, so values
        // the caller set stay.
        foreach (var p in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(row) is null))
            p.SetValue(row, "");
        return row;
    }

    private static async Task RemoveOrderAsync(BeasDbContext db)
    {
        // Receipts first, then routings and positions, then the order row. Only the class-wide
        // DocEntry is removed.
        await db.ProductionTimes.Where(t => t.BelnrId == DocEntry).ExecuteDeleteAsync();
        await db.WorkOrderRoutings.Where(o => o.DocEntry == DocEntry).ExecuteDeleteAsync();
        await db.WorkOrdersPositions.Where(p => p.DocEntry == DocEntry).ExecuteDeleteAsync();
        await db.WorkOrders.Where(o => o.DocEntry == DocEntry).ExecuteDeleteAsync();
    }

    private static async Task WithCompanyAsync(StandInHost host, Func<BeasDbContext, Task> work)
    {
        // Each call opens its own scope and so its own context, so the checks after the API calls
        // read fresh rows rather than tracked ones.
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        await work(scope.ServiceProvider.GetRequiredService<BeasDbContext>());
    }
}
