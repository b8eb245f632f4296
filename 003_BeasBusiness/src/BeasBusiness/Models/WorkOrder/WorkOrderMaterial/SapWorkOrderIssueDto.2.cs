/*
 * Holds an issue document's date, comments and lines; DocumentLines starts as an empty list, not
 * null.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial
{

    public class SapWorkOrderIssueDto
    {
        public string? DocDate { get; set; }
        public string? Comments { get; set; }
        public List<SapWorkOrderIssueLineDto> DocumentLines { get; set; } = [];
    }
}
