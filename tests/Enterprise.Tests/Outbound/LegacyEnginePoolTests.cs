using System.Net.Sockets;
using BeasBusiness.Others.LegacyApi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ValdaVex.Extensions;

namespace Enterprise.Tests.Outbound;

/// <summary>The engine pool (LegacyApiProcessManager) and its lifecycle worker as AddLegacyApiIntegration joins them, with the stand-in engine.</summary>
public class LegacyEnginePoolTests
{
    [Fact]
    public async Task The_first_lease_starts_an_engine_a_busy_one_gets_another_kill_ends_one_and_stopping_the_host_ends_all()
    {
        var basePort = StandIns.NewBasePort();
        var builder = Host.CreateApplicationBuilder();
        builder.Configuration.AddStandIns(basePort);
        builder.Services.AddBeasOptions(builder.Configuration).AddBeasInfrastructure().AddLegacyApiIntegration(builder.Configuration);
        using var host = builder.Build();
        await host.StartAsync();
        var company = StandIns.Company;
        var pool = host.Services.GetRequiredService<LegacyApiProcessManager>();

        // The first call starts an engine for the company on the first port; it answers for that company.
        await using (var lease = await pool.AcquireInstanceAsync(company))
            Assert.Contains($"company {company}, port {basePort}", await lease.HttpClient.GetStringAsync(""));
        var first = Assert.Single(pool.GetStatus(company).Instances);
        Assert.False(first.IsBusy);
        Assert.False(first.IsExternal);

        // The free engine is reused; while it is busy, a second one starts (the cap is 2).
        int second;
        await using (var reused = await pool.AcquireInstanceAsync(company))
        await using (var other = await pool.AcquireInstanceAsync(company))
        {
            var ports = pool.GetStatus(company).Instances.Select(i => i.Port).Order().ToList();
            Assert.Equal(2, ports.Count);
            Assert.Equal(first.Port, ports[0]);
            second = ports[1];
        }

        // Kill by port ends that engine; an unknown port is refused.
        await pool.KillInstance(first.Port, company);
        Assert.Equal(second, Assert.Single(pool.GetStatus(company).Instances).Port);
        Assert.False(await ListeningAsync(first.Port));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => pool.KillInstance(first.Port, company));

        // Stopping the host ends every engine it started (LegacyApiLifecycleService).
        await host.StopAsync();
        Assert.Empty(pool.GetStatus(company).Instances);
        Assert.False(await ListeningAsync(second));
    }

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
