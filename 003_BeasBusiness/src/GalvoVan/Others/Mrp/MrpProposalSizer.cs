namespace BeasBusiness.Others.Mrp;

using BeasBusiness.Models.MrpProposal;
using BeasBusiness.Models.MrpResult;

/// <summary>
/// Turns one MRP result run into sized proposals: per item the top calculation row inside
/// today + lead time + security days, sized by the item's shortage, size rules and method.
/// </summary>
internal static class MrpProposalSizer
{
    /// <summary>Quantities are rounded to six decimals before the order multiple applies.</summary>
    private const int QuantityDecimals = 6;

    /// <summary>
    /// <paramref name="lines"/> are the result details of these rows, matched per item; <paramref name="calendar"/>
    /// holds the working days from <paramref name="today"/> on.
    /// </summary>
    public static IReadOnlyList<MrpProposalDto> Size(
        IReadOnlyList<MrpResultDto> rows,
        IReadOnlyList<DetailLine> lines,
        IReadOnlyDictionary<DateOnly, bool> calendar,
        DateOnly today,
        int securityDays,
        string method)
    {
        // Lines are grouped by the trimmed item key, so differences in whitespace or a null versus
        // an empty version still match.
        var linesByItem = lines.ToLookup(line => ItemKey(line.ItemCode, line.ItemVersion));
        var proposals = new List<MrpProposalDto>();
        foreach (var row in rows)
        {
            var itemLines = linesByItem[ItemKey(row.ItemCode, row.ItemVersion)];
            var proposal = SizeRow(row, itemLines, calendar, today, securityDays, method);
            if (proposal != null)
            {
                proposals.Add(proposal);
            }
        }

        return proposals;
    }

    /// <summary>Item join key: item code and version, both trimmed.</summary>
    public static (string ItemCode, string ItemVersion) ItemKey(string itemCode, string? itemVersion)
        => (itemCode.Trim(), (itemVersion ?? "").Trim());

    private static MrpProposalDto? SizeRow(
        MrpResultDto row,
        IEnumerable<DetailLine> itemLines,
        IReadOnlyDictionary<DateOnly, bool> calendar,
        DateOnly today,
        int securityDays,
        string method)
    {
        if (!IsOfMethod(row, method))
        {
            return null;
        }

        // Order-related rows are never proposals.
        if (row.IsOrderRelated)
        {
            return null;
        }

        // Window: today plus lead time and security days, counted in workdays.
        var leadTime = Math.Max(0, row.LeadTime ?? 0);
        // Window example: with a lead time of 3 and 2 security days, the end is 5 workdays counted
        // from today.
        var windowEnd = MrpPlanningEndCalendar.AddWorkdays(today, leadTime + securityDays, calendar);
        // Latest position that lies inside the window.
        var line = itemLines
            .Where(line => line.Date.HasValue && DateOnly.FromDateTime(line.Date.Value) <= windowEnd)
            .MaxBy(line => line.Position);
        if (line == null)
        {
            return null;
        }

        // A negative calculation value is a shortage.
        var shortage = -(line.Balance ?? 0);
        if (shortage <= 0)
        {
            return null;
        }

        var quantity = ApplySizeRules(shortage, row.MinimumOrderQuantity, row.OrderMultiple);
        var proposal = MrpProposalMapper.ToProposal(row);
        proposal.Quantity = quantity;
        var factor = row.PurchaseUnitFactor;
        // A missing or non-positive factor leaves the purchase quantity equal to the stock
        // quantity, which avoids division by zero.
        proposal.PurchaseQuantity = factor is > 0
            ? quantity / factor.Value
            : quantity;
        proposal.ProposedDeliveryDate = DeliveryDate(row.DeliveryDate, leadTime, calendar, today)
            .ToDateTime(TimeOnly.MinValue);
        proposal.OrderDate = row.RequirementDate;
        proposal.ProposedIsGrossPrice = row.IsGrossPrice;
        // A blank card code falls back to the default vendor; if both are blank, no supplier is
        // set.
        proposal.Supplier = Text(row.CardCode) ?? Text(row.DefaultVendor);
        proposal.Action = method;
        proposal.AgreementNumber = row.BlanketAgreementId;
        return proposal;
    }

    /// <summary>
    /// Only "B" and "M" select rows; any other method yields no proposals.
    /// </summary>
    private static bool IsOfMethod(MrpResultDto row, string method) =>
        method switch
        {
            "B" => row.IsBuy,
            "M" => row.IsMake,
            _ => false
        };

    /// <summary>Raise to the minimum order quantity, round to six decimals, raise to the multiple.</summary>
    private static decimal ApplySizeRules(decimal shortage, decimal? minimum, decimal? multiple)
    {
        var quantity = shortage;
        if (minimum is { } min && min > quantity)
        {
            quantity = min;
        }

        // Rounding happens before the multiple check so that tiny fractional remainders don't push
        // the quantity up a whole multiple.
        quantity = Math.Round(quantity, QuantityDecimals, MidpointRounding.AwayFromZero);
        // Example: shortage 7, minimum 10, multiple 4 gives 10, then 12.
        if (multiple is { } factor && factor > 0 && quantity % factor > 0)
        {
            quantity += factor - quantity % factor;
        }

        return quantity;
    }

    /// <summary>
    /// The given date when it lies on or after today, otherwise today plus lead time in workdays;
    /// then walked back to the last working day.
    /// </summary>
    private static DateOnly DeliveryDate(DateTime? runDate, int leadTime,
        IReadOnlyDictionary<DateOnly, bool> calendar, DateOnly today)
    {
        // A past or missing run date is replaced by today plus the lead time in workdays.
        var date = runDate is { } run && DateOnly.FromDateTime(run) >= today
            ? DateOnly.FromDateTime(run)
            : MrpPlanningEndCalendar.AddWorkdays(today, leadTime, calendar);
        // The floor of today keeps the walk-back from moving the date into the past, as long as a
        // workday exists on or after today.
        return MrpPlanningEndCalendar.PreviousWorkday(date, today, calendar);
    }

    private static string? Text(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// One result-detail line: the item key plus the position, date and balance used for sizing.
    /// </summary>
    internal sealed record DetailLine(
        string ItemCode,
        string? ItemVersion,
        int Position,
        DateTime? Date,
        decimal? Balance);
}
