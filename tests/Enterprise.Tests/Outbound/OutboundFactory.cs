using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Enterprise.Tests.Outbound;

/// <summary>The web API's host as Program.cs builds it (as installed: Production) on the stand-ins.</summary>
public class OutboundFactory : WebApplicationFactory<Program>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder
        .UseEnvironment("Production")
        .ConfigureAppConfiguration(config => config.AddStandIns(StandIns.NewBasePort(), new Dictionary<string, string?>
        {
            // The tests run the dispatcher themselves; no retry wait between their passes.
            ["Webhooks:Enabled"] = "false",
            ["Webhooks:BaseDelaySeconds"] = "0",
        }));
}
