// Stand-in for beas.exe, the Beas desktop engine (Windows) that the web API drives as local processes
// (LegacyApiProcessManager, MrpRunLauncher). Two modes, chosen by the arguments the web API passes (tokens
// key=value, spaces inside values written as '³'):
//   apiport=<port> database=<company>                       serve the engine's HTTP API on 127.0.0.1:<port>
//   mrpcalc=<scenario> database=<company> user=<u> pw=<p>    run the MRP of one scenario, set its status, exit
// The company database is reached through CompanyDb (BEAS_ENGINE_CONNECTION or PG_* variables); without one
// the API answers from the request alone.
using System.Globalization;
using BeasEngineStandIn;

// The program's HANA stand-in stores DateTime values as they are (timestamp without time zone); so does this one.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

var options = EngineArguments.Parse(args);
var company = options.GetValueOrDefault("database", "");
var server = CompanyDb.ServerConnectionString();

if (options.TryGetValue("mrpcalc", out var scenarioText))
{
    if (!int.TryParse(scenarioText, out var scenarioNr) || company.Length == 0)
    {
        Console.Error.WriteLine("beas stand-in: mrpcalc=<scenario> database=<company> user=<user> pw=<password>");
        return 2;
    }
    return await MrpRun.RunAsync(server, company, scenarioNr, options.GetValueOrDefault("user", ""));
}

if (options.TryGetValue("apiport", out var portText))
{
    if (!int.TryParse(portText, out var port) || port is <= 0 or > 65535)
    {
        Console.Error.WriteLine($"beas stand-in: apiport '{portText}' is not a port");
        return 2;
    }
    await ApiMode.RunAsync(port, company, server);
    return 0;
}

Console.Error.WriteLine("beas stand-in: expected apiport=<port> database=<company> or mrpcalc=<scenario> database=<company> user=<user> pw=<password>");
return 2;

namespace BeasEngineStandIn
{
    internal static class EngineArguments
    {
        /// <summary>key=value tokens; '³' in a value stands for a space (MrpRunLauncher.Escape, LegacyApiProcessManager).</summary>
        public static Dictionary<string, string> Parse(IEnumerable<string> args)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in args)
            {
                var eq = arg.IndexOf('=');
                if (eq <= 0) continue;
                result[arg[..eq].Trim()] = arg[(eq + 1)..].Replace('³', ' ');
            }
            return result;
        }
    }
}
