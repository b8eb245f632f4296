using BeasBusiness.Data;
using BeasBusiness.Others.PostCalculation.Engine;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Adapter onto the operation-report class: GalsalorLookups already folds the
/// journal's production layer over the lines, so no arithmetic lives here.
/// </summary>
internal sealed class PositionJournalReader : IPositionJournalReader
{
    /// <summary>
    /// The context is owned by the caller and only passed through; it is never disposed here.
    /// </summary>
    public PositionJournalReader(BeasDbContext db) => beasContext = db;
    private BeasDbContext beasContext;
    public Task<IReadOnlyList<GalsalorJournalLine>?> JournalLinesAsync(
        int docEntry, int lineNumber, CancellationToken ct)
        => GalsalorLookups.JournalLinesAsync(beasContext, docEntry, lineNumber, ct);
}
