using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation;

/// <summary>
/// In-memory cache of BeasSysSetup rows backing sequential codes and counters during a
/// batch run. Lookups check the cache first, so rows already loaded or added in the
/// current batch are reused; missing rows are added to the context.
/// </summary>
internal sealed class BeasSetupCounters
{
    private const string GlobalSetupUser = "";

    private readonly BeasDbContext beasContext;
    private readonly Dictionary<string, BeasSysSetupDB> rows = new();

    internal BeasSetupCounters(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>Gets the setup row for the variable, creating it in the context if absent.</summary>
    internal async Task<BeasSysSetupDB> GetOrCreateAsync(string variableId)
    {
        var variable = variableId.ToLower();
        // Returning the cached row keeps one tracked instance per variable, so a row added earlier
        // in the batch is reused rather than queried again.
        if (rows.TryGetValue(variable, out var cached)) return cached;

        // Matches on trimmed, lower-cased values so stored rows with padding or different casing
        // still resolve to the same cache key; only rows for the global user are considered.
        var row = await beasContext.BeasSysSetup.FirstOrDefaultAsync(
                s => s.User.Trim() == GlobalSetupUser && s.VariableId.Trim().ToLower() == variable)
            ?? Add(variableId);
        rows.Add(variable, row);
        return row;
    }

    /// <summary>Parses a stored setup value, treating blank or malformed values as zero.</summary>
    internal static int Parse(string? value) => int.TryParse((value ?? "").Trim(), out var result) ? result : 0;

    private BeasSysSetupDB Add(string variableId)
    {
        // A new row starts at "0", the same value Parse gives for blank input.
        var row = new BeasSysSetupDB { User = GlobalSetupUser, VariableId = variableId, Value = "0" };
        beasContext.BeasSysSetup.Add(row);
        return row;
    }
}
