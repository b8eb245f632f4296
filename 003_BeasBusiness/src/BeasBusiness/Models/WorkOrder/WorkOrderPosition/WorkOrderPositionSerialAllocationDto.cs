/*
 * Records one serial number issue: its FromItem and ItemCode values plus the issuing document's
 * entry, number and date.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    public class WorkOrderPositionSerialAllocationDto
    {
        public string? SerialNumber { get; set; }
        public string? FromItem { get; set; }
        public string? ItemCode { get; set; }
        public int IssueDocEntry { get; set; }
        public int? IssueDocNum { get; set; }
        public DateTime? IssueDocDate { get; set; }
    }
}
