using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.Shared.Sap;

/// <summary>
/// One line whose price is asked of SAP: item, partner and date, optionally a price list, a unit of measure with its
/// quantity, the inventory quantity and a blanket agreement with its line.
/// </summary>
public sealed record SapItemPriceQuery(
    string ItemCode,
    string CardCode,
    DateTime Date,
    int? PriceList = null,
    int? UoMEntry = null,
    decimal? UoMQuantity = null,
    decimal? InventoryQuantity = null,
    int? AgreementNumber = null,
    int? AgreementLine = null
);

/// <summary>
/// What SAP answered for one line: the price, its currency and the discount this line carries.
/// </summary>
public sealed record SapItemPrice(decimal Price, string Currency, decimal Discount);

/// <summary>
/// Asks SAP for the price of one or many lines, once each.
/// </summary>
public sealed class SapItemPriceService : ISapItemPriceService
{
    /// <summary>
    /// The SAP service layer action posted for each line.
    /// </summary>
    private const string Action = "CompanyService_GetItemPrice";

    /// <summary>
    /// Most lines one instance asks SAP about; past it the database price determination answers the rest.
    /// </summary>
    internal const int MaxRequests = 200;

    /// <summary>
    /// How many lines are asked at a time when they share one session.
    /// </summary>
    internal const int Parallelism = 5;

    /// <summary>
    /// How many failed asks in a row stop any further asking, so the remaining lines are answered by the database.
    /// </summary>
    internal const int MaxFailuresInARow = 3;

    private readonly ISapServiceLayerClient serviceLayer;
    private readonly IHttpContextAccessor? httpContextAccessor;
    private readonly ISessionRenewalService? sessionRenewal;
    private readonly ILogger<SapItemPriceService>? logger;

    /// <summary>
    /// Every line one instance has already had an answer for, so no line is asked twice.
    /// </summary>
    private readonly ConcurrentDictionary<SapItemPriceQuery, SapItemPrice?> answers = new();

    // How many lines one instance has already asked, counted against MaxRequests.
    private int asked = 0;

    // Whether reaching the ceiling has already been logged.
    private bool limitLogged = false;

    // How many asks in a row have failed as unavailable since one last succeeded. Reset by any success.
    private int failuresInARow = 0;

    public SapItemPriceService(
        ISapServiceLayerClient serviceLayer,
        IServiceProvider? services = null,
        ILogger<SapItemPriceService>? logger = null
    )
    {
        this.serviceLayer = serviceLayer;
        httpContextAccessor = services?.GetService<IHttpContextAccessor>();
        sessionRenewal = services?.GetService<ISessionRenewalService>();
        this.logger = logger;
    }

    public async Task<SapItemPrice?> GetAsync(SapItemPriceQuery query, CancellationToken ct = default)
    {
        return (await GetManyAsync([query], ct))[0];
    }

    /// <summary>
    /// Answers every query, asking SAP at most <see cref="Parallelism"/> at a time and repeating none. A line SAP
    /// has no price for comes back null, and so does one whose call failed.
    /// </summary>
    public async Task<IReadOnlyList<SapItemPrice?>> GetManyAsync(
        IReadOnlyList<SapItemPriceQuery> queries,
        CancellationToken ct = default
    )
    {
        // Duplicates and lines answered in earlier calls are not asked again; a cached null counts
        // as answered.
        var open = queries.Distinct().Where(q => !answers.ContainsKey(q)).ToList();
        // Allow consumes the shared ceiling; lines beyond it get no entry and come back null
        // below.
        var allowed = Allow(open);

        if (allowed.Count > 0)
        {
            // The first line is asked on the default login; the rest share the user's session in parallel when one
            // can be found, and are otherwise asked one by one on the default login.
            answers[allowed[0]] = await AskAsync(allowed[0], session: null, ct);

            // The session is only looked up when more than the first line is left to ask.
            var session = allowed.Count > 1 ? await SessionAsync() : null;

            if (session is null)
            {
                foreach (var query in allowed.Skip(1))
                {
                    answers[query] = await AskAsync(query, session: null, ct);
                }
            }
            else
            {
                // Each worker writes its own key of a ConcurrentDictionary, so parallel writes
                // need no further locking.
                await Parallel.ForEachAsync(
                    allowed.Skip(1),
                    new ParallelOptions { MaxDegreeOfParallelism = Parallelism, CancellationToken = ct },
                    async (query, token) => answers[query] = await AskAsync(query, session, token)
                );
            }
        }

        // Results follow the order and repeats of the input, not the deduplicated list.
        return queries.Select(q => answers.GetValueOrDefault(q)).ToList();
    }

    /// <summary>
    /// How many of <paramref name="open"/> may be asked — at most the ceiling as far as it reaches. Logs once, at
    /// warning, the first time the ceiling is hit.
    /// </summary>
    private List<SapItemPriceQuery> Allow(List<SapItemPriceQuery> open)
    {
        // asked and limitLogged are updated without locking, so they assume one GetManyAsync runs
        // at a time per instance. E.g. 180 asked and 50 open gives room 20.
        var room = Math.Max(0, MaxRequests - asked);

        if (open.Count > room && !limitLogged)
        {
            limitLogged = true;
            logger?.LogWarning(
                "SAP price determination: more than {Max} questions in one request; the database price determination answers the rest",
                MaxRequests
            );
        }

        var allowed = open.Take(room).ToList();
        asked += allowed.Count;

        return allowed;
    }

    private async Task<SapItemPrice?> AskAsync(SapItemPriceQuery query, string? session, CancellationToken ct)
    {
        // One request's bad stretch costs at most this many failures before the rest are answered by the database.
        if (Volatile.Read(ref failuresInARow) >= MaxFailuresInARow)
        {
            return null;
        }

        var parameters = Parameters(query);
        var body = new { Parameters = parameters };

        try
        {
            using var doc =
                session is null
                    ? await serviceLayer.PostAndReadAsync<object>(Action, body).WaitAsync(Timeout, ct)
                    : await serviceLayer.PostAndReadAsync<object>(Action, body, session).WaitAsync(Timeout, ct);

            // Any successful reply, even one Read turns into null, resets the failure run.
            Interlocked.Exchange(ref failuresInARow, 0);

            return Read(doc.RootElement);
        }
        catch (Exception e)
            when (e is HttpRequestException
                or TimeoutException
                or JsonException
                or UnauthorizedAccessException
                or InvalidOperationException
                || (e is OperationCanceledException && !ct.IsCancellationRequested)
        )
        {
            logger?.LogWarning(
                e,
                "SAP price determination failed for item {ItemCode} and partner {CardCode}; the database price determination answers",
                query.ItemCode,
                query.CardCode
            );

            // A 4xx is logged and answered null but does not move the run towards the stop.
            if (IsUnavailable(e))
            {
                Interlocked.Increment(ref failuresInARow);
            }

            return null;
        }
    }

    /// <summary>
    /// A time out, a cancellation, a 5xx or a failure without any status counts as SAP being unavailable. A 4xx is
    /// the one call refused and does not.
    /// </summary>
    private static bool IsUnavailable(Exception ex)
    {
        if (ex is TimeoutException or OperationCanceledException)
        {
            return true;
        }

        // No status code means the request never got a reply, so it counts as unavailable.
        return ex is HttpRequestException h && (h.StatusCode is null || (int)h.StatusCode >= 500);
    }

    /// <summary>
    /// The parameters sent to SAP for one line.
    /// </summary>
    private static Dictionary<string, object?> Parameters(SapItemPriceQuery query) =>
        new()
        {
            ["CardCode"] = query.CardCode,
            ["ItemCode"] = query.ItemCode,
            ["Date"] = query.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            ["PriceList"] = query.PriceList,
            ["UoMEntry"] = query.UoMEntry,
            ["UoMQuantity"] = query.UoMQuantity,
            ["InventoryQuantity"] = query.InventoryQuantity,
            ["BlanketAgreementNumber"] = query.AgreementNumber,
            ["BlanketAgreementLine"] = query.AgreementLine,
        };

    /// <summary>
    /// An empty Currency, or a Price that is absent or at most zero, means SAP has no answer.
    /// </summary>
    private static SapItemPrice? Read(JsonElement result)
    {
        var currency = result.TryGetProperty("Currency", out var currencyElement)
            && currencyElement.ValueKind == JsonValueKind.String
                ? currencyElement.GetString()
                : "";

        // Currency is checked before Price; any non-number Price reads as 0 and so as no answer.
        if ((currency ?? "").Trim().Length == 0)
        {
            return null;
        }

        var price =
            result.TryGetProperty("Price", out var priceElement)
            && priceElement.ValueKind == JsonValueKind.Number
                ? priceElement.GetDecimal()
                : 0M;

        if (price <= 0)
        {
            return null;
        }

        // A missing or non-number Discount reads as 0 rather than rejecting the line.
        var discount =
            result.TryGetProperty("Discount", out var discountElement)
            && discountElement.ValueKind == JsonValueKind.Number
                ? discountElement.GetDecimal()
                : 0M;

        return new SapItemPrice(price, currency!.Trim(), discount);
    }

    /// <summary>
    /// The current user's SAP session, renewed when needed. Null when there's no session to use, and the lines are
    /// then asked one by one on the default login.
    /// </summary>
    private async Task<string?> SessionAsync()
    {
        var http = httpContextAccessor?.HttpContext;

        // A SessionId claim takes precedence; when present, a missing renewal service means no
        // session at all, even if a SapSessionId claim exists.
        var sessionGuid = http?.User.FindFirst("SessionId")?.Value;

        if (!string.IsNullOrEmpty(sessionGuid))
        {
            if (sessionRenewal is null)
            {
                return null;
            }

            try
            {
                return await sessionRenewal.GetOrRenewSapSessionAsync(
                    sessionGuid,
                    http!.User.FindFirst("CompanyDB")?.Value ?? ""
                );
            }
            catch (Exception e) when (e is HttpRequestException or InvalidOperationException or UnauthorizedAccessException)
            {
                logger?.LogWarning(e, "SAP price determination: the SAP session could not be resolved; asking one by one");
                return null;
            }
        }

        // Without a SessionId claim, a SapSessionId claim is used as is, with no renewal.
        var session = http?.User.FindFirst("SapSessionId")?.Value;

        return string.IsNullOrEmpty(session) ? null : session;
    }

    /// <summary>
    /// How long one ask may take before it counts as failed.
    /// </summary>
    internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
}
