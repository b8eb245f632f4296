/*
 * Drives the QC order transfer repository end to end through the test host's services. Each test
 * signs in to the Service Layer, builds a request scope whose HTTP user carries that session, and
 * seeds an order with its batch item, warehouses and batch stock inside that scope's database
 * transaction. It then calls the repository resolved from the same scope, so the uncommitted seed
 * rows are visible to it. The login must come first because SignedIn needs the session id. Random
 * item codes and keys keep one run's rows and posted documents apart from earlier runs.
 */
using System.Security.Claims;
using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System.Auth;
using Enterprise.Tests.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.QcTransfer;

/// <summary>
/// The QC order transfer through the API host's registrations: the order, its batch stock and the
/// warehouses are written in the scope's transaction (rolled back), the documents are posted to the
/// Service Layer stand-in (they stay, so each run takes an order number of its own).
/// </summary>
public class QcOrderTransferTests(WebApiJobsTests.Host factory) : IClassFixture<WebApiJobsTests.Host>
{
    /// <summary>
    /// Company used for the login and the tenant override; the STANDIN_COMPANY environment variable
    /// wins, otherwise the fixed fallback name applies.
    /// </summary>
    private static readonly string Company = Environment.GetEnvironmentVariable("STANDIN_COMPANY") ?? "SBODEMO";

    [Fact]
    public async Task Transferring_the_whole_quantity_posts_a_stock_transfer_and_books_the_order()
    {
        // The login runs in its own scope and only the session id carries over; disposing this
        // signed-in scope at the end of the test disposes the context and with it the uncommitted
        // seed transaction.
        using var scope = SignedIn(await ServiceLayerLoginAsync());
        // Planned quantity and batch stock are equal, so transferring all 10 is within both
        // limits.
        var (docEntry, code) = await SeedAsync(scope, planned: 10, stock: 10);
        var service = scope.ServiceProvider.GetRequiredService<IQcOrderTransferRepository>();

        // The target is the second seeded warehouse (code + "G"), while the source is the order's
        // OriginalWarehouse, which is the item code itself.
        var result = await service.TransferAsync(docEntry, new QcOrderTransferRequestDto { Quantity = 10, ToWarehouse = code + "G" });

        Assert.True(result.StockTransferDocEntry > 0);
        // The tuple compares quantity and booking state in one assertion; MaterialTransfer comes
        // back as the enum's int value.
        Assert.Equal((10m, (int)QcOrderMaterialTransfer.Transferred), (result.TransferredQuantity, result.MaterialTransfer));
        var info = await service.GetTransferInfoAsync(docEntry);
        // With 10 of 10 planned moved, the info reports 10 good and nothing remaining.
        Assert.Equal((10m, 10m, 0m), (info.PlannedQuantity, info.GoodQuantity, info.RemainingQuantity));
        var document = Assert.Single(await service.GetExistingDocumentsAsync(docEntry));
        // The single listed document must carry object type 67, the DocEntry just posted, the full
        // quantity and the seeded source and target warehouses.
        Assert.Equal(("Transfer", 67, result.StockTransferDocEntry, 10m, code, code + "G"),
            (document.DocumentType, document.ObjectType, document.DocEntry, document.Quantity, document.FromWarehouse, document.ToWarehouse));
    }

    [Fact]
    public async Task More_than_the_batch_stock_in_the_source_warehouse_is_refused_before_posting()
    {
        using var scope = SignedIn(await ServiceLayerLoginAsync());
        // Only 4 units of the batch lie in the source warehouse while 10 are planned, so a request
        // for 5 exceeds the stock but not the plan.
        var (docEntry, code) = await SeedAsync(scope, planned: 10, stock: 4);
        var service = scope.ServiceProvider.GetRequiredService<IQcOrderTransferRepository>();

        var refused = await Assert.ThrowsAsync<ArgumentException>(() =>
            service.TransferAsync(docEntry, new QcOrderTransferRequestDto { Quantity = 5, ToWarehouse = code + "G" }));

        // The message names the stock as the upper bound, and the absence of any document shows
        // the check runs before anything is posted.
        Assert.Contains("at most 4", refused.Message);
        Assert.Empty(await service.GetExistingDocumentsAsync(docEntry));
    }

    [Fact]
    public async Task A_booked_order_and_the_source_warehouse_as_target_are_refused()
    {
        using var scope = SignedIn(await ServiceLayerLoginAsync());
        var (docEntry, code) = await SeedAsync(scope, planned: 10, stock: 10);
        var service = scope.ServiceProvider.GetRequiredService<IQcOrderTransferRepository>();

        // The same-warehouse target is tried while the order is still TransferRequired, so this
        // refusal comes from the warehouse check and not from the booked state.
        var same = await Assert.ThrowsAsync<ArgumentException>(() =>
            service.TransferAsync(docEntry, new QcOrderTransferRequestDto { Quantity = 1, ToWarehouse = code }));
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        (await db.QcOrders.SingleAsync(o => o.DocEntry == docEntry)).MaterialTransfer = (int)QcOrderMaterialTransfer.Transferred;
        await db.SaveChangesAsync();
        // A valid target now fails only because the order is booked, and with
        // InvalidOperationException rather than ArgumentException.
        var booked = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            service.TransferAsync(docEntry, new QcOrderTransferRequestDto { Quantity = 1, ToWarehouse = code + "G" }));

        Assert.Contains("identical to the source", same.Message);
        Assert.Contains("already booked", booked.Message);
    }

    [Fact]
    public async Task The_warehouse_proposal_takes_the_items_rule_for_rejected_stock_and_the_default_warehouse_otherwise()
    {
        using var scope = SignedIn(await ServiceLayerLoginAsync());
        var (docEntry, code) = await SeedAsync(scope, planned: 10, stock: 10);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        (await db.Items.SingleAsync(i => i.ItemCode == code)).DefaultWarehouse = code + "G";
        // An item-type ("I") rule line keyed by the item code for document type QCBAD; the
        // rejected proposal must return its warehouse, bin and rule id.
        db.WarehouseRuleLines.Add(new() { Code = code, Type = "I", LineId = 1, SortId = 1, DocType = "QCBAD", RuleId = "R1", ToWarehouseCode = "REJECT", ToBinCode = "B1" });
        await db.SaveChangesAsync();
        var service = scope.ServiceProvider.GetRequiredService<IQcOrderTransferRepository>();

        var rejected = await service.GetWarehouseProposalAsync(docEntry, rejected: true);
        var accepted = await service.GetWarehouseProposalAsync(docEntry, rejected: false);

        Assert.Equal(("REJECT", "B1", "R1", code, "I"), (rejected.ToWarehouse, rejected.ToBin, rejected.RuleId, rejected.RuleCode, rejected.RuleType));
        // Without a rule for accepted stock the proposal falls back to the item's default
        // warehouse and leaves RuleId empty.
        Assert.Equal((code + "G", ""), (accepted.ToWarehouse, accepted.RuleId));
    }

    private async Task<string> ServiceLayerLoginAsync()
    {
        // A throwaway scope just for the login; the scope that runs the test is created later by
        // SignedIn.
        using var scope = factory.Services.CreateScope();
        var login = await scope.ServiceProvider.GetRequiredService<IAuthRepository>().LoginSBO(Company, "manager", "manager");
        // The login error becomes the assertion message, so a failed sign-in shows its reason
        // instead of failing later on a null session.
        Assert.True(login.Success, login.Error);
        return login.SessionId!;
    }

    /// <summary>A request scope of the host whose user carries the Service Layer session.</summary>
    private IServiceScope SignedIn(string sessionId)
    {
        var scope = factory.Services.CreateScope();
        // Points this scope's TenantProvider at the test company.
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Company);
        // Code that reads the user through IHttpContextAccessor gets this hand-made context, whose
        // SapSessionId claim holds the session from the login.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("SapSessionId", sessionId)], "ServiceLayer")),
        };
        return scope;
    }

    /// <summary>
    /// An open QC order that requires a transfer, for a batch item of its own, with the batch's stock in
    /// the QC (source) warehouse and a plain target warehouse (code + "G").
    /// </summary>
    private static async Task<(int DocEntry, string Code)> SeedAsync(IServiceScope scope, decimal planned, decimal stock)
    {
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // The transaction is left open on the scoped context and never committed; it ends when the
        // caller disposes the scope.
        await db.Database.BeginTransactionAsync();
        // "Q" plus five hex characters of a GUID gives a six-character code per run, used as item
        // code, source warehouse code and charge id.
        var code = "Q" + Guid.NewGuid().ToString("N")[..5];
        // DocEntry and AbsEntry are drawn from 1,000,000,000 to int.MaxValue − 1, since Next's
        // upper bound is exclusive; a clash with an existing row is unlikely but not excluded.
        var docEntry = Random.Shared.Next(1_000_000_000, int.MaxValue);
        db.Items.Add(new ItemDB { ItemCode = code, ItemName = "qc transfer test", InventoryItem = "Y", ManageBatchNumbers = "Y" });
        db.Warehouses.AddRange(Warehouse(code), Warehouse(code + "G"));
        var absEntry = Random.Shared.Next(1_000_000_000, int.MaxValue);
        // One batch, LOT1; its per-warehouse stock is the BatchNumberWarehouses row below, placed
        // only in the source warehouse.
        db.BatchNumbers.Add(new BatchNumberDB { AbsEntry = absEntry, ItemCode = code, SysNumber = 1, DistNumber = "LOT1", Status = "0" });
        db.BatchNumberWarehouses.Add(new BatchNumberWarehouseDB { AbsEntry = absEntry, ItemCode = code, SysNumber = 1, WhsCode = code, Quantity = stock });
        // The order names batch LOT1 and the source warehouse, is open (ClosedFlag N) and starts
        // as TransferRequired, the state the refusal test later overwrites with Transferred.
        db.QcOrders.Add(new QcOrderDB
        {
            ChargeId = code, DocumentNumber = 1, NodeId = "0", DocEntry = docEntry, ItemCode = code, BatchNumber = "LOT1",
            ClosedFlag = "N", Quantity = planned, OriginalWarehouse = code, MaterialTransfer = (int)QcOrderMaterialTransfer.TransferRequired,
        });
        await db.SaveChangesAsync();
        return (docEntry, code);
    }

    private static WarehouseDB Warehouse(string code)
    {
        // B1 keeps a warehouse's text fields blank rather than empty.
        var warehouse = new WarehouseDB { WhsCode = code };
        // Every writable string property still null after construction is set to an empty string,
        // so no text column is written as null; WhsCode, already set, is left alone.
        foreach (var field in typeof(WarehouseDB).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(warehouse) is null))
            field.SetValue(warehouse, "");
        (warehouse.WhsName, warehouse.Inactive, warehouse.BinActivated) = ("qc transfer test", "N", "N");
        return warehouse;
    }
}
