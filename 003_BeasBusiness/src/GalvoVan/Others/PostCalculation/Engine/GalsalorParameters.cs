/*
 * Defines the inputs and outputs of a calculation run: an immutable parameter record with defaults
 * and derived date bounds, a result that collects position runs and lines, per-run figures, four
 * mutable profit-center amounts, and a not-supported exception that carries an error code and a
 * message key.
 */
using System.Diagnostics.CodeAnalysis;

namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed record GalsalorParameters
{
    /// <summary>
    /// DocEntry is required, so every initializer must set it; the other members fall back to the
    /// defaults shown.
    /// </summary>
    public required int DocEntry { get; init; }
    public int LineNumber { get; init; }
    public string Type { get; init; } = "S";
    public string Valuation { get; init; } = "B";
    public string SchemaId { get; init; } = "own";

    public DateTime? From { get; init; }
    public DateTime? To { get; init; }

    /// <summary>
    /// Without From, the window starts at a fixed early date so that all earlier history falls
    /// inside it; any time of day on From is dropped.
    /// </summary>
    public DateTime PeriodStart => From?.Date ?? new DateTime(1990, 1, 1);
    /// <summary>
    /// This is the inclusive end at 23:59 of To's day, or of today when To is null; seconds within
    /// that last minute are not covered.
    /// </summary>
    public DateTime RecordedPeriodEnd => (To?.Date ?? DateTime.Today).AddHours(23).AddMinutes(59);
    /// <summary>
    /// This is the exclusive end, midnight after To's day: To at 14:30 on a Monday gives Tuesday
    /// 00:00, while RecordedPeriodEnd gives Monday 23:59.
    /// </summary>
    public DateTime PeriodEnd => (To?.Date ?? DateTime.Today).AddDays(1);

    public decimal ProjectionQuantity { get; init; }
    public bool IncludeOrders { get; init; } = true;
    public string? OneLevelCalculation { get; init; }
    public string? CostRate { get; init; }
    public decimal ReceiptQuantity { get; init; }
    public bool CloseCalculation { get; init; }
    public string? MaterialAtPlannedCost { get; init; }
    public bool Save { get; init; }
    public string? Info { get; init; }
    public int CalcHeaderId { get; init; }
    public int CalcNrId { get; init; }
    public bool OnlyHeader { get; init; }
    public string? CalculationType { get; init; }
}

internal sealed class GalsalorResult
{
    /// <summary>
    /// Both lists are created empty and have no setter, so entries are added in place rather than
    /// the lists being replaced.
    /// </summary>
    public List<GalsalorPositionRun> Runs { get; } = [];
    public List<GalsalorLine> Lines { get; } = [];
    public required string ValuationText { get; init; }
    public required DateTime From { get; init; }
    public required DateTime To { get; init; }
}

internal sealed class GalsalorPositionRun
{
    public required int LineNumber { get; init; }
    public required int SchemaLineNumber { get; init; }
    public required string SchemaId { get; init; }
    public required GalsalorFigures Totals { get; init; }
    public required GalsalorSurcharge[] Surcharges { get; init; }
    public required List<GalsalorSchemaLine> Schema { get; init; }
    public required IReadOnlyDictionary<string, GalsalorProfitCenter> ProfitCenters { get; init; }
    public required IReadOnlyList<GalsalorAccount> Accounts { get; init; }
    public decimal JournalTotal { get; init; }
    public decimal PlannedQuantity { get; init; }
    public decimal ActualQuantity { get; init; }
    public decimal PastReceiptQuantity { get; init; }
    public decimal ProjectionQuantity { get; init; }
    public required string StructureSort { get; init; }
    public IReadOnlyList<GalsalorSchemaLine> InstalledTemplate { get; init; }
    public string InstalledSchemaId { get; init; }
    public decimal ReceiptQuantity { get; init; }
}

internal sealed class GalsalorProfitCenter
{
    /// <summary>
    /// The setters are public, so these four amounts can change after the object is created.
    /// </summary>
    public decimal PlannedMarginal { get; set; }
    public decimal PlannedFull { get; set; }
    public decimal ActualMarginal { get; set; }
    public decimal ActualFull { get; set; }
}

internal sealed class GalsalorUnsupportedException : NotSupportedException
{
    public GalsalorUnsupportedException(string code, string reason,
        IReadOnlyDictionary<string, object>? parameters = null) : base(reason)
    {
        Code = code;
        // The key is the code with a fixed prefix, so code X gives SYSTEM.MESSAGES.ERRORS.X.
        MessageKey = "SYSTEM.MESSAGES.ERRORS." + code;
        // A null argument becomes an empty dictionary, so Parameters is never null.
        Parameters = parameters ?? new Dictionary<string, object>();
    }

    public GalsalorUnsupportedException(string code, string reason) : this(code, reason, null)
    {
    }

    public string Code { get; }
    public string MessageKey { get; }
    public IReadOnlyDictionary<string, object> Parameters { get; }
}
