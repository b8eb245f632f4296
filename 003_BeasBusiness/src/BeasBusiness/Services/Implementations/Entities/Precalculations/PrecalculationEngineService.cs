/*
 * Finds out which functions the remote calculation engine offers by requesting a member that does
 * not exist and parsing the function list from the error reply. That set is cached in static
 * fields shared by all instances, refreshed after ten minutes, and guarded by a semaphore.
 * GetCapabilitiesAsync reports availability and turns connection failures into a reason instead of
 * an exception. EnsureAvailableAsync throws when a function is missing. InsertObjectAsync runs
 * that check first, then calls the function and parses the new id from the reply.
 */
using System.Net;
using System.Text.RegularExpressions;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

/// <summary>Talks to the beasLite calculation engine: discovers which functions the installed build
/// offers and calls them.</summary>
public partial class PrecalculationEngineService : IPrecalculationEngine
{
    /// <summary>The server function that inserts one line and runs the engine, returning the new
    /// line's id.</summary>
    public const string InsertObjectFunction = "InsertObject";

    private const string Collection = "/odata4/Calculation";
    private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(10);
    /// <summary>
    /// One permit, so at most one probe runs at a time across the whole process.
    /// </summary>
    private static readonly SemaphoreSlim CacheLock = new(1, 1);
    private static HashSet<string>? cachedFunctions;
    /// <summary>
    /// Only meaningful while cachedFunctions is non-null; the cache is valid for CacheLifetime
    /// after this instant.
    /// </summary>
    private static DateTime cachedAt;

    private readonly ILegacyApiClient legacyApiClient;

    public PrecalculationEngineService(ILegacyApiClient legacyApiClient)
    {
        this.legacyApiClient = legacyApiClient;
    }

    public async Task<PrecalculationEngineCapabilitiesDto> GetCapabilitiesAsync(CancellationToken ct = default)
    {
        HashSet<string> functions;
        try
        {
            functions = await GetFunctionsAsync(ct);
        }
        catch (Exception e) when (e is LegacyApiException or HttpRequestException or TimeoutException)
        {
            // Unreachable engine yields a report with a reason rather than an exception; other
            // exception types still propagate.
            return new PrecalculationEngineCapabilitiesDto
            {
                Recalculate = true,
                Reason = "The calculation engine (beas.exe) could not be reached: " + e.Message,
            };
        }

        var capabilities = new PrecalculationEngineCapabilitiesDto
        {
            InsertObject = functions.Contains(InsertObjectFunction),
            Recalculate = true,
        };
        if (!capabilities.InsertObject)
        {
            capabilities.Reason = "The installed beas build does not offer Calculation/InsertObject yet.";
        }

        return capabilities;
    }

    public async Task EnsureAvailableAsync(string function, CancellationToken ct = default)
    {
        var functions = await GetFunctionsAsync(ct);
        if (!functions.Contains(function))
        {
            // The 501 status marks the missing function as a gap in the installed build, not a bad
            // request.
            throw new RenrizaOperationException(
                "The installed beas build does not offer the calculation engine function Calculation/" +
                function + " yet, so this change cannot be calculated. Nothing was saved.",
                (int)HttpStatusCode.NotImplemented);
        }
    }

    public async Task<int> InsertObjectAsync(int precalculationId, int lineId, int type, string itemCode,
        CancellationToken ct = default)
    {
        await EnsureAvailableAsync(InsertObjectFunction, ct);
        // For example, arguments 5, 12, 1, "A B" produce InsertObject(5,12,1,"A%20B") appended to
        // the collection path.
        var result = await CallAsync($"{InsertObjectFunction}({precalculationId},{lineId},{type},{Quote(itemCode)})", ct);

        // The engine returns the new line's id as an OData value: { "value": "42" }.
        var match = ValuePattern().Match(result);
        // The pattern also captures negative numbers, so ids of zero or below are rejected here
        // along with unparsable replies.
        if (!match.Success || !int.TryParse(match.Groups[1].Value, out var objectId) || objectId <= 0)
        {
            throw new RenrizaOperationException("The calculation engine could not insert the line: " + result,
                (int)HttpStatusCode.UnprocessableEntity);
        }

        return objectId;
    }

    /// <summary>Each build carries its own function set, so a long-running process must rediscover it
    /// after an upgrade.</summary>
    internal static void ResetCache() => cachedFunctions = null;

    private async Task<HashSet<string>> GetFunctionsAsync(CancellationToken ct)
    {
        // Fast path without the lock; the same test is repeated inside the lock, because another
        // caller may have refreshed the cache while this one waited.
        if (cachedFunctions != null && DateTime.UtcNow - cachedAt < CacheLifetime)
        {
            return cachedFunctions;
        }

        // If cancellation fires here, the lock was never taken and the finally block is not
        // reached, so no stray Release happens.
        await CacheLock.WaitAsync(ct);
        try
        {
            if (cachedFunctions != null && DateTime.UtcNow - cachedAt < CacheLifetime)
            {
                return cachedFunctions;
            }

            // A nonexistent member makes the engine reply with the list of functions it runs here.
            var response = await legacyApiClient.GetAsync(Collection + "/ZzWebClientProbe()", ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            var match = FunctionListPattern().Match(body);
            if (!match.Success)
            {
                // An empty result is not cached, so the next call probes again, and until then
                // every function counts as unavailable.
                return [];
            }

            // For example, "functions available: InsertObject(), Recalc()" becomes {InsertObject,
            // Recalc}, matched case-insensitively.
            cachedFunctions = match.Groups[1].Value
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(f => f.TrimEnd('(', ')'))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            cachedAt = DateTime.UtcNow;
            return cachedFunctions;
        }
        finally
        {
            CacheLock.Release();
        }
    }

    private async Task<string> CallAsync(string function, CancellationToken ct)
    {
        var response = await legacyApiClient.GetAsync(Collection + "/" + function, ct);
        var content = await response.Content.ReadAsStringAsync(ct);
        // Non-success replies become HttpRequestException carrying the status and body.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"RENRIZA Error ({(int)response.StatusCode}): {content}", null, response.StatusCode);
        }

        return content;
    }

    /// <summary>String arguments are URL-quoted as UTF-8 with every non-ASCII byte escaped.</summary>
    private static string Quote(string? value) =>
        "\"" + Uri.EscapeDataString(value ?? string.Empty) + "\"";

    /// <summary>
    /// Captures everything after the marker up to the next double quote, which ends the message
    /// string in a JSON body.
    /// </summary>
    [GeneratedRegex(@"functions available:\s*([^""]*)", RegexOptions.IgnoreCase)]
    private static partial Regex FunctionListPattern();

    /// <summary>
    /// Accepts the number quoted or bare, e.g. "value": "42" or "value":42.
    /// </summary>
    [GeneratedRegex(@"""value""\s*:\s*""?(-?\d+)")]
    private static partial Regex ValuePattern();
}
