/*
 * One document entry of a position: info, version, cross reference, author and entry time, all
 * optional.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

public class WorkOrderPositionDocumentEntryDto
{
    public string? Info { get; set; }
    public string? Version { get; set; }
    public string? CrossRef { get; set; }
    public string? EntryBy { get; set; }
    public DateTime? EntryOn { get; set; }
}
