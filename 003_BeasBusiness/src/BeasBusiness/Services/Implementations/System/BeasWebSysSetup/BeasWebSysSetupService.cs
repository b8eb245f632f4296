namespace BeasBusiness.Services.Implementations.System.BeasWebSysSetup;

using BeasBusiness.Data;
using BeasBusiness.Models.BeasWebSysSetup;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Reads the tenant configuration rows the platform stores in <c>@BEASWEB_SYS_SETUP</c>
/// (<see cref="BeasWebSysSetupDto"/>) through the injected <see cref="BeasDbContext"/>.
/// </summary>
public class BeasWebSysSetupService : IBeasWebSysSetupRepository
{
    private const string TableRecordsCode = "TableRecords";
    private const string CustomerIdentifierCode = "CustomerIdentifier";
    private const int DefaultTablePageSize = 50;
    private const int MaxTablePageSize = 5000;

    private readonly BeasDbContext beasContext;

    public BeasWebSysSetupService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<BeasWebSysSetupDto> GetAsync(CancellationToken cancellationToken)
    {
        // If several rows share this code, the first one returned is used.
        var tableRecords = await beasContext.BeasWebSysSetup.AsNoTracking()
            .Where(setup => setup.Code == TableRecordsCode)
            .Select(setup => setup.Value)
            .FirstOrDefaultAsync(cancellationToken);

        return new BeasWebSysSetupDto { TablePageSize = ResolveTablePageSize(tableRecords) };
    }

    public async Task<string?> GetCustomerIdentifierAsync(CancellationToken cancellationToken)
    {
        var value = await beasContext.BeasWebSysSetup.AsNoTracking()
            .Where(setup => setup.Code == CustomerIdentifierCode)
            .Select(setup => setup.Value)
            .FirstOrDefaultAsync(cancellationToken);

        // A blank identifier is treated the same as a missing one and returns null; otherwise the
        // value is returned trimmed.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// The configured page size, capped at <see cref="MaxTablePageSize"/>; a missing or
    /// non-positive value falls back to the default.
    /// </summary>
    private static int ResolveTablePageSize(string? configured)
    {
        // "abc", "0" and "-5" all give 50; "8000" is capped to 5000; " 200 " gives 200.
        return int.TryParse(configured?.Trim(), out var parsed) && parsed > 0
            ? Math.Min(parsed, MaxTablePageSize)
            : DefaultTablePageSize;
    }
}
