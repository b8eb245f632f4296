using System.Security.Claims;
using BeasBusiness.Data;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.PostingPeriod;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.Entities.InventoryTransactions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using Enterprise.Tests.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Enterprise.Tests.Services;

/// <summary>
/// Inventory documents posted through the API host's services to the Service Layer stand-in (settings
/// from scripts/test.sh): the signed-in session reaches SAP, the document lands in the company tables,
/// and SAP's own refusal comes back to the operator.
/// </summary>
public class ServiceLayerPostingTests(WebApiJobsTests.Host factory) : IClassFixture<WebApiJobsTests.Host>
{
    private static readonly string Company = Environment.GetEnvironmentVariable("STANDIN_COMPANY") ?? "SBODEMO";

    [Fact]
    public async Task Goods_receipt_is_posted_to_sap_and_read_back_from_the_company()
    {
        using var scope = SignedIn(await ServiceLayerLoginAsync());
        var (item, warehouse) = await SeedAsync(scope);

        var result = await Transactions(scope).CreateGoodsReceiptAsync(Receipt(item, warehouse, 5), "manager");

        Assert.True(result.Posted, result.ReasonKey);
        var line = await WithDb(db => db.GoodsReceiptLines.AsNoTracking().SingleAsync(l => l.DocEntry == result.DocumentEntry));
        Assert.Equal((item, warehouse, 5m), (line.ItemCode, line.WhsCode, line.Quantity));
    }

    [Fact]
    public async Task Goods_issue_beyond_the_stock_is_refused_by_sap_and_shown_as_not_enough_stock()
    {
        using var scope = SignedIn(await ServiceLayerLoginAsync());
        var (item, warehouse) = await SeedAsync(scope);
        var service = Transactions(scope);
        Assert.True((await service.CreateGoodsReceiptAsync(Receipt(item, warehouse, 2), "manager")).Posted);

        var result = await service.CreateGoodsIssueAsync(new GoodsIssueRequestDto
            { TransactionType = "M", ItemCode = item, WarehouseCode = warehouse, Quantity = 3, Reference = "" });

        Assert.False(result.Posted);
        Assert.Equal(("INVENTORY_TRANSACTIONS.REFUSED_NOT_ENOUGH_STOCK", item, 1), (result.ReasonKey, result.ReasonDetail, result.LineNumber));
        Assert.False(await WithDb(db => db.GoodsIssueLines.AsNoTracking().AnyAsync(l => l.ItemCode == item)));
    }

    private static GoodsReceiptRequestDto Receipt(string item, string warehouse, decimal quantity) =>
        new() { TransactionType = "M", ItemCode = item, WarehouseCode = warehouse, Quantity = quantity, Reference = "" };

    /// <summary>A Service Layer session, signed in as the program signs in.</summary>
    private async Task<string> ServiceLayerLoginAsync()
    {
        using var scope = factory.Services.CreateScope();
        var login = await scope.ServiceProvider.GetRequiredService<IAuthRepository>().LoginSBO(Company, "manager", "manager");
        Assert.True(login.Success, login.Error);
        return login.SessionId!;
    }

    /// <summary>A request scope of the host whose user carries the session (set here, outside any await, so it flows to the caller).</summary>
    private IServiceScope SignedIn(string sessionId)
    {
        var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Company);
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("SapSessionId", sessionId)], "ServiceLayer")),
        };
        return scope;
    }

    /// <summary>
    /// The service as the controller gets it, from the host's registrations; the quality-order creation it also takes
    /// (QcOrderCreationService) is not in the build yet, so the controller itself can't be activated.
    /// </summary>
    private static InventoryTransactionsService Transactions(IServiceScope scope)
    {
        var sp = scope.ServiceProvider;
        return new(sp.GetRequiredService<BeasDbContext>(), sp.GetRequiredService<ISapServiceLayerClient>(), sp.GetRequiredService<IReservationsRepository>(),
            sp.GetRequiredService<ISystemSettingsRepository>(), sp.GetRequiredService<IBeasBinBookingRepository>(), null!,
            sp.GetRequiredService<ILogger<InventoryTransactionsService>>());
    }

    /// <summary>
    /// A stock item and a warehouse of their own, and an open posting period for today, in the scope's
    /// transaction, which is rolled back when the scope ends; what SAP posts stays.
    /// </summary>
    private static async Task<(string Item, string Warehouse)> SeedAsync(IServiceScope scope)
    {
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await db.Database.BeginTransactionAsync();
        var code = "T" + Guid.NewGuid().ToString("N")[..7];
        db.Items.Add(new ItemDB { ItemCode = code, ItemName = "posting test", InventoryItem = "Y" });
        // B1 keeps a warehouse's text fields blank rather than empty.
        var warehouse = new WarehouseDB { WhsCode = code };
        foreach (var field in typeof(WarehouseDB).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(warehouse) is null))
            field.SetValue(warehouse, "");
        (warehouse.WhsName, warehouse.Inactive) = ("posting test", "N");
        db.Warehouses.Add(warehouse);
        var today = DateTime.Today;
        if (!await db.PostingPeriods.AnyAsync(p => p.PeriodStatus != "Y" && p.PostingDateFrom <= today && p.PostingDateTo >= today))
            db.PostingPeriods.Add(new PostingPeriodDB
            {
                AbsoluteEntry = await db.PostingPeriods.MaxAsync(p => (int?)p.AbsoluteEntry) + 1 ?? 1, Code = today.ToString("yyyy-MM"), PeriodStatus = "N",
                PostingDateFrom = today.AddYears(-1), PostingDateTo = today.AddYears(1), DueDateFrom = today.AddYears(-1),
                DueDateTo = today.AddYears(1), TaxDateFrom = today.AddYears(-1), TaxDateTo = today.AddYears(1),
            });
        await db.SaveChangesAsync();
        return (code, code);
    }

    private static async Task<T> WithDb<T>(Func<BeasDbContext, Task<T>> body)
    {
        var services = new ServiceCollection();
        services.AddHttpContextAccessor();
        services.Configure<BeasDbOptions>(new ConfigurationBuilder().AddEnvironmentVariables().Build().GetSection("Database"));
        services.AddDbContext<BeasDbContext>();
        services.AddScoped<TenantProvider>();
        await using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Company);
        return await body(scope.ServiceProvider.GetRequiredService<BeasDbContext>());
    }
}
