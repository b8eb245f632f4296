/*
 * Stores, queries and closes login session rows through an EF Core context, turning entities into
 * DTOs with the compiled SessionMapper expression. String session keys are parsed to integer ids.
 * Lookups return null and updates do nothing on an unparsable or unknown key, while revocation
 * throws. New ids are the current maximum plus one, with a retry loop for insert collisions. A
 * session is open when IsActive is "Y"; each closing command sets it to "N" with a time and
 * reason, and the observability queries count and chart sessions from those same fields.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.Session;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.Session;

namespace BeasBusiness.Services.Implementations.Entities.Sessions
{
    /// <summary>
    /// Every method uses the one injected context and saves its own changes before returning.
    /// </summary>
    public class SessionsService : ISessionsRepository
    {
        private readonly BeasDbContext beasContext;

        public SessionsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Only text that int.TryParse reads as an integer passes: "42" gives 42, while "abc" or an
        /// empty string gives false. Each caller decides whether false means null, a no-op or an
        /// exception.
        /// </summary>
        private static bool TryParseSessionId(string sessionId, out int id)
            => int.TryParse(sessionId, out id);

        private async Task<int> GetNextIdAsync()
        {
            // The cast to int? makes MaxAsync yield null on an empty table rather than fail, so
            // the first id is 1. With a maximum of 41 the result is 42. Two callers can read the
            // same maximum, which is why CreateAsync retries.
            var maxId = await beasContext.Sessions
                .Select(s => (int?)s.Id)
                .MaxAsync();
            return (maxId ?? 0) + 1;
        }

        // ── Queries ──────────────────────────────────────────────

        public async Task<List<SessionDto>> GetActiveSessionsAsync()
        {
            // There is no expiry filter, so expired rows stay listed until
            // CleanupExpiredSessionsAsync marks them "N".
            var entities = await beasContext.Sessions
                .AsNoTracking()
                .Where(s => s.IsActive == "Y")
                .OrderByDescending(s => s.LastActivityAt)
                .ToListAsync();

            // The mapping expression is compiled once per call and applied in memory after the
            // rows are loaded.
            var mapper = SessionMapper.FromDbToDto.Compile();
            return entities.Select(mapper).ToList();
        }

        public async Task<List<SessionDto>> GetSessionHistoryAsync(int limit = 200)
        {
            // Active and closed sessions alike, newest created first, capped at limit rows.
            var entities = await beasContext.Sessions
                .AsNoTracking()
                .OrderByDescending(s => s.CreatedAt)
                .Take(limit)
                .ToListAsync();

            var mapper = SessionMapper.FromDbToDto.Compile();
            return entities.Select(mapper).ToList();
        }

        public async Task<SessionDto?> GetByKeyAsync(string sessionId)
        {
            // An unparsable key returns null without querying the database.
            if (!TryParseSessionId(sessionId, out var id)) return null;

            var entity = await beasContext.Sessions
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == id);

            if (entity == null) return null;

            var mapper = SessionMapper.FromDbToDto.Compile();
            return mapper(entity);
        }

        // ── Commands ─────────────────────────────────────────────

        public async Task<SessionDto> CreateAsync(
            string userCode,
            string? userName,
            string sapSessionId,
            string? encryptedPassword,
            string? ipAddress,
            string? userAgent,
            DateTime expiresAt)
        {
            var nextId = await GetNextIdAsync();

            var session = new SessionDB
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
                ExpiresAt = expiresAt
            };

            // The loop ends only on a successful save, so it keeps retrying as long as each
            // failure turns out to be an id collision.
            beasContext.Sessions.Add(session);
            while (true)
            {
                try
                {
                    await beasContext.SaveChangesAsync();
                    break;
                }
                catch (DbUpdateException)
                {
                    // Another create took this id first; take the next free id and insert again.
                    var idTaken = await beasContext.Sessions
                        .AsNoTracking()
                        .AnyAsync(s => s.Id == session.Id);
                    // If the id is free, the failure had another cause and is rethrown.
                    if (!idTaken) throw;

                    // The entity is detached and added again so the next save inserts it under the
                    // new id. Example: two creates both pick 42; the loser finds 42 taken, reads
                    // maximum 42 and retries with 43.
                    beasContext.Entry(session).State = EntityState.Detached;
                    session.Id = await GetNextIdAsync();
                    beasContext.Sessions.Add(session);
                }
            }

            // The DTO carries the id that was finally stored.
            var mapper = SessionMapper.FromDbToDto.Compile();
            return mapper(session);
        }

        public async Task UpdateLastActivityAsync(string sessionId)
        {
            // A bad key or a missing row is ignored silently. The query is tracked so the change
            // below is saved.
            if (!TryParseSessionId(sessionId, out var id)) return;

            var session = await beasContext.Sessions.FirstOrDefaultAsync(x => x.Id == id);
            if (session == null) return;

            session.LastActivityAt = DateTime.Now;
            await beasContext.SaveChangesAsync();
        }

        public async Task UpdateSapSessionIdAsync(string sessionId, string newSapSessionId)
        {
            if (!TryParseSessionId(sessionId, out var id)) return;

            var session = await beasContext.Sessions.FirstOrDefaultAsync(x => x.Id == id);
            if (session == null) return;

            // Also refreshes LastActivityAt, like UpdateLastActivityAsync.
            session.SapSessionId = newSapSessionId;
            session.LastActivityAt = DateTime.Now;
            await beasContext.SaveChangesAsync();
        }

        public async Task RevokeAsync(string sessionId, string? reason = null)
        {
            // Unlike the other commands, both an unparsable key and a missing row throw
            // KeyNotFoundException.
            if (!TryParseSessionId(sessionId, out var id))
                throw new KeyNotFoundException($"Session '{sessionId}' not found.");

            var session = await beasContext.Sessions.FirstOrDefaultAsync(x => x.Id == id)
                ?? throw new KeyNotFoundException($"Session '{sessionId}' not found.");

            // IsActive is not checked first, so revoking a closed session overwrites its RevokedAt
            // and RevokedReason.
            session.IsActive = "N";
            session.RevokedAt = DateTime.Now;
            session.RevokedReason = reason;
            await beasContext.SaveChangesAsync();
        }

        public async Task CleanupExpiredSessionsAsync()
        {
            var now = DateTime.Now;
            // The comparison is strict, so a session whose ExpiresAt equals now stays active.
            var expired = await beasContext.Sessions
                .Where(s => s.IsActive == "Y" && s.ExpiresAt < now)
                .ToListAsync();

            foreach (var session in expired)
            {
                session.IsActive = "N";
                session.RevokedAt = now;
                session.RevokedReason = "Expired";
            }

            // Skips the save when nothing expired.
            if (expired.Count > 0)
                await beasContext.SaveChangesAsync();
        }

        public async Task EnforceMaxSessionsAsync(string userCode, int maxSessions)
        {
            var activeSessions = await beasContext.Sessions
                .Where(s => s.UserCode == userCode && s.IsActive == "Y")
                .OrderByDescending(s => s.CreatedAt)
                .ToListAsync();

            // Sessions are ordered newest first, so Skip keeps the maxSessions newest and revokes
            // the rest. Example: 5 active with maxSessions 3 revokes the two oldest; maxSessions 0
            // revokes all.
            if (activeSessions.Count <= maxSessions) return;

            var toRevoke = activeSessions.Skip(maxSessions).ToList();
            var now = DateTime.Now;
            foreach (var session in toRevoke)
            {
                session.IsActive = "N";
                session.RevokedAt = now;
                session.RevokedReason = "MaxSessionsExceeded";
            }

            await beasContext.SaveChangesAsync();
        }

        // ── Observabilidad ────────────────────────────────────────

        public async Task<SessionKpiDto> GetKpisAsync()
        {
            // Local midnight, so totalToday counts sessions created since midnight whether or not
            // they are still open.
            var today = DateTime.Today;

            var activeCount = await beasContext.Sessions
                .AsNoTracking()
                .CountAsync(s => s.IsActive == "Y");

            var totalToday = await beasContext.Sessions
                .AsNoTracking()
                .CountAsync(s => s.CreatedAt >= today);

            // Solo sesiones con ambas fechas para calcular duración
            var withDuration = await beasContext.Sessions
                .AsNoTracking()
                .Where(s => s.IsActive == "Y" && s.CreatedAt != null && s.LastActivityAt != null)
                .Select(s => new { s.CreatedAt, s.LastActivityAt })
                .ToListAsync();

            // The mean covers only active sessions, taken as LastActivityAt minus CreatedAt, and
            // is 0 when there are none. Sessions of 10 and 30 minutes give 20.
            var avgMinutes = withDuration.Count > 0
                ? withDuration.Average(s => (s.LastActivityAt!.Value - s.CreatedAt!.Value).TotalMinutes)
                : 0.0;

            return new SessionKpiDto
            {
                ActiveCount = activeCount,
                TotalToday = totalToday,
                AvgSessionDurationMinutes = avgMinutes
            };
        }

        public async Task<List<SessionChartPointDto>> GetSessionsOverTimeAsync(int days)
        {
            // For days = 7 the window runs from seven days ago to today, giving 8 points.
            var fromDate = DateTime.Today.AddDays(-days);
            var toDate = DateTime.Today; // rango inclusivo hasta hoy

            // Every session with a CreatedAt is loaded, not only those in the window.
            var sessions = await beasContext.Sessions
                .AsNoTracking()
                .Where(s => s.CreatedAt != null)
                .Select(s => new { Created = s.CreatedAt!.Value, s.IsActive, s.RevokedAt, s.ExpiresAt })
                .ToListAsync();

            // Agrupación en memoria — los datos de observabilidad son pocos
            var result = new List<SessionChartPointDto>();
            for (var i = 0; i <= days; i++)
            {
                var date = fromDate.AddDays(i);

                // A session counts on a date if it was created that day or earlier and is active
                // or was closed that day or later. Its close day is RevokedAt if set, else
                // ExpiresAt. Example: created day 1 and revoked day 3 counts on days 1 to 3 but
                // not 4. A closed row with neither date compares null and still counts.
                var count = sessions.Count(s =>
                    s.Created.Date <= date &&           // ya había sido creada
                    !(s.IsActive == "Y" ? false         // no está cerrada
                        : (s.RevokedAt ?? s.ExpiresAt)?.Date < date));  // no fue cerrada antes de ese día

                result.Add(new SessionChartPointDto { Date = date, Count = count });
            }

            return result;
        }

        public async Task<string?> GetEncryptedPasswordAsync(string sessionId)
        {
            if (!TryParseSessionId(sessionId, out var id)) return null;
            var session = await beasContext.Sessions.AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == id);
            // Null when the key is bad, the row is missing or the row has no encrypted password.
            return session?.EncryptedPassword;
        }

        /// <summary>
        /// Fallback: busca la password cifrada más reciente de cualquier sesión
        /// del usuario que aún no haya expirado (para re-authenticar en reconexión).
        /// </summary>
        public async Task<string?> GetLatestEncryptedPasswordByUserCodeAsync(string userCode)
        {
            // Both sides are upper-cased, so the match ignores case. IsActive is not checked, so a
            // revoked session that has not expired can still supply the password; the newest
            // created one wins.
            var normalizedUserCode = userCode.ToUpperInvariant();
            var now = DateTime.Now;

            return await beasContext.Sessions
                .AsNoTracking()
                .Where(x => x.UserCode != null
                            && x.UserCode.ToUpper() == normalizedUserCode
                            && x.EncryptedPassword != null && x.EncryptedPassword != ""
                            && x.ExpiresAt > now)
                .OrderByDescending(x => x.CreatedAt)
                .Select(x => x.EncryptedPassword)
                .FirstOrDefaultAsync();
        }

        public async Task<string?> GetSapSessionIdAsync(string sessionId)
        {
            if (!TryParseSessionId(sessionId, out var id)) return null;
            var session = await beasContext.Sessions.AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == id);
            // Same lookup as GetEncryptedPasswordAsync, returning the SAP session id instead.
            return session?.SapSessionId;
        }
    }
}
