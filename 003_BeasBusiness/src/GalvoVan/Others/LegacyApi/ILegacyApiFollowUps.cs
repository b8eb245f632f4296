namespace BeasBusiness.Others.LegacyApi;

/// <summary>
/// Kicks off follow-up calls against the public legacy ABAP API
/// (<c>call/entry/{endpoint}</c>).
///
/// Mirrors the legacy
/// reference-businesslogic's <c>LegacyApiFollowUpHelper.RunConcurrently</c>:
/// a batch of GET follow-ups is fired concurrently with a hard shared deadline.
///
/// NOT the authenticated client: the legacy ABAP API authenticates this call with the
/// <c>Api-Key</c> header alone, with no X-Service-Key gateway lookup. Kept separate from
/// <see cref="ILegacyApiClient"/> on purpose; the two only share the base path.
/// </summary>
public interface ILegacyApiFollowUps
{
    /// <summary>
    /// Fires <c>GET call/entry/{endpoint}</c> for every endpoint concurrently and awaits
    /// them until <paramref name="budget"/> elapses; any call still in flight at the deadline
    /// is abandoned (its own per-request timeout cleans it up). A failed or slow call is
    /// logged, never raised — quality of life, nothing else blocks on it.
    /// </summary>
    /// <param name="endpoints">Paths after <c>call/entry/</c> — query string included.</param>
    /// <param name="budget">Shared deadline for the <b>whole batch</b>, not per call.</param>
    /// <param name="what">Human context for the log lines (e.g. "post-login follow-up").</param>
    Task RunAsync(IReadOnlyList<string> endpoints, TimeSpan budget, string what);
}
