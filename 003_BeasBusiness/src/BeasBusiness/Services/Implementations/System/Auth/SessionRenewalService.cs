using System.Collections.Concurrent;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System.Auth;

namespace BeasBusiness.Services.Implementations.System.Auth
{
    /// <summary>
    /// Keeps one SAP session per user session and company. Cache and locks are static, so every
    /// instance in the process shares them, and concurrent renewals for the same key are
    /// serialised.
    /// </summary>
    public class SessionRenewalService : ISessionRenewalService
    {
        // Per-session renewal lock prevents thundering herd when N legacy workers all
        // detect an expired SAP session token simultaneously after a restart.
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> SessionLocks = new();

        /// <summary>
        /// Renewed SAP session tokens, keyed by company + session id. Valid until their recorded
        /// expiry so repeat renewals skip repository lookups and the SBO login round trip. Each
        /// company has its own Service Layer session, so both halves of the key are required.
        /// Session ids are server-generated unique IDs, so they cannot collide across tenants.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (string SapSessionId, DateTime ExpiresAtUtc)> RenewalCache = new();

        // Dropped a little early so a token is never used in its last moments.
        private static readonly TimeSpan BearerRenewalMargin = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Sweeps run at most once per interval, and only when an entry is written; there is no
        /// timer.
        /// </summary>
        private static readonly TimeSpan SweepInterval = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Earliest tick at which the next sweep may run. 0 makes the next Remember sweep at once.
        /// </summary>
        private static long nextSweepTicks;

        private readonly ISessionsRepository sessionsRepository;
        private readonly ISessionEncryptionService encryptionService;
        private readonly IAuthRepository authRepository;
        private readonly ISapB1IamClient sapB1Iam;

        public SessionRenewalService(
            ISessionsRepository sessionsRepository,
            ISessionEncryptionService encryptionService,
            IAuthRepository authRepository,
            ISapB1IamClient sapB1Iam)
        {
            this.sessionsRepository = sessionsRepository;
            this.encryptionService = encryptionService;
            this.authRepository = authRepository;
            this.sapB1Iam = sapB1Iam;
        }

        /// <summary>
        /// Lookup order is cache, then the stored DB id, then a fresh renewal. A DB value is
        /// returned without a liveness check; when SAP rejects it, callers use
        /// ForceRenewSapSessionAsync.
        /// </summary>
        public async Task<string> GetOrRenewSapSessionAsync(string sessionId, string companyDB)
        {
            // Check the in-memory cache first — avoids DB round-trip on every request.
            if (RenewalCache.TryGetValue(CacheKey(companyDB, sessionId), out var cached)
                && cached.ExpiresAtUtc > DateTime.UtcNow)
            {
                return cached.SapSessionId; // already renewed by this instance recently
            }

            var dbSessionId = await sessionsRepository.GetSapSessionIdAsync(sessionId);

            // If DB has a session ID, validate it hasn't expired (opportunistic check not possible
            // without a live SAP call, so we trust the DB value as the authoritative one).
            if (!string.IsNullOrEmpty(dbSessionId))
            {
                return dbSessionId;
            }

            // Reached only when the DB holds no id, whether null or empty.
            return await RenewSapSessionInternalAsync(sessionId, companyDB);
        }

        /// <summary>
        /// Forces SAP session renewal even if the DB has a session ID.
        /// Used when SAP returns "Authentication credentials rejected" for a DB-stored session ID
        /// that has expired in SAP Service Layer — a scenario that <see cref="GetOrRenewSapSessionAsync"/>
        /// cannot detect because it only checks for empty strings, not actual liveness.
        /// </summary>
        public async Task<string> ForceRenewSapSessionAsync(string sessionId, string companyDB)
        {
            // The cache is cleared first so the re-check inside the lock cannot hand back the
            // rejected id.
            RenewalCache.TryRemove(CacheKey(companyDB, sessionId), out _);

            // Clear the stale SAP session ID in DB so other workers don't race on it.
            await sessionsRepository.UpdateSapSessionIdAsync(sessionId, "");
            return await RenewSapSessionInternalAsync(sessionId, companyDB);
        }

        /// <summary>
        /// A bearer expiring at 10:00:00 is cached until 09:59:00. If its expiry is under 60 s
        /// away, the entry is stale on arrival and the next read misses.
        /// </summary>
        public void RememberServiceLayerBearer(string companyDB, string sessionId, string sapSessionId, DateTime expiresAtUtc)
        {
            // Drop the bearer slightly before its API expiry so a request never uses it in the last
            // moments of its life.
            Remember(CacheKey(companyDB, sessionId), sapSessionId, expiresAtUtc - BearerRenewalMargin);
        }

        public void Forget(string companyDB, string sessionId)
        {
            var key = CacheKey(companyDB, sessionId);
            RenewalCache.TryRemove(key, out _);
            SessionLocks.TryRemove(key, out _);
        }

        /// <summary>
        /// The company is trimmed and upper-cased, so " sbodemo" and "SBODEMO" share an entry. The
        /// session id is used as given and is case-sensitive.
        /// </summary>
        private static string CacheKey(string companyDB, string sessionId)
            => companyDB.Trim().ToUpperInvariant() + "|" + sessionId;

        private static void Remember(string key, string sapSessionId, DateTime expiresAtUtc)
        {
            RenewalCache[key] = (sapSessionId, expiresAtUtc);
            SweepExpired(DateTime.UtcNow);
        }

        /// <summary>
        /// Removes cache entries past their expiry. Such entries are already refused by the read
        /// path, so sweeping them changes nothing — it only stops the map accumulating bearers
        /// that will never be read again.
        /// Time-based rather than count-based, so the hot path stays a compare-and-swap instead of a
        /// dictionary scan. The compare-exchange lets several workers share one sweep.
        /// </summary>
        internal static void SweepExpired(DateTime nowUtc)
        {
            // Interlocked.Read keeps the 64-bit value from tearing. Only the caller whose
            // CompareExchange swaps due for now + 5 min sweeps; the rest return. For example, with
            // due at 12:00, a call at 12:01 sweeps and sets the next due time to 12:06.
            var due = Interlocked.Read(ref nextSweepTicks);
            if (nowUtc.Ticks < due
                || Interlocked.CompareExchange(ref nextSweepTicks, nowUtc.Add(SweepInterval).Ticks, due) != due)
            {
                return;
            }

            foreach (var pair in RenewalCache)
            {
                if (pair.Value.ExpiresAtUtc <= nowUtc)
                {
                    // The key-and-value overload removes only an unchanged entry, so a bearer
                    // refreshed concurrently by Remember survives.
                    RenewalCache.TryRemove(pair);
                }
            }
        }

        /// <summary>For tests: report whether a bearer is cached for the tenant/session pair.</summary>
        internal static bool IsCached(string companyDB, string sessionId) => RenewalCache.ContainsKey(CacheKey(companyDB, sessionId));

        /// <summary>
        /// Resetting to 0 makes the next Remember sweep.
        /// </summary>
        internal static void ResetSweepForTests() => Interlocked.Exchange(ref nextSweepTicks, 0);

        private async Task<string> RenewSapSessionInternalAsync(string sessionId, string companyDB)
        {
            var key = CacheKey(companyDB, sessionId);
            // Under a race GetOrAdd may build a spare semaphore, but only one is stored and every
            // caller gets that one.
            var semaphore = SessionLocks.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
            await semaphore.WaitAsync();
            try
            {
                // Re-check cache inside the lock — another instance may have renewed already.
                if (RenewalCache.TryGetValue(key, out var cached) && cached.ExpiresAtUtc > DateTime.UtcNow)
                {
                    return cached.SapSessionId;
                }

                // Sessions that are missing or inactive are never renewed; the caller must log in
                // again.
                var session = await sessionsRepository.GetByKeyAsync(sessionId);
                if (session == null || !session.IsActive)
                    throw new UnauthorizedAccessException("Session not found or inactive.");

                var encryptedPassword = await sessionsRepository.GetEncryptedPasswordAsync(sessionId);
                if (string.IsNullOrEmpty(encryptedPassword))
                    throw new UnauthorizedAccessException("No credentials available for session renewal.");

                // B1 IAM sessions hold the B1 IAM refresh token, not the SAP password.
                if (Others.Auth.SapB1IamCredential.IsStored(encryptedPassword))
                    return await RenewSapB1IamBearerAsync(companyDB, sessionId, encryptedPassword);

                // Legacy path: the stored value is the encrypted SAP password, used for a fresh
                // SBO login.
                var sapPassword = encryptionService.Decrypt(encryptedPassword);
                var loginResult = await authRepository.LoginSBOAsUserAsync(companyDB, session.UserCode, sapPassword);

                if (!loginResult.Success || string.IsNullOrEmpty(loginResult.SessionId))
                    throw new UnauthorizedAccessException($"SAP session renewal failed: {loginResult.Error}");

                // The DB is written before caching, so other instances that read the DB also see
                // the new id.
                await sessionsRepository.UpdateSapSessionIdAsync(sessionId, loginResult.SessionId);

                // Keep the renewed session in the cache for a short while only.
                Remember(key, loginResult.SessionId, DateTime.UtcNow.AddSeconds(30));
                // This cache entry lives only 30 s, so later calls fall back to the DB value.
                return loginResult.SessionId;
            }
            finally
            {
                // Released in finally so a failed renewal never leaves other waiters on this key
                // blocked.
                semaphore.Release();
            }
        }

        /// <summary>
        /// Gets a fresh B1 IAM bearer with the stored refresh token and caches it until shortly
        /// before its API expiry. Re-checking the cache first is what makes this the thundering-herd fix:
        /// when the bearer aged out, the first worker through the lock refreshes it and the rest
        /// read it back — without that, every worker trips B1 IAM's one-shot refresh-token replay
        /// defence at once and the whole request burst returns 503 for the next Lifetime.
        /// </summary>
        private async Task<string> RenewSapB1IamBearerAsync(string companyDB, string sessionId, string storedCredential)
        {
            // An unreadable stored credential gets the same message as a missing one.
            if (!Others.Auth.SapB1IamCredential.TryRead(storedCredential, encryptionService.Decrypt, out var refreshToken, out var companyId))
                throw new UnauthorizedAccessException("No credentials available for session renewal.");

            var tokens = await sapB1Iam.RefreshAsync(refreshToken);
            if (!tokens.Success)
            {
                // Unreachable IAM surfaces as 503 so the request can be retried. Any other failure
                // is treated as rejected credentials.
                if (tokens.IsTransientFailure)
                    throw new HttpRequestException($"SAP B1 IAM is not reachable to renew the session ({tokens.Error}).", null, global::System.Net.HttpStatusCode.ServiceUnavailable);

                throw new UnauthorizedAccessException($"SAP B1 IAM session renewal failed: {tokens.Error}");
            }

            // A rotated refresh token is persisted before the bearer is cached. The old token is
            // one-shot, so losing the new one would leave the session unable to renew.
            if (!string.IsNullOrEmpty(tokens.RefreshToken) && tokens.RefreshToken != refreshToken)
                await sessionsRepository.UpdateEncryptedPasswordAsync(sessionId, Others.Auth.SapB1IamCredential.Store(tokens.RefreshToken, companyId, encryptionService.Encrypt));

            var sapSessionId = Others.Auth.SapB1IamCredential.ServiceLayerSession(companyId, tokens.AccessToken);
            RememberServiceLayerBearer(companyDB, sessionId, sapSessionId, tokens.AccessTokenExpiresAtUtc);
            return sapSessionId;
        }
    }
}
