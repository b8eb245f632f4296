using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;

namespace BeasBusiness.Mappings.Entities.WorkOrder;

/// <summary>
/// Parses and serialises the Documents grid payload of a work order header. The header stores the
/// same five tab-separated fields per CRLF-terminated row as a position, so the position codec's
/// wire format is used.
/// </summary>
public static class WorkOrderDocumentsCodec
{
    public static List<WorkOrderDocumentEntryDto> Parse(string raw) =>
        WorkOrderPositionDocumentsCodec.Parse(raw)
            .Select(e => new WorkOrderDocumentEntryDto
            {
                Info = e.Info, Version = e.Version, CrossRef = e.CrossRef, EntryBy = e.EntryBy, EntryOn = e.EntryOn
            })
            .ToList();

    public static string? Serialize(List<WorkOrderDocumentEntryDto>? entries) =>
        WorkOrderPositionDocumentsCodec.Serialize(entries?
            .Select(e => new WorkOrderPositionDocumentEntryDto
            {
                Info = e.Info, Version = e.Version, CrossRef = e.CrossRef, EntryBy = e.EntryBy, EntryOn = e.EntryOn
            })
            .ToList());
}
