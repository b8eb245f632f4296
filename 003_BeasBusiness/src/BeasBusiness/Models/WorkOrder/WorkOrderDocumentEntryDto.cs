/*
 * Describes one document entry on a work order: info text, version, cross-reference, author and
 * time.
 */
namespace BeasBusiness.Models.WorkOrder;

public class WorkOrderDocumentEntryDto
{
    public string? Info { get; set; }
    public string? Version { get; set; }
    public string? CrossRef { get; set; }
    public string? EntryBy { get; set; }
    public DateTime? EntryOn { get; set; }
}
