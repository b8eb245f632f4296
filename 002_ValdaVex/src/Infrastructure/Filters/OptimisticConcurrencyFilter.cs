using ValdaVex.Infrastructure.Errors;
using BeasBusiness.Data;
using BeasBusiness.Others.Tenant;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValdaVex.Infrastructure.Filters
{
    /// <summary>
    /// Compares the version a web client sends in <c>If-Match</c> with a
    /// <c>PUT</c> against the version the record has now, BEFORE the action
    /// runs, and refuses the request when the record has been changed since.
    /// After a successful action the record's version is sent in <c>ETag</c>.
    /// The filter is set up per action by <see cref="OptimisticConcurrencyAttribute"/>.
    /// </summary>
    sealed class OptimisticConcurrencyFilter : IAsyncActionFilter
    {
        BeasDbContext db;
        TenantProvider tenants;
        ExceptionClassifier classifier;

        /// <summary>The record's table.</summary>
        string table;
        /// <summary>The action's parameters that make up the whole key of the record after ALL of them are taken into account.</summary>
        string[] keyArguments;
        /// <summary>The properties whose value does not describe whether the record has been changed.</summary>
        string[] ignoredProperties;
        /// <summary>The subtables that are read as part of the record.</summary>
        string[] includedTables;

        const string AnyVersion = "*";
        const string WeakPrefix = "W/";

        /// <summary>
        /// Creates the filter from several parts of the ASP.NET core.
        /// </summary>
        /// <param name="classifier">Classifies an <see cref="Exception"/> into an HTTP API error.</param>
        /// <param name="db">Reads the record as it stands now.</param>
        /// <param name="includedTables">The subtables that are read as part of the record.</param>
        /// <param name="ignoredProperties">The properties whose value does not describe whether the record has been changed.</param>
        /// <param name="keyArguments">The action's parameters that make up the whole key of the record after ALL of them are taken into account.</param>
        /// <param name="table">The record's table.</param>
        /// <param name="tenants">Provides the tenant of the request.</param>
        public OptimisticConcurrencyFilter(BeasDbContext db, TenantProvider tenants, ExceptionClassifier classifier, string table, string[] keyArguments, string[] ignoredProperties, string[] includedTables)
        {
            this.db = db;
            this.tenants = tenants;
            this.classifier = classifier;
            this.table = table;
            this.keyArguments = keyArguments;
            this.ignoredProperties = ignoredProperties;
            this.includedTables = includedTables;
        }

        /// <summary>
        /// Runs the action with the record's key read from its parameters, so
        /// that the version of the record the web client read and the version
        /// the record became are compared and the latter is remembered in
        /// <c>ETag</c>.
        /// </summary>
        /// <param name="context">The context of the action that is about to run.</param>
        /// <param name="next">Runs the action that this filter surrounds.</param>
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            // A key parameter the action does not have is read as null rather than refused.
            var key = KeyOf(context.ActionArguments);
            var cancellation = context.HttpContext.RequestAborted;
            var request = context.HttpContext.Request;
            // Only a PUT is checked and locked; every other method runs without waiting.
            var isSave = HttpMethods.IsPut(request.Method);

            // The version of the record has to be read BEFORE the decision is
            // made, and the decision is made before the record is changed, or
            // the second web client of a race would be compared against a
            // version that already includes the first web client's change.
            // The lock is per record, so that two records updated at once do
            // not wait for each other.
            using var held = isSave
                ? await RecordLocks.AcquireAsync(LockName(key), cancellation)
                : null;

            // An If-Match of "*" or an empty one counts as no expected version, so such a PUT is
            // never refused.
            var expected = isSave ? ExpectedVersion(request) : null;
            if (expected is not null && await IsStaleAsync(expected, key, cancellation))
            {
                // The action never runs, so the record stays as the conflicting client left it.
                // The If-Match precondition failed: 412, with the conflict's code and text.
                context.Result = ApiErrorWriter.ToResult(context.HttpContext, classifier.ConcurrencyConflict() with { Status = StatusCodes.Status412PreconditionFailed });
                return;
            }

            // A web client that does not say what it read is never refused.
            var readVersion = isSave ? null : await RecordVersion.ComputeAsync(db, table, key, ignoredProperties, includedTables, cancellation);

            var executed = await next();
            // A missing status code counts as success, as does every code below 300; a failed
            // action sends no ETag.
            if (executed.Exception is null && executed.Result is IStatusCodeActionResult { StatusCode: < 300 or null })
            {
                // Anything but a PUT sends the version read before the action
                // ran; a PUT sends the version the record has after it.
                var version = isSave
                    ? await RecordVersion.ComputeAsync(db, table, key, ignoredProperties, includedTables, cancellation)
                    : readVersion;
                // A record that was not found gives no version, and no ETag header is written.
                if (version is not null)
                    context.HttpContext.Response.Headers.ETag = version;
            }
        }

        /// <summary>
        /// The version of the record the web client read, or <c>null</c> when
        /// the web client did not say which one it had.
        /// </summary>
        /// <param name="request">The HTTP request of the very PUT this filter watches.</param>
        static string? ExpectedVersion(HttpRequest request)
        {
            // Several If-Match values are joined into one string and so only match a version equal
            // to that whole string.
            var value = request.Headers.IfMatch.ToString().Trim();
            // A weak tag is compared like a strong one once "W/" is removed.
            if (value.StartsWith(WeakPrefix, StringComparison.Ordinal))
                value = value[WeakPrefix.Length..];
            return value.Length > 0 && value != AnyVersion ? value : null;
        }

        /// <summary>
        /// Talks about <paramref name="key"/> the way every web client can
        /// write it down, so that the same record is never locked twice when
        /// two web clients happen to spell the same key differently.
        /// </summary>
        string LockName(object?[] key)
        {
            // Formatted with the invariant culture and upper-cased, so "abc " and "ABC" lock the
            // same record.
            var parts = key.Select(part => Convert.ToString(part, CultureInfo.InvariantCulture)?.Trim());
            // The tenant is part of the name, so equal keys in two tenants never wait for each
            // other.
            return $"{tenants.GetTenantId()}|{table}|{string.Join('|', parts)}".ToUpperInvariant();
        }

        /// <summary>Reads the action's <paramref name="actionArguments"/> that make up the whole key of the record.</summary>
        /// <param name="actionArguments">The already bound parameters of the action that is about to run.</param>
        object?[] KeyOf(IDictionary<string, object?> actionArguments) =>
            keyArguments.Select(argument => actionArguments.TryGetValue(argument, out var value) ? value : null).ToArray();

        /// <summary>
        /// Whether the version the record has now is different from the version
        /// the web client read. A record that no longer exists is not stale.
        /// </summary>
        /// <param name="expected">The version of the record the web client read.</param>
        /// <param name="key">The key of the record.</param>
        async Task<bool> IsStaleAsync(string expected, object?[] key, CancellationToken cancellation)
        {
            var current = await RecordVersion.ComputeAsync(db, table, key, ignoredProperties, includedTables, cancellation);
            // Null means the record no longer exists; the action then decides how to answer.
            return current is not null && current != expected;
        }
    }

    /// <summary>
    /// Takes one gate per record, so that the decision of whether a
    /// <c>PUT</c> still finds the version the web client read can be made
    /// before the <c>PUT</c> has been executed even when the same record is
    /// updated by more than one web client at once.
    /// </summary>
    /// <remarks>
    /// The gate is a <see cref="System.Threading.SemaphoreSlim"/>, whose
    /// <c>Release()</c> may be done by any thread: an
    /// <see cref="IAsyncActionFilter"/> method may end on a different thread
    /// than the one that acquired its lock.
    /// </remarks>
    static class RecordLocks
    {
        sealed class Gate
        {
            public SemaphoreSlim Semaphore { get; } = new(1, 1);
            public int Users { get; set; }
        }

        /// <summary>
        /// Gates live only while some request holds or waits for them, so the dictionary does not
        /// grow with every record ever updated.
        /// </summary>
        static readonly Dictionary<string, Gate> gates = new();

        /// <summary>
        /// Waits until no other update of the same record is between its
        /// concurrency check and its changes.
        /// </summary>
        /// <param name="name">The name of the record.</param>
        /// <param name="cancellation">Stops the wait when the web client has given up.</param>
        public static async Task<IDisposable> AcquireAsync(string name, CancellationToken cancellation)
        {
            Gate gate;
            lock (gates)
            {
                if (!gates.TryGetValue(name, out gate!))
                {
                    gate = new Gate();
                    gates[name] = gate;
                }
                // Counted inside the same lock as the lookup, so a gate cannot be removed between
                // being found and being waited on.
                gate.Users++;
            }
            try
            {
                await gate.Semaphore.WaitAsync(cancellation);
            }
            catch
            {
                // A cancelled wait still counted itself as a user of the
                // gate, so it has to leave it again.
                Leave(name, gate);
                throw;
            }
            return new Lease(name, gate);
        }

        static void Leave(string name, Gate gate)
        {
            lock (gates)
            {
                gate.Users--;
                // The last user removes the gate; a later request for the same record creates a
                // fresh one.
                if (gate.Users == 0) gates.Remove(name);
            }
        }

        sealed class Lease : IDisposable
        {
            readonly string name;
            readonly Gate gate;
            bool released;

            public Lease(string name, Gate gate)
            {
                this.name = name;
                this.gate = gate;
            }
            public void Dispose()
            {
                // A second Dispose must not release the semaphore again, or two requests could
                // enter the same gate at once.
                if (released) return;
                released = true;
                gate.Semaphore.Release();
                Leave(name, gate);
            }
        }
    }
}
