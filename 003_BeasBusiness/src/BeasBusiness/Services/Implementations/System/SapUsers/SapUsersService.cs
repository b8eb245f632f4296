/*
 * Reads SAP Business One users, user groups and memberships from the database as untracked EF Core
 * queries, and changes a user's language through the Service Layer client. Get builds the user
 * list projection, and the by-id and by-code lookups filter that projection, so each runs as a
 * single query. Text columns are trimmed and null becomes an empty string. The only write goes
 * over HTTP through sapClient, not through the context.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.SapUser;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.SapUsers;

public class SapUsersService : ISapUsersRepository
{
    /// <summary>
    /// Used only for reads; nothing here calls SaveChanges.
    /// </summary>
    private readonly BeasDbContext beasContext;
    /// <summary>
    /// Carries the one write, a PATCH to the Service Layer.
    /// </summary>
    private readonly ISapServiceLayerClient sapClient;

    public SapUsersService(BeasDbContext beasContext, ISapServiceLayerClient sapClient)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
    }

    /// <summary>
    /// GroupCount is a correlated subquery counted per user row, and IsSuperuser is true only for
    /// an exact "Y".
    /// </summary>
    public IQueryable<SapUserListDto> Get()
        => beasContext.SapUsers.AsNoTracking().Select(u => new SapUserListDto
        {
            UserId = u.UserId,
            UserCode = (u.UserCode ?? "").Trim(),
            UserName = (u.UserName ?? "").Trim(),
            // SAP Boolean check: superuser = 'Y'.
            IsSuperuser = u.Superuser == "Y",
            GroupCount = beasContext.SapUserGroupMemberships.Count(m => m.UserId == u.UserId),
        });

    /// <summary>
    /// Only "N" counts as not locked, so any other value, null included, leaves the user out.
    /// </summary>
    public IQueryable<SapUserLookupDto> GetActiveUsersLookup()
        => beasContext.SapUsers.AsNoTracking()
            // Active: not locked and not in group 99.
            .Where(u => u.Locked == "N" && u.Groups != 99)
            .OrderBy(u => u.UserName)
            .Select(u => new SapUserLookupDto
            {
                UserCode = (u.UserCode ?? "").Trim(),
                UserName = (u.UserName ?? "").Trim(),
                InternalK = u.InternalK,
            });

    public IQueryable<SapUserGroupDto> GetGroups()
        => beasContext.SapUserGroups.AsNoTracking().Select(SapUserGroupMapper.FromDbToDto);

    public async Task<SapUserListDto?> GetByUserIdAsync(short userId, CancellationToken ct = default)
        => await Get().FirstOrDefaultAsync(u => u.UserId == userId, ct);

    /// <summary>
    /// Matches against the projected, trimmed code, so a database value with trailing spaces still
    /// matches a trimmed argument, but a padded argument does not.
    /// </summary>
    public async Task<SapUserListDto?> GetByUserCodeAsync(string userCode, CancellationToken ct = default)
        => await Get().FirstOrDefaultAsync(u => u.UserCode == userCode, ct);

    /// <summary>
    /// The inner join drops memberships whose GroupId has no group row; a user with no memberships
    /// gives an empty list.
    /// </summary>
    public async Task<List<SapUserGroupDto>> GetMembershipsAsync(short userId, CancellationToken ct = default)
        => await beasContext.SapUserGroupMemberships.AsNoTracking()
            .Where(m => m.UserId == userId)
            .Join(beasContext.SapUserGroups.AsNoTracking(),
                m => m.GroupId, g => g.GroupId,
                (m, g) => new SapUserGroupDto { GroupId = g.GroupId, GroupName = (g.GroupName ?? "").Trim() })
            .ToListAsync(ct);

    /// <summary>
    /// Same join as GetMembershipsAsync, but across every user, with the UserId kept so callers can
    /// group the rows.
    /// </summary>
    public async Task<List<SapUserMembershipDto>> GetAllMembershipsAsync(CancellationToken ct = default)
        => await beasContext.SapUserGroupMemberships.AsNoTracking()
            .Join(beasContext.SapUserGroups.AsNoTracking(),
                m => m.GroupId, g => g.GroupId,
                (m, g) => new SapUserMembershipDto { UserId = m.UserId, GroupId = g.GroupId, GroupName = (g.GroupName ?? "").Trim() })
            .ToListAsync(ct);

    /// <summary>
    /// Returns false when the stored language already matches and no request is sent, and true
    /// after the PATCH.
    /// </summary>
    public async Task<bool> UpdateLanguageAsync(string userCode, string language, CancellationToken ct = default)
    {
        // Translate the B1App code into the Service Layer's enum name.
        // A name SAP does not support fails here, before anything is written.
        var serviceLayerName = SapLanguages.ToServiceLayerName(language)
            ?? throw new ArgumentException($"SAP Business One has no user language '{language}'.", nameof(language));

        var user = await beasContext.SapUsers.AsNoTracking()
            .FirstOrDefaultAsync(u => u.UserCode == userCode, ct)
            ?? throw new KeyNotFoundException($"SAP user '{userCode}' not found.");

        // Already stored as the requested Web UI language: nothing to do.
        // The Web UI code and the Service Layer enum name differ, so the decision is IsWebLanguage.
        if (SapLanguages.IsWebLanguage(user.Language, language))
            return false;

        // PUT would replace the whole user and reset the role assignments.
        await sapClient.PatchAsync<Dictionary<string, object?>>($"Users({user.UserId})", new()
        {
            ["LanguageCode"] = serviceLayerName,
        });
        // The context is left unchanged; the new language reaches the database only through the
        // Service Layer.
        return true;
    }
}
