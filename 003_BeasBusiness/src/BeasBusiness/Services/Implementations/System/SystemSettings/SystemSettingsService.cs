/*
 * Reads and writes setting values stored in BeasSysSetup rows keyed by variable id and user. Reads
 * load the requested ids for both the given user and GlobalUser, group them by trimmed id, and
 * prefer the user's own row. Writes update the user's existing rows or add new ones, then commit
 * once.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.SystemSettings;

public class SystemSettingsService : ISystemSettingsRepository
{
    /// <summary>
    /// User value of the shared rows that every read falls back to.
    /// </summary>
    private const string GlobalUser = "";
    private readonly BeasDbContext beasContext;

    public SystemSettingsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<IReadOnlyList<SystemSettingDto>> GetAsync(IReadOnlyCollection<string> variableIds, string? user = null)
    {
        IReadOnlyDictionary<string, string> map = await GetMapAsync(variableIds, user);
        return map.Select(entry => new SystemSettingDto { VariableId = entry.Key, Value = entry.Value }).ToList();
    }

    public async Task<IReadOnlyDictionary<string, string>> GetMapAsync(IReadOnlyCollection<string> variableIds, string? user = null)
    {
        if (variableIds.Count == 0)
        {
            return new Dictionary<string, string>();
        }

        // With no user given, only GlobalUser rows can match.
        string effectiveUser = user ?? GlobalUser;

        var rows = await beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(s => (s.User == effectiveUser || s.User == GlobalUser) && variableIds.Contains(s.VariableId))
            .Select(s => new SetupRow { VariableId = s.VariableId, User = s.User, Value = s.Value })
            .ToListAsync();

        return rows
            .GroupBy(r => r.VariableId.Trim())
            .ToDictionary(
                group => group.Key,
                group => group.OrderByDescending(r => r.User.Trim() == effectiveUser && effectiveUser != GlobalUser).First().Value);
    }

    public async Task<IReadOnlyList<SystemSettingDto>> SaveAsync(IReadOnlyCollection<SystemSettingWriteDto> settings, string user)
    {
        if (settings.Count == 0)
        {
            return Array.Empty<SystemSettingDto>();
        }

        List<string> variableIds = settings.Select(s => s.VariableId).Distinct().ToList();
        List<BeasSysSetupDB> existing = await beasContext.BeasSysSetup
            .Where(r => r.User.Trim() == user && variableIds.Contains(r.VariableId.Trim()))
            .ToListAsync();

        foreach (SystemSettingWriteDto setting in settings)
        {
            // Rows added below are also put into existing, so a repeated id in settings updates
            // that new row instead of adding a second one, and the last value wins.
            BeasSysSetupDB? existingRow = existing.FirstOrDefault(r => r.VariableId.Trim() == setting.VariableId);
            if (existingRow is null)
            {
                existingRow = new BeasSysSetupDB
                {
                    User = user,
                    VariableId = setting.VariableId,
                    Value = setting.Value,
                };
                beasContext.BeasSysSetup.Add(existingRow);
                existing.Add(existingRow);
            }
            else
            {
                existingRow.Value = setting.Value;
            }
        }

        // All updates and inserts go to the database in this one call.
        await beasContext.SaveChangesAsync();

        // The result echoes the input values rather than reading the rows back.
        return settings
            .Select(s => new SystemSettingDto { VariableId = s.VariableId, Value = s.Value })
            .ToList();
    }

    /// <summary>
    /// Query projection target, so only these three columns are fetched.
    /// </summary>
    private sealed class SetupRow
    {
        public required string VariableId { get; set; }
        public required string User { get; set; }
        public string? Value { get; set; }
    }
}
