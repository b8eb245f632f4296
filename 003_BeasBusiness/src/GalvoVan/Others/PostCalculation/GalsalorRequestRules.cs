using BeasBusiness.Data;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.ProductCostingAnalysis;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.PostCalculation.Engine;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
namespace BeasBusiness.Others.PostCalculation;

/// <summary>
/// The engine-independent validation of a valuation request: the type and valuation code,
/// the calculation period's bounds, the rate-card code, the calculation schema's code.
/// </summary>
internal static class GalsalorRequestRules
{
    private const string Prefix = "SYSTEM.MESSAGES.ERRORS.";

    private const string OwnSchema = "own";

    /// <summary>The valuation codes that need no lookup in the price lists.</summary>
    private static readonly HashSet<string> FixedValuations = ["B", "V", "W", "E", "P", "K", "D"];

    /// <summary>The calculation types that can be run.</summary>
    private static readonly HashSet<string> Types = ["S", "A", "1"];

    /// <summary>
    /// Refuses a request whose parameters are plainly wrong, before the snapshot is read: the type and the valuation against
    /// their code lists, the calculation period's own bounds and the rate-card and the calculation schema against their tables.
    /// </summary>
    public static async Task EnsureRunnableAsync(
        BeasDbContext db, ProductCostingAnalysisRequestDto request, CancellationToken ct)
    {
        // A null type is not in the set, so it is refused too.
        if (!Types.Contains(request.Type))
        {
            throw Refusal("POST_CALC_TYPE_INVALID", "Type must be S (single step), A (accumulated) or 1 (one step).");
        }

        // The start is compared against the effective end, which defaults to today.
        var to = (request.To ?? DateTime.Today).Date;
        // Only dates are compared, so a period that starts and ends on the same day passes
        // whatever the times. A missing start is never refused.
        if (request.From is { } f && f.Date > to)
        {
            // Invariant formatting keeps the message and its parameters the same under any server
            // culture.
            var from = f.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            var bounded = to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            throw Refusal(
                "POST_CALC_PERIOD_REVERSED",
                $"The valuation period starts after it ends: {from} is after {bounded}.", new()
                {
                    ["from"] = from,
                    ["to"] = bounded,
                });
        }

        var valuation = (request.Valuation ?? "").Trim();
        // An empty valuation passes unchecked. Fixed codes match case-sensitively and skip the
        // database. Anything else must be plain digits with no sign or spaces, because
        // NumberStyles.None rejects them, and must match a price list number.
        if (valuation != "" && !FixedValuations.Contains(valuation) && !await IsPriceListAsync(db, valuation, ct))
        {
            throw Refusal(
                "POST_CALC_VALUATION_UNKNOWN",
                $"Valuation {valuation} is not known. Use B, V, W, E, P, K, D or the number of a price list.",
                new() { ["valuation"] = valuation });
        }

        var costRate = request.CostRate?.Trim() ?? "";
        // A blank or null cost rate skips the lookup. Otherwise the trimmed code must exist among
        // the rate-card heads.
        if (costRate != "" && !await db.ResourceCostRateHeads.AsNoTracking()
                .AnyAsync(c => c.CostRateCode == costRate, ct))
        {
            // An unknown code raises a not-found error, not a validation refusal, so callers see a
            // different error kind.
            throw new EntityNotFoundException("COST_RATE", costRate);
        }

        // The own schema needs no lookup; any other code must be one the database knows.
        var schema = request.SchemaId?.Trim() ?? "";
        // Only "own" is matched ignoring case. Any other code goes to the database trimmed, and
        // matching follows the database's own collation.
        if (schema != "" && !string.Equals(schema, OwnSchema, StringComparison.OrdinalIgnoreCase)
            && !await db.CalculationSchemas.AsNoTracking().AnyAsync(s => s.Code == schema, ct))
        {
            throw new EntityNotFoundException("CALCULATION_SCHEMA", schema);
        }
    }

    /// <summary>
    /// Translates a refusal raised by the engine into a business-rule error with status 422.
    /// </summary>
    public static BusinessRuleException ToBusinessRule(GalsalorUnsupportedException refusal) =>
        new(refusal.Code, refusal.MessageKey, refusal.Message)
        {
            Status = 422,
            Params = refusal.Parameters,
            MessageParams = refusal.Parameters,
        };

    /// <summary>Whether the code is the number of one of the company's price lists.</summary>
    private static async Task<bool> IsPriceListAsync(BeasDbContext db, string valuation, CancellationToken ct) =>
        int.TryParse(valuation, NumberStyles.None, CultureInfo.InvariantCulture, out var listNumber)
        && await db.PriceLists.AsNoTracking().AnyAsync(p => p.ListNum == listNumber, ct);

    /// <summary>
    /// The key gets the prefix, so "POST_CALC_TYPE_INVALID" becomes
    /// "SYSTEM.MESSAGES.ERRORS.POST_CALC_TYPE_INVALID".
    /// </summary>
    private static LocalizedValidationException Refusal(
        string key, string english, Dictionary<string, object>? parameters = null) =>
        new(Prefix + key, english, parameters);
}
