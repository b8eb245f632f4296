/*
 * Result of creating QC orders from blocked batches, with created and failed entries in separate
 * lists.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderCreation;

public class QcOrdersFromBlockedBatchesResultDto
{
    public IReadOnlyList<QcOrderFromBlockedBatchDto> Created { get; set; } = Array.Empty<QcOrderFromBlockedBatchDto>();
    /// <summary>
    /// Each count is set separately from its list, so nothing here keeps it equal to that list's
    /// length.
    /// </summary>
    public int CreatedCount { get; set; }
    public IReadOnlyList<QcOrderFromBlockedBatchDto> Failed { get; set; } = Array.Empty<QcOrderFromBlockedBatchDto>();
    public int FailedCount { get; set; }
}

public class QcOrderFromBlockedBatchDto
{
    public required string ItemCode { get; set; }
    public required string DistNumber { get; set; }
    public required string WhsCode { get; set; }

    /// <summary>
    /// These three fields are optional, so one type serves both created and failed entries.
    /// </summary>
    public string? ChargeId { get; set; }
    public int? DocEntry { get; set; }
    public string? Error { get; set; }
}
