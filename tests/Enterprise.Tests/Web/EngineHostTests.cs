/*
 * Runs the engine pool and an MRP calculation end to end, with a StandInHost started per test and
 * signed in as manager. The pool test follows engine instances through the legacy-api endpoints:
 * the first terminal-url call starts one and kill by port ends it. The next call starts a fresh
 * instance, and disposing the host must end it too. ListeningAsync checks whether an engine's port
 * accepts TCP connections. The MRP test creates an item, a station login and a scenario, starts a
 * calculation, and polls the dashboard until it reports "ok".
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysStation;
using BeasBusiness.Others.Tenant;
using Enterprise.Tests.Outbound;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Web;

/// <summary>The engine pool and the MRP run through the host, with the stand-in engine (stubs/BeasEngine/beas.exe).</summary>
[Collection(StandInHost.Collection)]
public class EngineHostTests
{
    /// <summary>
    /// Reads the pool status; Instances picks its array of running engines.
    /// </summary>
    private static Task<System.Text.Json.JsonElement> StatusAsync(HttpClient client) =>
        StandInHost.OkJsonAsync(client.GetAsync("/api/views/legacy-api/status"));

    private static List<System.Text.Json.JsonElement> Instances(System.Text.Json.JsonElement status) =>
        StandInHost.Prop(status, "Instances").EnumerateArray().ToList();

    [Fact]
    public async Task The_first_engine_call_starts_an_instance_kill_ends_it_the_next_starts_another_and_stopping_the_host_ends_all()
    {
        // Not under a using: the test disposes the host itself and then checks that the engine is
        // gone.
        var host = new StandInHost();
        using var manager = await host.SignedInAsync();
        Assert.Empty(Instances(await StatusAsync(manager)));

        // The terminal needs an engine of its own: the first call starts one, which the status shows.
        var url = StandInHost.Prop(await StandInHost.OkJsonAsync(manager.GetAsync("/api/views/legacy-api/terminal-url")), "url").GetString();
        var first = Assert.Single(Instances(await StatusAsync(manager)));
        var port = StandInHost.Prop(first, "Port").GetInt32();
        // The terminal URL carries the port of the instance just started.
        Assert.Contains($":{port}/beasweb/terminal20", url);
        // The port must keep accepting connections for all of ListeningAsync's tries.
        Assert.True(await ListeningAsync(port));

        // Kill by port ends it; the next call starts a fresh one.
        Assert.Equal(HttpStatusCode.NoContent, (await manager.PostAsync($"/api/views/legacy-api/{port}/kill", null)).StatusCode);
        Assert.Empty(Instances(await StatusAsync(manager)));
        Assert.False(await ListeningAsync(port));
        await StandInHost.OkJsonAsync(manager.GetAsync("/api/views/legacy-api/terminal-url"));
        var fresh = Assert.Single(Instances(await StatusAsync(manager)));
        // A later start time shows this is a new instance, not the killed one.
        Assert.True(StandInHost.Prop(fresh, "StartedAtUtc").GetDateTime() > StandInHost.Prop(first, "StartedAtUtc").GetDateTime());
        var freshPort = StandInHost.Prop(fresh, "Port").GetInt32();

        // Stopping the web API ends every engine it started.
        await host.DisposeAsync();
        Assert.False(await ListeningAsync(freshPort));
    }

    [Fact]
    public async Task An_mrp_run_started_through_the_api_calculates_and_its_result_shows_in_the_mrp_dashboard()
    {
        await using var host = new StandInHost();
        using var manager = await host.SignedInAsync();
        // An item below its minimum stock: the run must propose an order for it.
        var item = "R" + Guid.NewGuid().ToString("N")[..12];
        await StandInHost.OkJsonAsync(manager.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item, ItemName = "MRP test item", MinInventory = 5m }));
        // The engine's DI API login of this machine (BEAS_SYS_STATION, stored by the configuration wizard).
        using (var scope = host.Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
            // Added only when this machine has no station row yet, so later runs don't write the
            // same StationId twice.
            if (!await db.BeasSysStations.AnyAsync(s => s.StationId == Environment.MachineName))
                db.BeasSysStations.Add(new BeasSysStationDB { StationId = Environment.MachineName, DiApiUser = "manager", DiApiPassword = "manager" });
            await db.SaveChangesAsync();
        }
        // ItemFrom and ItemTo are both the new item, so the KPIs are expected to show exactly one
        // item planned.
        var created = await StandInHost.OkJsonAsync(manager.PostAsJsonAsync("/api/renriza/MrpScenarios", new { Description = "run " + item, BranchName = "", ItemFrom = item, ItemTo = item }));
        var scenario = StandInHost.Prop(created, "Id").GetInt32();
        var preflight = await StandInHost.OkJsonAsync(manager.GetAsync($"/api/renriza/MrpScenarios/{scenario}/calculate/preflight"));
        Assert.False(StandInHost.Prop(preflight, "Running").GetBoolean());
        await StandInHost.OkJsonAsync(manager.PostAsync($"/api/renriza/MrpScenarios/{scenario}/calculate", null));

        string? status = null;
        // Polls every 200 ms, at most 300 times (about 60 s), until the scenario's
        // CalculationStatus is "ok".
        for (var i = 0; i < 300 && status != "ok"; i++)
        {
            await Task.Delay(200);
            var scenarios = await StandInHost.OkJsonAsync(manager.GetAsync("/api/views/mrp-dashboard/scenarios"));
            status = StandInHost.Prop(scenarios.EnumerateArray().Single(s => StandInHost.Prop(s, "Id").GetInt32() == scenario), "CalculationStatus").GetString();
        }
        Assert.Equal("ok", status);
        var kpis = StandInHost.Prop(await StandInHost.OkJsonAsync(manager.GetAsync($"/api/views/mrp-dashboard/scenarios/{scenario}/summary")), "Kpis");
        Assert.Equal(1, StandInHost.Prop(kpis, "ItemsPlanned").GetInt32());
        Assert.Equal(1, StandInHost.Prop(kpis, "ItemsBelowMinimum").GetInt32());
        // The result row carries the item master's flags that the proposals' checks read.
        var result = await StandInHost.OkJsonAsync(manager.GetAsync($"/api/renriza/MrpResults?$filter=ScenarioId eq {scenario}"));
        Assert.True(StandInHost.Prop(result, "value").EnumerateArray().Single().GetProperty("IsPurchaseItem").GetBoolean());
    }

    /// <summary>
    /// Tries up to 50 connections 100 ms apart and returns false at the first refused one; it
    /// returns true only if all 50 connect, so a stopping engine has about five seconds to close
    /// its port.
    /// </summary>
    private static async Task<bool> ListeningAsync(int port)
    {
        for (var i = 0; i < 50; i++)
        {
            try
            {
                using var tcp = new TcpClient();
                await tcp.ConnectAsync("127.0.0.1", port);
            }
            catch (SocketException)
            {
                return false;
            }
            await Task.Delay(100);
        }
        return true;
    }
}
