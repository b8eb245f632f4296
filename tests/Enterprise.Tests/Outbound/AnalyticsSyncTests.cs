using System.Net.Http.Json;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.BeasWebSysSetup;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.Views.Analytics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Outbound;

/// <summary>"Send now" of the usage analytics as AddAnalyticsServices joins it, to the stand-in collector.</summary>
public class AnalyticsSyncTests(OutboundFactory factory) : IClassFixture<OutboundFactory>
{
    [Fact]
    public async Task Sync_now_gets_a_client_credentials_token_and_pushes_the_company_to_the_collector()
    {
        using var host = factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(
            new Dictionary<string, string?> { ["Analytics:Enabled"] = "true", ["Analytics:Sync:Enabled"] = "true" })));
        using var http = new HttpClient();
        var before = (await http.GetFromJsonAsync<JsonElement[]>(StandIns.OutboundUrl + "/collector/exports"))!.Length;

        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        var hadIdentifier = await db.BeasWebSysSetup.AnyAsync(s => s.Code == "CustomerIdentifier");
        if (!hadIdentifier)
        {
            db.BeasWebSysSetup.Add(new BeasWebSysSetupDB { Code = "CustomerIdentifier", Name = "CustomerIdentifier", Value = "C-TEST-0001" });
            await db.SaveChangesAsync();
        }
        try
        {
            var result = await host.Services.GetRequiredService<AnalyticsSyncOrchestrator>().SyncNowAsync(CancellationToken.None);

            Assert.True(result.TenantsSent >= 1, result.LastError);
            var exports = (await http.GetFromJsonAsync<JsonElement[]>(StandIns.OutboundUrl + "/collector/exports"))!;
            Assert.True(exports.Length > before);
            Assert.All(exports[before..], e => Assert.Equal(StandIns.Settings["Analytics:Sync:ClientId"], e.GetProperty("ClientId").GetString()));
        }
        finally
        {
            if (!hadIdentifier)
                await db.BeasWebSysSetup.Where(s => s.Code == "CustomerIdentifier").ExecuteDeleteAsync();
        }
    }
}
