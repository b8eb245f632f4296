/*
 * Assigns each /api request to a concurrency partition and gives every partition except the
 * unlimited one its own concurrency limiter. As a result, one company and user, or one remote
 * address, can only hold a fixed number of requests in flight. Create takes the limits and calls
 * PartitionFor on every request. Partitions are compared by value, so equal keys share one
 * limiter. The default partition value doubles as the marker for requests that bypass limiting.
 */
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.RateLimiting;

namespace ValdaVex.Infrastructure.RateLimiting;

/// <summary>
/// Builds the partitioned in-flight ceiling for the <c>/api</c> routes. Authenticated requests are
/// limited per company and user; unauthenticated requests are partitioned by their remote address,
/// except on endpoints that enable their own rate limiting, which are left unlimited here. Routes
/// outside <c>/api</c> and principals without company or user are unlimited.
/// </summary>
internal static class ApiConcurrencyLimiter
{
    /// <summary>
    /// Creates the partitioned limiter. A limit of one forces all work of a partition through a
    /// single slot, with further requests queued oldest first.
    /// </summary>
    internal static PartitionedRateLimiter<HttpContext> Create(int permitLimit, int queueLimit)
        => PartitionedRateLimiter.Create<HttpContext, ApiConcurrencyPartition>(context =>
        {
            var partition = PartitionFor(context);
            // Only PartitionFor's Unlimited equals default. An address partition always carries a
            // non-null RemoteAddress and an authenticated one a non-empty company, so neither can
            // collide with it. With PermitLimit 2 and QueueLimit 1, a third concurrent request
            // waits and a fourth is rejected.
            return partition == ApiConcurrencyPartition.Unlimited
                ? RateLimitPartition.GetNoLimiter(partition)
                : RateLimitPartition.GetConcurrencyLimiter(partition, _ => new ConcurrencyLimiterOptions
                {
                    PermitLimit = permitLimit,
                    QueueLimit = queueLimit,
                    QueueProcessingOrder = QueueProcessingOrder.OldestFirst
                });
        });

    /// <summary>
    /// Derives the limiting partition of a request from its path, authentication outcome and endpoint.
    /// </summary>
    internal static ApiConcurrencyPartition PartitionFor(HttpContext context)
    {
        if (!context.Request.Path.StartsWithSegments("/api"))
            return ApiConcurrencyPartition.Unlimited;

        if (context.User.Identity?.IsAuthenticated != true)
        {
            if (context.GetEndpoint()?.Metadata.GetMetadata<EnableRateLimitingAttribute>() is not null)
                return ApiConcurrencyPartition.Unlimited;
            // Requests without a remote address all share the single "unknown" partition, so they
            // are limited together.
            return new ApiConcurrencyPartition(null, null, context.Connection.RemoteIpAddress?.ToString()
                ?? "unknown");
        }

        var companyDB = context.User.FindFirst("CompanyDB")?.Value;
        var userCode = context.User.FindFirst("UserCode")?.Value;
        if (string.IsNullOrEmpty(companyDB) || string.IsNullOrEmpty(userCode))
            return ApiConcurrencyPartition.Unlimited;

        // Keys compare ordinally, so the same user with differently cased claim values lands in
        // two separate partitions.
        return new ApiConcurrencyPartition(companyDB, userCode);
    }
}

/// <summary>
/// The partition key of the concurrency limiter: one independently limited unit per company and user
/// for authenticated requests and one per remote address for unauthenticated requests.
/// </summary>
internal readonly record struct ApiConcurrencyPartition(
    string? CompanyDB,
    string? UserCode,
    string? RemoteAddress = null)
{
    /// <summary>The partition used for requests that are not limited.</summary>
    internal static readonly ApiConcurrencyPartition Unlimited = default;
}
