using BeasBusiness.Models.SapUser;

namespace BeasBusiness.Services.Repositories.System
{
    /// <summary>
    /// Read access to the SAP B1 users and their groups.
    /// </summary>
    public interface ISapUsersRepository
    {
        /// <summary>
        /// Users list.
        /// </summary>
        IQueryable<SapUserListDto> Get();

        /// <summary>
        /// Lightweight lookup of the active users for pickers.
        /// </summary>
        IQueryable<SapUserLookupDto> GetActiveUsersLookup();

        /// <summary>All SAP groups.</summary>
        IQueryable<SapUserGroupDto> GetGroups();

        /// <summary>
        /// User ids are short, matching the SAP user key; null when no user matches.
        /// </summary>
        Task<SapUserListDto?> GetByUserIdAsync(short userId, CancellationToken ct = default);

        /// <summary>
        /// Lookup by user code; null when no user matches.
        /// </summary>
        Task<SapUserListDto?> GetByUserCodeAsync(string userCode, CancellationToken ct = default);

        /// <summary>All groups a user belongs to.</summary>
        Task<List<SapUserGroupDto>> GetMembershipsAsync(short userId, CancellationToken ct = default);

        /// <summary>
        /// All group memberships of all users.
        /// </summary>
        Task<List<SapUserMembershipDto>> GetAllMembershipsAsync(CancellationToken ct = default);

        /// <summary>Writes the user's language. True when a row was updated.</summary>
        Task<bool> UpdateLanguageAsync(string userCode, string language, CancellationToken ct = default);
    }
}
