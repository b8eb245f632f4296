/*
 * Reads setting values for a list of variable ids from the BeasSysSetup table, where a row bound
 * to the requested user takes precedence over a row stored under GlobalUser. GetMapAsync runs one
 * untracked query and resolves each id to a single value, and GetAsync reuses that map and
 * reshapes it into SystemSettingDto items.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace BeasBusiness.Services.Implementations.System.SystemSettings;

public class SystemSettingsService : ISystemSettingsRepository
{
    private const string GlobalUser = "";
    private readonly BeasDbContext beasContext;

    public SystemSettingsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<IReadOnlyList<SystemSettingDto>> GetAsync(
        IReadOnlyCollection<string> variableIds,
        string? user = null)
    {
        var map = await GetMapAsync(variableIds, user);

        return [.. map.Select(entry => new SystemSettingDto
        {
            VariableId = entry.Key,
            Value = entry.Value
        })];
    }

    public async Task<IReadOnlyDictionary<string, string>> GetMapAsync(
        IReadOnlyCollection<string> variableIds,
        string? user = null)
    {
        if (variableIds.Count == 0)
            return new Dictionary<string, string>();

        // A null user becomes GlobalUser, so the query below then matches only the shared rows.
        var effectiveUser = user ?? GlobalUser;

        var rows = await beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(s => (s.User == effectiveUser || s.User == GlobalUser)
                        && variableIds.Contains(s.VariableId))
            .Select(s => new SetupRow { VariableId = s.VariableId, User = s.User, Value = s.Value })
            .ToListAsync();

        // Ids are grouped after trimming, and because true sorts before false a matching user row
        // comes first: for id A with rows (u1, 5) and (GlobalUser, 3) and user u1, the map holds A
        // = 5. An id with no row at all is left out of the map.
        return rows
            .GroupBy(r => r.VariableId.Trim())
            .ToDictionary(
                group => group.Key,
                group => group
                    .OrderByDescending(r => r.User.Trim() == effectiveUser && effectiveUser != GlobalUser)
                    .First().Value);
    }

    private sealed class SetupRow
    {
        public required string VariableId { get; set; }
        public required string User { get; set; }
        public string? Value { get; set; }
    }
}
