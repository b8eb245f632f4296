/*
 * One batch of an item in one warehouse, with its quantity, expiry and manufacture dates; Error
 * holds a message for an entry that is reported as failed.
 */
namespace BeasBusiness.Models.QcExpiringBatch;

public class QcExpiringBatchDto
{
    public required string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public required string DistNumber { get; set; }
    public required string WhsCode { get; set; }
    public decimal? Quantity { get; set; }
    public DateTime? ExpDate { get; set; }
    public DateTime? MnfDate { get; set; }
    public string? Error { get; set; }
}
