/*
 * Holds one schema row: settings such as kind, percent bases, reference, sum range, account codes,
 * script id and flags for planned and actual calculation, plus result slots for planned and actual
 * amounts, minutes and journal sums. The result setters pass each value through Pb.Round with 6
 * before storing it. CopyTemplate turns a configured row into a working row that keeps the
 * settings and minutes but clears the amount and journal results, so one row can be copied
 * repeatedly without results leaking between the copies.
 */
using BeasBusiness.Others.Precalculation.Engine;

namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed class GalsalorSchemaLine
{
    public int? Sort { get; set; }
    public int? BookingId { get; set; }
    public string? Description { get; set; }
    public string? Bitmap { get; set; }
    public int? Color { get; set; }
    public int? Kind { get; set; }
    public string? SumPriceType { get; set; }
    public int? PercentBase { get; set; }
    public int? PercentBaseFixed { get; set; }
    public int? PercentOnDiscount { get; set; }
    public int? Reference { get; set; }
    public int? SumRange { get; set; }
    public string? TimeTypeOrGroup { get; set; }
    public decimal? MarginalPercent { get; set; }
    public decimal? FullPercent { get; set; }
    public decimal? MarginalValue { get; set; }
    public decimal? FullValue { get; set; }
    public decimal? MarginalPerPiece { get; set; }
    public decimal? FullPerPiece { get; set; }
    public int? AccountPlanned { get; set; }
    public string? AccountMarginal { get; set; }
    public string? AccountFull { get; set; }
    public string? AccountFixed { get; set; }
    public string? AccountWip { get; set; }
    public int? SaveAs { get; set; }
    public string? VisibleTime { get; set; }
    public int? CalculatePlanned { get; set; }
    public int? CalculateActual { get; set; }
    public int? ScriptId { get; set; }

    /// <summary>
    /// The results below, minutes included, are stored with six decimals, unlike GalsalorLine, where
    /// minutes keep two.
    /// </summary>
    public decimal? PlannedMarginal { get => field; set => field = Pb.Round(value, 6); }
    public decimal? ActualMarginal { get => field; set => field = Pb.Round(value, 6); }
    public decimal? PlannedFull { get => field; set => field = Pb.Round(value, 6); }
    public decimal? ActualFull { get => field; set => field = Pb.Round(value, 6); }
    public decimal? PlannedMinutes { get => field; set => field = Pb.Round(value, 6); }
    public decimal? ActualMinutes { get => field; set => field = Pb.Round(value, 6); }
    public decimal? JournalSum { get => field; set => field = Pb.Round(value, 6); }
    public decimal? JournalSumMarginal { get => field; set => field = Pb.Round(value, 6); }
    public decimal? JournalSumFixed { get => field; set => field = Pb.Round(value, 6); }
    public decimal? JournalSumFull { get => field; set => field = Pb.Round(value, 6); }

    /// <summary>
    /// Prices and Udfs have four slots each and a private setter: callers write into the slots, and
    /// within this class only CopyTemplate swaps in new arrays.
    /// </summary>
    public decimal?[] Prices { get; private set; } = new decimal?[4];
    public string?[] Udfs { get; private set; } = new string?[4];

    public GalsalorSchemaLine CopyTemplate()
    {
        // MemberwiseClone copies the array references, so the copy is given its own Prices and Udfs
        // arrays, and writing a slot changes only that line.
        var copy = (GalsalorSchemaLine)MemberwiseClone();
        copy.Prices = (decimal?[])Prices.Clone();
        copy.Udfs = (string?[])Udfs.Clone();
        // Each of these setters receives null, so what they store is whatever Pb.Round returns for
        // null; PlannedMinutes and ActualMinutes are not reset and keep the source row's values.
        copy.PlannedMarginal = copy.ActualMarginal = copy.PlannedFull = copy.ActualFull = null;
        copy.JournalSum = copy.JournalSumMarginal = copy.JournalSumFixed = copy.JournalSumFull = null;
        return copy;
    }
}
