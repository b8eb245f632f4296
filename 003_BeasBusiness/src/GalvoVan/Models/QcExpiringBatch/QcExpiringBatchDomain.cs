/*
 * Request and result shapes for blocking batches near expiry, holding the day window, the cutoff
 * date and the lists of blocked and failed batches.
 */
using System.ComponentModel.DataAnnotations;
namespace BeasBusiness.Models.QcExpiringBatch;

public class QcExpiringBatchBlockRequestDto
{
    /// <summary>
    /// Range validation accepts 0 through 36500, and a request that omits Days keeps the default of
    /// 1.
    /// </summary>
    [Range(0, 36500)]
    public int Days { get; set; } = 1;
}

public class QcExpiringBatchBlockResultDto
{
    public int Days { get; set; }
    public DateTime LimitDate { get; set; }
    public int BlockedCount { get; set; }
    public int FailedCount { get; set; }
    public IReadOnlyList<QcExpiringBatchDto> Blocked { get; set; } = Array.Empty<QcExpiringBatchDto>();
    public IReadOnlyList<QcExpiringBatchDto> Failed { get; set; } = Array.Empty<QcExpiringBatchDto>();
}
