/*
 * Tracks user sessions: creation with the SAP session id, an optional encrypted password and
 * client details, activity and SAP id updates, revocation, expiry cleanup, per-user caps, and KPI
 * and chart statistics.
 */
using BeasBusiness.Models.Session;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ISessionsRepository
{
    IQueryable<SessionDto> Get();
    Task<List<SessionDto>> GetActiveSessionsAsync();
    /// <summary>
    /// Without an argument, the history is limited to 200 entries.
    /// </summary>
    Task<List<SessionDto>> GetSessionHistoryAsync(int limit = 200);
    Task<SessionDto?> GetByKeyAsync(string sessionId);
    Task<SessionDto> CreateAsync(string userCode, string userName, string sapSessionId, string? encryptedPassword, string? ipAddress, string? userAgent, DateTime expiresAt);
    Task UpdateLastActivityAsync(string sessionId);
    Task UpdateSapSessionIdAsync(string sessionId, string newSapSessionId);
    Task RevokeAsync(string sessionId, string? reason = null);
    Task CleanupExpiredSessionsAsync();
    /// <summary>
    /// The per-user cap comes in as a parameter.
    /// </summary>
    Task EnforceMaxSessionsAsync(string userCode, int maxSessions);
    Task<SessionKpiDto> GetKpisAsync();
    Task<List<SessionChartPointDto>> GetSessionsOverTimeAsync(int days);
    Task<string?> GetEncryptedPasswordAsync(string sessionId);
    /// <summary>
    /// Looks up by user code rather than session id and returns the latest stored value or null.
    /// </summary>
    Task<string?> GetLatestEncryptedPasswordByUserCodeAsync(string userCode);
    Task<string?> GetSapSessionIdAsync(string sessionId);
}
