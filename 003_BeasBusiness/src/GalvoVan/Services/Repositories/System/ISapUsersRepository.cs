using BeasBusiness.Models.SapUser;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// SAP users and groups, read through views and OData.
/// </summary>
public interface ISapUsersRepository
{
	// User*D view (full details)
	IQueryable<SapUserListDto> Get();

	// User*W view (labels — also where active users are exposed)
	IQueryable<SapUserLookupDto> GetActiveUsersLookup();

	// User group lookup
	IQueryable<SapUserGroupDto> GetGroups();

	// Used by the BEAS permission resolution service to look up a single user/group entry
	// without the developer-mode side-car enrichment. Returns null when the SAP row doesn't
	// exist OR the configured datasource has no user-management resource (universal default).
	Task<SapUserListDto?> GetByUserIdAsync(short userId, CancellationToken ct = default);
	/// <summary>
	/// Same nullable contract as GetByUserIdAsync, keyed by user code instead of user ID.
	/// </summary>
	Task<SapUserListDto?> GetByUserCodeAsync(string userCode, CancellationToken ct = default);

	// One user's group memberships. Returns one entry per user's group (UserGroupCode + UserGroupName).
	Task<List<SapUserGroupDto>> GetMembershipsAsync(short userId, CancellationToken ct = default);

	// Bulk membership lookup — used by GET /api/permissions/resolved to get every user's memberships
	// in a single OData call instead of N+1.
	Task<List<SapUserMembershipDto>> GetAllMembershipsAsync(CancellationToken ct = default);
}
