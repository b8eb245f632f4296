/*
 * Reads the 'TableRecords' setup row without tracking. It turns the value into a table page size,
 * using a default when the value is unusable and capping it at a maximum, and returns the size in
 * the DTO.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasWebSysSetup;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.BeasWebSysSetup;

public class BeasWebSysSetupService : IBeasWebSysSetupRepository
{
    private const string TableRecordsCode = "TableRecords";
    private const int DefaultTablePageSize = 50;
    private const int MaxTablePageSize = 5000;

    private readonly BeasDbContext beasContext;

    public BeasWebSysSetupService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<BeasWebSysSetupDto> GetAsync(CancellationToken cancellationToken)
    {
        // FirstOrDefaultAsync yields null when there is no such row, and ResolveTablePageSize then
        // falls back to the default.
        var configuredPageSize = await beasContext.BeasWebSysSetup
            .AsNoTracking()
            .Where(setup => setup.Code == TableRecordsCode)
            .Select(setup => setup.Value)
            .FirstOrDefaultAsync(cancellationToken);

        return new BeasWebSysSetupDto
        {
            TablePageSize = ResolveTablePageSize(configuredPageSize)
        };
    }

    /// <summary>
    /// Trims and parses the value, keeping only positive integers. For example, null, "abc", "0" or
    /// "-5" give 50, " 200 " gives 200, and "9000" is capped to 5000.
    /// </summary>
    private static int ResolveTablePageSize(string? configured)
    {
        return int.TryParse(configured?.Trim(), out var parsed) && parsed > 0
            ? Math.Min(parsed, MaxTablePageSize)
            : DefaultTablePageSize;
    }
}
