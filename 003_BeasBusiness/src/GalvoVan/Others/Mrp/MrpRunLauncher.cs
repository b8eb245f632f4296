/*
 * Starts the desktop client beas.exe with a scenario number, company database and DI API login on
 * its command line, then returns while a background task watches the process. The watcher waits up
 * to the configured timeout and kills the process tree if it runs over. Otherwise it reads the
 * scenario's status in a fresh scope bound to the company database; a status still at "starting"
 * means the engine was never reached, so the scenario's claim is released to its earlier status.
 * Process handling sits behind IMrpRunProcessStarter and IMrpRunProcess, whose System
 * implementations wrap Process.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Tenant;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Launches <c>beas.exe</c> for an MRP run and supervises it.
/// </summary>
public sealed class MrpRunLauncher : IMrpRunLauncher
{
    /// <summary>Stands in for the DI API password where the command line is logged.</summary>
    internal const string MaskedPassword = "****";

    private readonly LegacyApiSettings settings;
    private readonly IMrpRunCredentialsResolver credentialsResolver;
    private readonly IMrpRunProcessStarter processStarter;
    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<MrpRunLauncher> logger;

    public MrpRunLauncher(IOptions<LegacyApiSettings> settings, IMrpRunCredentialsResolver credentialsResolver,
        IMrpRunProcessStarter processStarter, IServiceScopeFactory scopeFactory, ILogger<MrpRunLauncher> logger)
    {
        this.settings = settings.Value;
        this.credentialsResolver = credentialsResolver;
        this.processStarter = processStarter;
        this.scopeFactory = scopeFactory;
        this.logger = logger;
    }

    /// <summary>
    /// Checks the executable before resolving credentials, so a missing file fails with 503 without
    /// reading any login; statusBeforeStart is used only by the watcher, to restore the scenario.
    /// </summary>
    public async Task StartAsync(int scenarioNr, string companyDb, string statusBeforeStart, CancellationToken ct)
    {
        string executablePath = settings.ExecutablePath;
        if (!File.Exists(executablePath))
        {
            throw new RenrizaOperationException(
                $"The MRP run cannot be started: '{executablePath}' does not exist or is not visible to the service account. " +
                "Verify BeasLegacyApi.ExecutablePath in appsettings.json.",
                StatusCodes.Status503ServiceUnavailable);
        }
        MrpRunCredentials credentials = await credentialsResolver.ResolveAsync(ct);

        var startInfo = new System.Diagnostics.ProcessStartInfo
        {
            FileName = executablePath,
            Arguments = BuildArguments(scenarioNr, companyDb, credentials.User, credentials.Password),
            WorkingDirectory = Path.GetDirectoryName(executablePath) ?? string.Empty,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        // The logged arguments are built a second time with MaskedPassword, so the real password
        // appears only in startInfo.
        logger.LogInformation("Starting the MRP run of scenario {ScenarioNr} for {CompanyDB}: {Executable} {Arguments}",
            scenarioNr, companyDb, executablePath, BuildArguments(scenarioNr, companyDb, credentials.User, MaskedPassword));

        IMrpRunProcess process = Launch(startInfo, scenarioNr, companyDb);
        TimeSpan timeout = TimeSpan.FromMinutes(settings.MrpRunTimeoutMinutes);
        // SuppressFlow keeps the caller's execution context, and with it any AsyncLocal values,
        // out of the monitoring task, which outlives this call; the task is discarded, so
        // StartAsync completes once the process has started.
        using (System.Threading.ExecutionContext.SuppressFlow())
        {
            _ = Task.Run(() => MonitorAsync(process, scenarioNr, companyDb, statusBeforeStart, timeout));
        }
    }

    /// <summary>
    /// Spaces separate the command line's tokens, so spaces in the values are escaped.
    /// </summary>
    internal static string BuildArguments(int scenarioNr, string companyDb, string user, string password)
    {
        // Example: scenario 7, database 'SBO Demo', user 'manager', password 'a b' gives mrpcalc=7
        // database=SBO³Demo user=manager pw=a³b.
        return $"mrpcalc={scenarioNr} database={Escape(companyDb)} " +
            $"user={Escape(user)} pw={Escape(password)}";
    }

    /// <summary>
    /// Supervises one run until it exits or is timed out.
    /// </summary>
    internal async Task MonitorAsync(IMrpRunProcess process, int scenarioNr, string companyDb,
        string statusBeforeStart, TimeSpan timeout)
    {
        var duration = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            // The token fires after timeout, e.g. MrpRunTimeoutMinutes 90 gives 1.5 hours;
            // cancelling only ends the wait and leaves the process running, hence the explicit
            // Kill.
            using var timeoutCts = new CancellationTokenSource(timeout);
            try
            {
                await process.WaitForExitAsync(timeoutCts.Token);
            }
            catch (OperationCanceledException)
            {
                process.Kill();
                logger.LogWarning("The MRP run of scenario {ScenarioNr} for {CompanyDB} did not finish within {Timeout} minutes; beas.exe (process {ProcessId}) was killed. Its STATUSINFO keeps the last progress text.",
                    scenarioNr, companyDb, timeout.TotalMinutes, process.Id);
                // Returns without reading the status; the finally block still disposes the
                // process.
                return;
            }

            string finalStatus = await ReadStatusAsync(scenarioNr, companyDb);
            // A status still equal to starting after exit means the run never reached the engine,
            // so the claim is released back to statusBeforeStart. ReadStatusAsync yields null for
            // a missing scenario row, which takes the ordinary logging path below.
            if (finalStatus == "starting")
            {
                await InCompanyAsync(companyDb, async beasContext =>
                {
                    await MrpRunClaim.ReleaseAsync(beasContext, scenarioNr, statusBeforeStart);
                    return true;
                });
                logger.LogWarning("The MRP run of scenario {ScenarioNr} for {CompanyDB} ended after {Duration} without reaching the engine (exit code {ExitCode}); its status reads '{Status}' again. A refused login is the usual cause, see the logon row in BEAS_PROTOKOLL.",
                    scenarioNr, companyDb, duration.Elapsed, process.ExitCode, statusBeforeStart);
                return;
            }
            logger.LogInformation("The MRP run of scenario {ScenarioNr} for {CompanyDB} ended after {Duration}. STATUSINFO '{Status}', exit code {ExitCode} (beas.exe reports no failure through it).",
                scenarioNr, companyDb, duration.Elapsed, finalStatus, process.ExitCode);
        }
        catch (Exception exception)
        {
            // Catches every failure, including ones from Kill and the status reads, so the
            // discarded task never ends faulted.
            logger.LogWarning(exception, "The MRP run of scenario {ScenarioNr} for {CompanyDB} could not be followed to its end; its STATUSINFO shows how far it got.",
                scenarioNr, companyDb);
        }
        finally
        {
            // The watcher owns the process handle and releases it on every path.
            process.Dispose();
        }
    }

    private IMrpRunProcess Launch(System.Diagnostics.ProcessStartInfo startInfo, int scenarioNr, string companyDb)
    {
        try
        {
            // Any start failure, including the null-process case of SystemMrpRunProcessStarter, is
            // logged and rethrown as a 503 that carries the original message.
            return processStarter.Start(startInfo);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Failed to start beas.exe for the MRP run of scenario {ScenarioNr} for {CompanyDB}.",
                scenarioNr, companyDb);
            throw new RenrizaOperationException(
                $"The MRP run cannot be started: '{startInfo.FileName}' failed to start ({exception.Message}). " +
                "Run the BeasWebServer service under an account that can open the Beas desktop client.",
                StatusCodes.Status503ServiceUnavailable);
        }
    }

    private Task<string> ReadStatusAsync(int scenarioNr, string companyDb) =>
        InCompanyAsync(companyDb, beasContext => beasContext.MrpScenarios.AsNoTracking()
            .Where(s => s.Id == scenarioNr)
            .Select(s => s.CalculationStatus!)
            .FirstOrDefaultAsync());

    /// <summary>
    /// Each call opens its own scope, sets that scope's TenantProvider to companyDb and resolves a
    /// BeasDbContext from the same scope, so the context is disposed with the scope once work
    /// completes and does not depend on the request that started the run.
    /// </summary>
    private async Task<T> InCompanyAsync<T>(string companyDb, Func<BeasDbContext, Task<T>> work)
    {
        await using AsyncServiceScope scope = scopeFactory.CreateAsyncScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(companyDb);
        return await work(scope.ServiceProvider.GetRequiredService<BeasDbContext>());
    }

    /// <summary>
    /// Replaces each space with a fixed substitute character; every other character passes through
    /// unchanged.
    /// </summary>
    private static string Escape(string value) => value.Replace(' ', '³');
}

public sealed class SystemMrpRunProcessStarter : IMrpRunProcessStarter
{
    /// <summary>
    /// Process.Start can return null when no new process is started; that case becomes an
    /// InvalidOperationException.
    /// </summary>
    public IMrpRunProcess Start(System.Diagnostics.ProcessStartInfo startInfo) =>
        new SystemMrpRunProcess(System.Diagnostics.Process.Start(startInfo)
            ?? throw new InvalidOperationException($"'{startInfo.FileName}' did not start a process."));
}

/// <summary>
/// Forwards each member to the wrapped Process and disposes it in Dispose.
/// </summary>
internal sealed class SystemMrpRunProcess : IMrpRunProcess
{
    private readonly System.Diagnostics.Process process;

    public SystemMrpRunProcess(System.Diagnostics.Process process) => this.process = process;

    public int Id => process.Id;

    public int ExitCode => process.ExitCode;

    public Task WaitForExitAsync(CancellationToken ct) => process.WaitForExitAsync(ct);

    /// <remarks><c>Kill(true)</c> also ends the descendant processes the engine may have spawned.</remarks>
    public void Kill() => process.Kill(entireProcessTree: true);

    public void Dispose() => process.Dispose();
}
