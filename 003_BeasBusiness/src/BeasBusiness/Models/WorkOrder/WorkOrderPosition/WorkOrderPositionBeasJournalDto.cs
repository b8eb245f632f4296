/*
 * Carries one journal entry of a work order position; DocEntry is non-nullable and every other
 * field may be null.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

public class WorkOrderPositionBeasJournalDto
{
    public int DocEntry { get; set; }
    public DateTime? DocDate { get; set; }
    public string? Type { get; set; }
    public string? SubType { get; set; }
    public int? PosId { get; set; }
    public int? TransactionId { get; set; }
}
