using Microsoft.Extensions.Configuration;

namespace Enterprise.Tests.Outbound;

/// <summary>
/// The settings of the stand-ins scripts/standins.sh brings up (from the environment scripts/test.sh sets, else
/// from .run/standins.env), and the stand-in engine (stubs/BeasEngine/beas.exe) as API:BeasLegacyApi:ExecutablePath
/// on ports of its own, so parallel runs don't meet.
/// </summary>
public static class StandIns
{
    public static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddInMemoryCollection(FromFile()).AddEnvironmentVariables().Build();

    public static string Company => Settings["STANDIN_COMPANY"] ?? "SBODEMO";

    /// <summary>The outbound stand-in (webhook subscriber, Google/Microsoft, collector, pages).</summary>
    public static string OutboundUrl => Settings["STANDIN_OUTBOUND_URL"] ?? "http://127.0.0.1:40030";

    public static int NewBasePort() => 52000 + Random.Shared.Next(0, 400) * 10;

    /// <summary>The program's settings: the stand-ins', then the engine's and the given ones over them.</summary>
    public static IConfigurationBuilder AddStandIns(this IConfigurationBuilder config, int basePort, IDictionary<string, string?>? more = null) => config
        .AddInMemoryCollection(FromFile())
        .AddEnvironmentVariables()
        .AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["API:BeasLegacyApi:ExecutablePath"] = Path.Combine(RepoRoot(), "stubs", "BeasEngine", "beas.exe"),
            ["API:BeasLegacyApi:BasePort"] = basePort.ToString(),
            ["API:BeasLegacyApi:MaxInstancesPerCompany"] = "2",
            ["API:BeasLegacyApi:StartupTimeoutSeconds"] = "120",
            ["API:BeasLegacyApi:RequestTimeoutSeconds"] = "120",
        })
        .AddInMemoryCollection(more ?? new Dictionary<string, string?>());

    private static string RepoRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Enterprise.slnx"))) return dir.FullName;
        throw new DirectoryNotFoundException("Enterprise.slnx not found above " + AppContext.BaseDirectory);
    }

    private static Dictionary<string, string?> FromFile()
    {
        var settings = new Dictionary<string, string?>();
        var file = Path.Combine(RepoRoot(), ".run", "standins.env");
        if (File.Exists(file))
            foreach (var line in File.ReadAllLines(file).Where(l => l.Contains('=')))
                settings[line[..line.IndexOf('=')].Replace("__", ":")] = line[(line.IndexOf('=') + 1)..];
        return settings;
    }
}
