/*
 * Resolves the DI API login for an MRP run from two stores in turn: rows of BEAS_SYS_STATION that
 * match this machine's name, then the sysapi_user and sysapi_pw setup variables. Both sources pass
 * their raw values through Complete, which trims them, decodes the password and yields null unless
 * both parts are non-empty. When neither source gives a complete pair, ResolveAsync throws an
 * operation exception carrying status 503.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysStation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.Mrp;

public sealed record MrpRunCredentials(string User, string Password)
{
    /// <summary>
    /// Leaves Password out of the printed form, so logging a credentials value shows only the user;
    /// the default record ToString would list every property.
    /// </summary>
    public override string ToString() => $"MrpRunCredentials {{ User = {User} }}";
}

public sealed class MrpRunCredentialsResolver : IMrpRunCredentialsResolver
{
    private const string SetupUserVariable = "sysapi_user";
    private const string SetupPasswordVariable = "sysapi_pw";

    private readonly BeasDbContext beasContext;
    private readonly ISystemSettingsRepository systemSettings;

    public MrpRunCredentialsResolver(BeasDbContext beasContext, ISystemSettingsRepository systemSettings)
    {
        this.beasContext = beasContext;
        this.systemSettings = systemSettings;
    }

    /// <summary>
    /// A station row wins over the setup variables even when both are complete; an incomplete
    /// station login falls through to the setup ones.
    /// </summary>
    public async Task<MrpRunCredentials> ResolveAsync(CancellationToken ct)
    {
        string machineName = Environment.MachineName;
        MrpRunCredentials? station = await ReadStationLoginAsync(machineName, ct);
        if (station is not null) { return station; }
        MrpRunCredentials? setup = await ReadSetupLoginAsync();
        if (setup is not null) { return setup; }
        throw new RenrizaOperationException(
            "The MRP run cannot be started: no DI API login is stored for it. BEAS_SYS_STATION has no DIAPIUSER and DIAPIPWD " +
            $"for station or computer name '{machineName}', and BEAS_SYS_SETUP has no {SetupUserVariable} and {SetupPasswordVariable}. " +
            "Store the DI API user in the beas configuration wizard.",
            StatusCodes.Status503ServiceUnavailable);
    }

    private async Task<MrpRunCredentials?> ReadStationLoginAsync(string machineName, CancellationToken ct)
    {
        var candidates = await beasContext.BeasSysStations.AsNoTracking()
            .Where(s => s.StationId == machineName || s.ComputerName == machineName)
            .Select(s => new StationLogin
            {
                StationId = s.StationId,
                User = s.DiApiUser,
                Password = s.DiApiPassword,
                LastLogin = s.LastLogin,
            })
            .ToListAsync(ct);
        // Rows matched by StationId sort before rows matched only by ComputerName, then by latest
        // LastLogin with null last, and the first row that yields a complete pair wins. Example: a
        // StationId row with no password and a ComputerName row with both values give the
        // ComputerName row's login.
        return candidates
            .OrderByDescending(l => l.StationId == machineName)
            .ThenByDescending(l => l.LastLogin)
            .Select(l => Complete(l.User, l.Password))
            .FirstOrDefault(credentials => credentials is not null);
    }

    private async Task<MrpRunCredentials?> ReadSetupLoginAsync()
    {
        IReadOnlyDictionary<string, string> values = await systemSettings.GetMapAsync([SetupUserVariable, SetupPasswordVariable]);
        // A missing variable comes back as null from GetValueOrDefault and counts as empty in
        // Complete.
        return Complete(values.GetValueOrDefault(SetupUserVariable), values.GetValueOrDefault(SetupPasswordVariable));
    }

    private static MrpRunCredentials? Complete(string? storedUser, string? storedPassword)
    {
        // A user of only spaces trims to empty and makes the pair incomplete.
        string user = storedUser?.Trim() ?? string.Empty;
        string password = BeasPasswordDecoder.Decode(storedPassword?.Trim());
        return user.Length > 0 && password.Length > 0 ? new MrpRunCredentials(user, password) : null;
    }

    private sealed class StationLogin
    {
        public required string StationId { get; set; }
        public string? User { get; set; }
        public string? Password { get; set; }
        public DateTime? LastLogin { get; set; }
    }
}
