using BeasBusiness.Others.PostCalculation.Engine;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Read access to the journal lines of one work order position.
/// </summary>
internal interface IPositionJournalReader
{
  /// <summary>
  /// Same shape as IGalsalorLookups.JournalLinesAsync and returns the same GalsalorJournalLine type.
  /// </summary>
  Task<IReadOnlyList<GalsalorJournalLine>> JournalLinesAsync(int docEntry, int lineNumber,
    CancellationToken ct);
}
