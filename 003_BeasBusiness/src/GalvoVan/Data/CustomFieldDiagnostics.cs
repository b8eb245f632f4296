using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Data
{
    /// <summary>Per-tenant, in-memory, last-failure-per-(entity, field) cache
    /// of custom-field failures.
    ///
    /// <para>Bounded: failures are keyed by (tenantId, entityName, fieldName)
    /// and overwritten on each new failure, so the buffer is bounded by the
    /// number of unique custom-field definitions, not the call rate.</para></summary>
    public sealed class CustomFieldDiagnostics
    {
        private readonly ConcurrentDictionary<(string TenantId, string EntityName, string FieldName), Failure> failures =
            new ConcurrentDictionary<(string, string, string), Failure>();

        public void RecordFailure(string tenantId, string entityName, string fieldName, Exception exception)
        {
            // Indexer assignment overwrites any earlier failure for the same key, so only the
            // latest failure per (tenant, entity, field) is kept.
            failures[(tenantId, entityName, fieldName)] = new Failure(
                Message: Describe(exception),
                OccurredAtUtc: DateTime.UtcNow);
        }

        public void Clear(string tenantId, string entityName, string fieldName)
        {
            failures.TryRemove((tenantId, entityName, fieldName), out _);
        }

        /// <summary>Drop any stale failures for this (tenant, entity).
        /// Failures for OTHER entities are preserved.</summary>
        public void ClearEntity(string tenantId, string entityName)
        {
            // Keys are copied with ToList before removal so the loop never enumerates a live view
            // while removing from it. Tenant match is ordinal and case-sensitive; entity match
            // ignores case.
            foreach (var key in failures.Keys.Where(k => k.TenantId == tenantId
                                                      && string.Equals(k.EntityName, entityName, StringComparison.OrdinalIgnoreCase))
                                             .ToList())
            {
                failures.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// Returns the tenant's failures for one entity, newest first, as a fresh list; an empty
        /// list when none exist.
        /// </summary>
        public IReadOnlyList<CustomFieldDiagnostic> GetForEntity(string tenantId, string entityName)
        {
            return failures
                .Where(kvp => kvp.Key.TenantId == tenantId
                           && string.Equals(kvp.Key.EntityName, entityName, StringComparison.OrdinalIgnoreCase))
                .Select(kvp => new CustomFieldDiagnostic
                {
                    FieldName = kvp.Key.FieldName,
                    Message = kvp.Value.Message,
                    OccurredAtUtc = kvp.Value.OccurredAtUtc,
                })
                .OrderByDescending(d => d.OccurredAtUtc)
                .ToList();
        }

        /// <summary>
        /// Walks to the innermost exception, whose message is usually the database error rather
        /// than a wrapper's generic text.
        /// </summary>
        internal static string Describe(Exception exception)
        {
            while (exception.InnerException != null) exception = exception.InnerException;
            return exception.Message;
        }

        private readonly record struct Failure(string Message, DateTime OccurredAtUtc);
    }
}
