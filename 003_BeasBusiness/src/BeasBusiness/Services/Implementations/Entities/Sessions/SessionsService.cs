/*
 * Stores and queries sign-in sessions in the Sessions table through one BeasDbContext, returning
 * SessionDto values built by SessionMapper. Session keys arrive as strings and are parsed to
 * integer ids; a key that does not parse is treated like a missing row, except in RevokeAsync,
 * which throws. CreateAsync picks ids itself as the current maximum plus one under a process-wide
 * lock and retries the save on failure. No method here deletes rows: revocation, expiry cleanup
 * and per-user limits set IsActive from "Y" to "N" and stamp RevokedAt and a reason. Updates load
 * a tracked row, change it and call SaveChangesAsync on the shared context.
 */
namespace BeasBusiness.Services.Implementations.Entities.Sessions
{
    using BeasBusiness.Data;
    using BeasBusiness.Mappings.Entities.Session;
    using BeasBusiness.Models.Session;
    using BeasBusiness.Others.Auth;
    using BeasBusiness.Others.Exceptions;
    using BeasBusiness.Others.Shared;
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.EntityFrameworkCore;

    /// <summary>
    /// Every method works on the same injected context, so a SaveChangesAsync call in any of them
    /// commits all changes pending in that context's change tracker.
    /// </summary>
    public class SessionsService : ISessionsRepository
    {
        /// <summary>
        /// Returns an untracked, unexecuted query with the mapping expression applied, so filters
        /// or paging a caller adds run on the database when the caller enumerates it.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Session.SessionDto> Get() => beasContext.Sessions.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Session.SessionMapper.FromDbToDto);
        // Marks a revoked session whose credential was cleared.
        private const string SignedOutCredential = "!signed-out";

        private readonly BeasDbContext beasContext;

        // Serialises id allocation and insert so sign-ins at the same moment cannot pick the same id.
        private static readonly SemaphoreSlim NextIdLock = new SemaphoreSlim(1, 1);

        public SessionsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Only integer text parses; empty, null, non-numeric or out-of-range values give false.
        /// </summary>
        private static bool TryParseSessionId(string sessionId, out int id)
        {
            return int.TryParse(sessionId, out id);
        }

        /// <summary>
        /// Casting Id to int? makes MaxAsync return null on an empty table instead of throwing, so
        /// the first id is 1; with ids 1, 2 and 7 stored the next is 8.
        /// </summary>
        private async Task<int> GetNextIdAsync()
        {
            int? maxId = await beasContext.Sessions
                .Select(s => (int?)s.Id)
                .MaxAsync();

            return (maxId ?? 0) + 1;
        }

        /// <summary>
        /// Filters on IsActive alone, not ExpiresAt, so sessions past expiry stay listed until
        /// CleanupExpiredSessionsAsync marks them inactive.
        /// </summary>
        public async Task<List<SessionDto>> GetActiveSessionsAsync()
        {
            List<SessionDB> sessions = await beasContext.Sessions
                .AsNoTracking()
                .Where(s => s.IsActive == "Y")
                .OrderByDescending(s => s.LastActivityAt)
                .ToListAsync();

            // The mapping expression is compiled to a delegate here because the entities are
            // already loaded and are mapped in memory.
            Func<SessionDB, SessionDto> map = SessionMapper.FromDbToDto.Compile();
            return sessions.Select(map).ToList();
        }

        // PERF: bounded, most-recent-first.
        public async Task<List<SessionDto>> GetSessionHistoryAsync(int limit = 200)
        {
            // AdminQueryBounds.Rows sets the actual cap from limit; ordering by CreatedAt before
            // Take keeps the newest sessions, whether active or revoked.
            List<SessionDB> sessions = await beasContext.Sessions
                .AsNoTracking()
                .OrderByDescending(s => s.CreatedAt)
                .Take(AdminQueryBounds.Rows(limit))
                .ToListAsync();

            Func<SessionDB, SessionDto> map = SessionMapper.FromDbToDto.Compile();
            return sessions.Select(map).ToList();
        }

        /// <summary>
        /// An unparsable key and an unknown id both return null, so callers cannot tell them apart.
        /// </summary>
        public async Task<SessionDto?> GetByKeyAsync(string sessionId)
        {
            if (!TryParseSessionId(sessionId, out int id))
            {
                return null;
            }

            SessionDB? row = await beasContext.Sessions
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == id);

            return row is null ? null : SessionMapper.FromDbToDto.CompileCached()(row);
        }

        /// <summary>
        /// The credential is stored as given, and CreatedAt and LastActivityAt both take local
        /// DateTime.Now; the caller supplies ExpiresAt.
        /// </summary>
        public async Task<SessionDto> CreateAsync(string userCode, string userName, string sapSessionId,
            string encryptedPassword, string? ipAddress, string? userAgent, DateTime expiresAt)
        {
            SessionDB session;
            // Held across both the max-id read and the save, and released in finally even when the
            // last save attempt throws.
            await NextIdLock.WaitAsync();
            try
            {
                int nextId = await GetNextIdAsync();

                session = new SessionDB
                {
                    Id = nextId,
                    UserCode = userCode,
                    UserName = userName,
                    SapSessionId = sapSessionId,
                    EncryptedPassword = encryptedPassword,
                    IpAddress = ipAddress,
                    UserAgent = userAgent,
                    IsActive = "Y",
                    CreatedAt = DateTime.Now,
                    LastActivityAt = DateTime.Now,
                    ExpiresAt = expiresAt,
                };

                // The row is saved before mapping, so the returned DTO carries the stored values.
                // Another server on the same database may take the same max + 1 id first: the next
                // free id is taken then.
                for (int attempt = 1; ; attempt++)
                {
                    // After a failed attempt the same object, detached and given a new id, is
                    // added again.
                    beasContext.Sessions.Add(session);
                    try
                    {
                        await beasContext.SaveChangesAsync();
                        break;
                    }
                    catch (DbUpdateException) when (attempt < 5)
                    {
                        // Detaching removes the failed Added entry from the change tracker so the
                        // retry does not insert the old id again; on the fifth failure the filter
                        // is false and the DbUpdateException reaches the caller.
                        beasContext.Entry(session).State = EntityState.Detached;
                        // Any DbUpdateException leads here, not only an id clash; re-reading the
                        // maximum moves the id past rows saved meanwhile.
                        session.Id = await GetNextIdAsync();
                    }
                }
            }
            finally
            {
                NextIdLock.Release();
            }

            // PERF: compile-once per (type -> SessionMapper.FromDbToDto).
            return SessionMapper.FromDbToDto.CompileCached()(session);
        }

        /// <summary>
        /// A bad key or unknown id is ignored silently, and the row is touched even when it is
        /// revoked or expired.
        /// </summary>
        public async Task UpdateLastActivityAsync(string sessionId)
        {
            if (!TryParseSessionId(sessionId, out int id))
            {
                return;
            }

            SessionDB? session = await beasContext.Sessions
                .FirstOrDefaultAsync(x => x.Id == id);

            if (session is null) return;

            session.LastActivityAt = DateTime.Now;
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// The SAP id and LastActivityAt change in one save; IsActive is not checked.
        /// </summary>
        public async Task UpdateSapSessionIdAsync(string sessionId, string newSapSessionId)
        {
            if (!TryParseSessionId(sessionId, out int id))
            {
                return;
            }

            SessionDB? session = await beasContext.Sessions
                .FirstOrDefaultAsync(x => x.Id == id);

            if (session is null) return;

            session.SapSessionId = newSapSessionId;
            session.LastActivityAt = DateTime.Now;
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Unlike UpdateSapSessionIdAsync, LastActivityAt is left as it was.
        /// </summary>
        public async Task UpdateEncryptedPasswordAsync(string sessionId, string encryptedPassword)
        {
            if (!TryParseSessionId(sessionId, out int id))
            {
                return;
            }

            SessionDB? session = await beasContext.Sessions
                .FirstOrDefaultAsync(x => x.Id == id);

            if (session is null) return;

            session.EncryptedPassword = encryptedPassword;
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Revoking an already revoked row overwrites RevokedAt and RevokedReason.
        /// </summary>
        public async Task RevokeAsync(string sessionId, string? reason = null, bool clearCredential = false)
        {
            if (!TryParseSessionId(sessionId, out int id))
            {
                throw new EntityNotFoundException("SESSION", sessionId);
            }

            SessionDB? session = await beasContext.Sessions
                .FirstOrDefaultAsync(x => x.Id == id);

            if (session is null)
            {
                throw new EntityNotFoundException("SESSION", sessionId);
            }

            session.IsActive = "N";
            session.RevokedAt = DateTime.Now;
            session.RevokedReason = reason;

            // GetEncryptedPasswordAsync later reports the sentinel as null but returns an empty
            // string as it is; the by-user lookup skips empty values, while a sentinel on a user's
            // newest unexpired session makes it return null even if older sessions hold
            // credentials.
            if (clearCredential)
            {
                // A held credential is replaced with the signed-out sentinel;
                // anything else is cleared.
                session.EncryptedPassword = HeldPassword(session.EncryptedPassword)
                    ? SignedOutCredential
                    : string.Empty;
            }

            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// now is read once, so the filter and every RevokedAt set in one run share the same
        /// instant.
        /// </summary>
        public async Task CleanupExpiredSessionsAsync()
        {
            DateTime now = DateTime.Now;

            List<SessionDB> expired = await beasContext.Sessions
                .Where(s => s.IsActive == "Y" && s.ExpiresAt < now)
                .ToListAsync();

            // EXPLICIT OPTIMIZATION: bulk in-memory mutation followed by single SaveChanges() commit
            foreach (SessionDB session in expired)
            {
                session.IsActive = "N";
                session.RevokedAt = now;
                session.RevokedReason = "Expired";
            }

            // Skips the database round trip when nothing expired.
            if (expired.Count > 0)
            {
                await beasContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Keeps the maxSessions newest active sessions by CreatedAt and revokes the rest: five
        /// active with maxSessions 3 revokes the two oldest, and 0 or less revokes all.
        /// </summary>
        public async Task EnforceMaxSessionsAsync(string userCode, int maxSessions)
        {
            List<SessionDB> activeSessions = await beasContext.Sessions
                .Where(s => s.UserCode == userCode && s.IsActive == "Y")
                .OrderByDescending(s => s.CreatedAt)
                .ToListAsync();

            if (activeSessions.Count <= maxSessions)
            {
                return;
            }

            List<SessionDB> toRevoke = activeSessions.Skip(maxSessions).ToList();
            DateTime now = DateTime.Now;

            foreach (SessionDB session in toRevoke)
            {
                session.IsActive = "N";
                session.RevokedAt = now;
                session.RevokedReason = "MaxSessionsExceeded";
            }

            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Runs three separate queries. TotalToday counts sessions created since local midnight in
        /// any state; the average uses active sessions only, e.g. created 09:00 and last active
        /// 09:45 gives 45 minutes, and is 0 when none qualify.
        /// </summary>
        public async Task<SessionKpiDto> GetKpisAsync()
        {
            DateTime today = DateTime.Today;

            int activeCount = await beasContext.Sessions
                .AsNoTracking()
                .CountAsync(s => s.IsActive == "Y");

            int totalToday = await beasContext.Sessions
                .AsNoTracking()
                .CountAsync(s => s.CreatedAt >= today);

            // SERVER PROJECTION: only (CreatedAt, LastActivityAt) pairs travel the
            // wire, not whole SessionDB entities. Average() runs client-side on
            // the projected DateTimes.
            var durations = await beasContext.Sessions
                .AsNoTracking()
                .Where(s => s.IsActive == "Y" && s.CreatedAt != null && s.LastActivityAt != null)
                .Select(s => new { s.CreatedAt, s.LastActivityAt })
                .ToListAsync();

            double avgDuration =
                durations.Count > 0 ? durations.Average(s => (s.LastActivityAt!.Value - s.CreatedAt!.Value).TotalMinutes) : 0;

            return new SessionKpiDto
            {
                ActiveCount = activeCount,
                TotalToday = totalToday,
                AvgSessionDurationMinutes = avgDuration
            };
        }

        public async Task<List<SessionChartPointDto>> GetSessionsOverTimeAsync(int days)
        {
            // AdminQueryBounds.Days bounds the requested span; the loop emits safeDays + 1 points,
            // from startDate through today, so 7 days gives 8 points.
            int safeDays = AdminQueryBounds.Days(days); // PERF: bounded horizon
            DateTime today = DateTime.Today;
            // Every dated session is loaded, not only those inside the window, because a session
            // created earlier can still count on days in range.
            DateTime startDate = today.AddDays(-safeDays);

            // SERVER PROJECTION: only the columns the per-day bucketing needs,
            // not the whole SessionDB entity.
            var rows = await beasContext.Sessions
                .AsNoTracking()
                .Where(s => s.CreatedAt != null)
                .Select(s => new
                {
                    Created = s.CreatedAt!.Value,
                    s.IsActive,
                    s.RevokedAt,
                    s.ExpiresAt,
                })
                .ToListAsync();

            List<SessionChartPointDto> chartData = new List<SessionChartPointDto>();

            for (int i = 0; i <= safeDays; i++)
            {
                // Example: an inactive row created on day 1 and revoked on day 3 counts on days 1,
                // 2 and 3; an active row counts on every day from its creation, even past
                // ExpiresAt.
                DateTime date = startDate.AddDays(i);

                // A session counts on a day once created, while active, or until
                // its revocation (else expiry) date; an inactive row with neither
                // timestamp also counts.
                int count = rows.Count(s => s.Created.Date <= date && (
                    s.IsActive == "Y" || (s.RevokedAt ?? s.ExpiresAt) is not { } upperBound || upperBound.Date >= date
                ));

                chartData.Add(new SessionChartPointDto
                {
                    Date = date,
                    Count = count
                });
            }

            return chartData;
        }

        // EXPLICIT OPTIMIZATION: server-side projection isolates EncryptedPassword column only
        public async Task<string?> GetEncryptedPasswordAsync(string sessionId)
        {
            // Null comes back for a bad key, a missing row, a stored null or the sentinel; an
            // empty string is returned unchanged.
            if (!TryParseSessionId(sessionId, out int id))
            {
                return null;
            }

            string? result = await beasContext.Sessions
                .AsNoTracking()
                .Where(x => x.Id == id)
                .Select(x => x.EncryptedPassword)
                .FirstOrDefaultAsync();

            // The signed-out sentinel holds no credential.
            return result == SignedOutCredential ? null : result;
        }

        // Most recent credential among the user's unexpired sessions, skipping
        // empty and "b1iam:"-prefixed values.
        public async Task<string?> GetLatestEncryptedPasswordByUserCodeAsync(string userCode)
        {
            // Both sides are upper-cased, so "abc" and "ABC" match the same rows; a null userCode
            // throws here before any query.
            string normalizedUserCode = userCode.ToUpperInvariant();
            DateTime now = DateTime.Now;

            string? result = await beasContext.Sessions
                .AsNoTracking()
                .Where(x => x.UserCode != null && x.UserCode.ToUpper() == normalizedUserCode)
                .Where(x => x.EncryptedPassword != null && x.EncryptedPassword != "")
                .Where(x => !x.EncryptedPassword.StartsWith("b1iam:"))
                .Where(x => x.ExpiresAt > now) // Excludes expired sessions.
                .OrderByDescending(x => x.CreatedAt) // latest session credential wins.
                .Select(x => x.EncryptedPassword) // Server projection isolates EncryptedPassword from entity row.
                .FirstOrDefaultAsync();

            // Both a missing row and the signed-out sentinel yield null.
            string normalizedResult = result ?? SignedOutCredential;

            return normalizedResult == SignedOutCredential ? null : normalizedResult;
        }

        // True for a real, held credential that is not a stored B1 IAM credential.
        private static bool HeldPassword(string? credential)
        {
            // SapB1IamCredential.IsStored decides what counts as a stored IAM credential; here
            // that only chooses between the sentinel and an empty string in RevokeAsync.
            return !string.IsNullOrEmpty(credential) && !SapB1IamCredential.IsStored(credential);
        }

        // PERF: routing-only projection for session-bound SAP navigations.
        public async Task<string?> GetSapSessionIdAsync(string sessionId)
        {
            // A bad key, an unknown id and a stored null SapSessionId all return null.
            if (!TryParseSessionId(sessionId, out int id))
            {
                return null;
            }

            return await beasContext.Sessions
                .AsNoTracking()
                .Where(x => x.Id == id)
                .Select(x => x.SapSessionId)
                .FirstOrDefaultAsync();
        }
    }
}
