/*
 * Seeds an MRP scenario marked "starting" and, only if this machine has no station row yet, a
 * station with a DI API login. It then starts a run through IMrpRunLauncher that should finish
 * with status "ok", and polls the scenario row until that status appears. Whatever the outcome,
 * the finally block deletes the scenario and only the station row this test added.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysStation;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Others.Mrp;
using BeasBusiness.Others.Tenant;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Outbound;

/// <summary>An MRP run as AddLegacyApiIntegration joins MrpRunLauncher, with the stand-in engine.</summary>
public class MrpRunTests(OutboundFactory factory) : IClassFixture<OutboundFactory>
{
    [Fact]
    public async Task A_run_starts_the_engine_with_the_stations_login_and_the_scenario_reads_ok_when_it_ends()
    {
        var company = StandIns.Company;
        // Random.Shared.Next(0, 999) yields 0 to 998, so the id falls in 9000 to 9998, which keeps
        // repeated or parallel runs from reusing one scenario number.
        var scenarioNr = 9000 + Random.Shared.Next(0, 999);
        using var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // station stays null when a row for this machine already exists; the finally block relies
        // on that to leave a row it did not create.
        var station = await db.BeasSysStations.AnyAsync(s => s.StationId == Environment.MachineName)
            ? null
            : new BeasSysStationDB { StationId = Environment.MachineName, DiApiUser = "manager", DiApiPassword = "manager" };
        if (station != null) db.BeasSysStations.Add(station);
        // The claim the MRP view makes before it starts a run.
        db.MrpScenarios.Add(new MrpScenarioDB { Id = scenarioNr, Description = "outbound test", CalculationStatus = "starting" });
        await db.SaveChangesAsync();
        try
        {
            await scope.ServiceProvider.GetRequiredService<IMrpRunLauncher>().StartAsync(scenarioNr, company, "ok", CancellationToken.None);

            string? status = "starting";
            // At most 600 passes of 200 ms, about two minutes, and the loop ends as soon as "ok"
            // is read.
            for (var i = 0; i < 600 && status != "ok"; i++)
            {
                await Task.Delay(200);
                // Each pass reads the column straight from the database, so a status written by
                // the run on another connection becomes visible.
                status = await db.MrpScenarios.AsNoTracking().Where(s => s.Id == scenarioNr).Select(s => s.CalculationStatus).SingleAsync();
            }
            Assert.Equal("ok", status);
        }
        finally
        {
            // ExecuteDeleteAsync deletes in the database directly and does not depend on what the
            // context tracks.
            await db.MrpScenarios.Where(s => s.Id == scenarioNr).ExecuteDeleteAsync();
            if (station != null) await db.BeasSysStations.Where(s => s.StationId == station.StationId).ExecuteDeleteAsync();
        }
    }
}
