/*
 * Holds the data for a batch status change. The request lists distribution numbers. The result
 * gives the count of changed batches, the batches that failed and the resulting batch options.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcOrder.QcOrderBatchOption;

public class QcOrderBatchOptionDto
{
    public string DistNumber { get; set; } = "";
    public decimal Quantity { get; set; }
    public string? Uom { get; set; }

    public int? AbsEntry { get; set; }
    public string? Status { get; set; }
}

public class QcOrderBatchStatusRequestDto
{
    /// <summary>
    /// MinLength(1) rejects an empty list only during DataAnnotations validation. The initializer
    /// still supplies an empty list when none is sent.
    /// </summary>
    [MinLength(1)]
    public List<string> DistNumbers { get; set; } = new();
}

public class QcOrderBatchStatusResultDto
{
    public int ChangedCount { get; set; }
    /// <summary>
    /// Both lists start empty, so callers can read them without checking for null.
    /// </summary>
    public IReadOnlyList<QcOrderBatchFailureDto> Failed { get; set; } = Array.Empty<QcOrderBatchFailureDto>();
    public IReadOnlyList<QcOrderBatchOptionDto> Batches { get; set; } = Array.Empty<QcOrderBatchOptionDto>();
}

public class QcOrderBatchFailureDto
{
    public required string DistNumber { get; set; }
    public required string Error { get; set; }
}
