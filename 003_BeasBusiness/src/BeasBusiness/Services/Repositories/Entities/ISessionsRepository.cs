/*
 * Session store for signed-in users. CreateAsync records the user, SAP session ID, encrypted
 * password, client data and expiry, and later calls address that session by its ID.
 */
using BeasBusiness.Models.Session;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ISessionsRepository
{
    IQueryable<SessionDto> Get();

    Task<List<SessionDto>> GetActiveSessionsAsync();
    Task<List<SessionDto>> GetSessionHistoryAsync(int limit = 200);
    Task<SessionDto?> GetByKeyAsync(string sessionId);
    Task<SessionDto> CreateAsync(string userCode, string userName, string sapSessionId, string encryptedPassword, string? ipAddress, string? userAgent, DateTime expiresAt);
    Task UpdateLastActivityAsync(string sessionId);
    Task UpdateSapSessionIdAsync(string sessionId, string newSapSessionId);
    Task UpdateEncryptedPasswordAsync(string sessionId, string encryptedPassword);
    /// <summary>
    /// Revoking can record a reason and, on request, also clear the stored credential.
    /// </summary>
    Task RevokeAsync(string sessionId, string? reason = null, bool clearCredential = false);
    Task CleanupExpiredSessionsAsync();
    /// <summary>
    /// Takes one user code and the cap on that user's sessions.
    /// </summary>
    Task EnforceMaxSessionsAsync(string userCode, int maxSessions);

    Task<SessionKpiDto> GetKpisAsync();
    Task<List<SessionChartPointDto>> GetSessionsOverTimeAsync(int days);
    Task<string?> GetEncryptedPasswordAsync(string sessionId);
    /// <summary>
    /// Looks up by user code instead of session ID and can return null.
    /// </summary>
    Task<string?> GetLatestEncryptedPasswordByUserCodeAsync(string userCode);
    Task<string?> GetSapSessionIdAsync(string sessionId);
}
