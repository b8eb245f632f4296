/*
 * Blocks expiring batches through the API host's registrations. One test signs in to the Service
 * Layer and puts that session into an HttpContext user built in code. It then commits an item with
 * one batch that expired yesterday and one expiring in ten days, and blocks with a 5-day window:
 * only the expired batch may be reported and get status "1". The other test checks that windows of
 * -1 and 36501 are refused.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.QcExpiringBatch;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System.Auth;
using Enterprise.Tests.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.QcTransfer;

/// <summary>
/// Blocking expiring batches through the API host's registrations: the batches are written (and
/// committed, since the Service Layer stand-in patches them on its own connection), then removed.
/// </summary>
public class QcExpiringBatchesTests(WebApiJobsTests.Host factory) : IClassFixture<WebApiJobsTests.Host>
{
    /// <summary>
    /// STANDIN_COMPANY chooses the company for both the login and the tenant override; without it
    /// "SBODEMO" is used.
    /// </summary>
    private static readonly string Company = Environment.GetEnvironmentVariable("STANDIN_COMPANY") ?? "SBODEMO";

    [Fact]
    public async Task An_expired_batch_is_blocked_in_sap_and_one_expiring_after_the_window_is_not()
    {
        // "E" plus five hex characters gives a six-character code that serves as the item code and
        // also as the warehouse code.
        var code = "E" + Guid.NewGuid().ToString("N")[..5];
        // The upper bound of Next is exclusive, so expired is at most int.MaxValue - 2, and
        // expired + 1 for the second batch cannot overflow.
        var expired = Random.Shared.Next(1_000_000_000, int.MaxValue - 1);
        // The login runs in its own scope first; its session id then signs in the scope used for
        // the rest of the test.
        using var scope = SignedIn(await ServiceLayerLoginAsync());
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        db.Items.Add(new ItemDB { ItemCode = code, ItemName = "expiry test", InventoryItem = "Y", ManageBatchNumbers = "Y" });
        Batch(db, code, expired, "OLD", DateTime.Today.AddDays(-1));
        Batch(db, code, expired + 1, "NEW", DateTime.Today.AddDays(10));
        await db.SaveChangesAsync();
        try
        {
            // With a 5-day window, yesterday's expiry falls inside it and the one ten days ahead
            // does not.
            var result = await scope.ServiceProvider.GetRequiredService<IQcExpiringBatchesRepository>().BlockAsync(5);

            var blocked = Assert.Single(result.Blocked, b => b.ItemCode == code);
            // The batch is reported in the warehouse named after the item, with its stock of 3.
            Assert.Equal(("OLD", code, 3m), (blocked.DistNumber, blocked.WhsCode, blocked.Quantity));
            Assert.DoesNotContain(result.Failed, b => b.ItemCode == code);
            var status = await db.BatchNumbers.AsNoTracking().Where(b => b.ItemCode == code).OrderBy(b => b.AbsEntry).Select(b => b.Status).ToListAsync();
            // In AbsEntry order the expired batch comes first and reads "1"; the later one keeps
            // "0".
            Assert.Equal(["1", "0"], status);
        }
        finally
        {
            // Origin and warehouse rows go before the batches they refer to, and the item goes
            // last.
            await db.QcOriginBatches.Where(b => b.ItemCode == code).ExecuteDeleteAsync();
            await db.BatchNumberWarehouses.Where(b => b.ItemCode == code).ExecuteDeleteAsync();
            await db.BatchNumbers.Where(b => b.ItemCode == code).ExecuteDeleteAsync();
            await db.Items.Where(i => i.ItemCode == code).ExecuteDeleteAsync();
        }
    }

    [Fact]
    public async Task A_negative_or_too_large_window_is_refused()
    {
        using var scope = factory.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IQcExpiringBatchesRepository>();

        await Assert.ThrowsAsync<ValidationException>(() => service.BlockAsync(-1));
        // Both a negative window and 36501 days are refused with a ValidationException before any
        // batch is touched.
        await Assert.ThrowsAsync<ValidationException>(() => service.BlockAsync(36_501));
    }

    /// <summary>A released batch of 3 in the item's own warehouse (code), as a batch origin of QC.</summary>
    private static void Batch(BeasDbContext db, string code, int absEntry, string number, DateTime expires)
    {
        // SysNumber is absEntry % 1000; for two consecutive AbsEntry values these always differ,
        // including across a wrap such as 999 and 0.
        db.BatchNumbers.Add(new BatchNumberDB { AbsEntry = absEntry, ItemCode = code, SysNumber = absEntry % 1000, DistNumber = number, Status = "0", ExpDate = expires });
        db.BatchNumberWarehouses.Add(new BatchNumberWarehouseDB { AbsEntry = absEntry, MdAbsEntry = absEntry, ItemCode = code, SysNumber = absEntry % 1000, WhsCode = code, Quantity = 3 });
        // The origin row of type BnOriginType points at the batch through its AbsEntry and carries
        // the same expiry date.
        db.QcOriginBatches.Add(new QcOriginBatchDb
        {
            OriginType = QcOriginBatchDb.BnOriginType, BatchNumber = absEntry, ItemCode = code, DistNumber = number, WhsCode = code, ExpDate = expires,
        });
    }

    private async Task<string> ServiceLayerLoginAsync()
    {
        using var scope = factory.Services.CreateScope();
        // A failed login stops the test here with the returned error as the message.
        var login = await scope.ServiceProvider.GetRequiredService<IAuthRepository>().LoginSBO(Company, "manager", "manager");
        Assert.True(login.Success, login.Error);
        return login.SessionId!;
    }

    private IServiceScope SignedIn(string sessionId)
    {
        var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Company);
        // The claim SapSessionId carries the Service Layer session to services that read the
        // current user, and RequestServices points back to this scope.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("SapSessionId", sessionId)], "ServiceLayer")),
        };
        return scope;
    }
}
