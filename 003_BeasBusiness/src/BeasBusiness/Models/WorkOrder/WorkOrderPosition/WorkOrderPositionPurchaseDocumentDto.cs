/*
 * Describes a purchase document line tied to a work-order position, with its partner, date, and
 * total and open quantity. Documents is a list of this same type, so entries can nest into a tree;
 * it starts empty, not null.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    public class WorkOrderPositionPurchaseDocumentDto
    {
        public int PosId { get; set; }
        public bool ForMaterial { get; set; }
        public int DocEntry { get; set; }
        public int? DocNum { get; set; }
        public int LineNum { get; set; }
        public int VisOrder { get; set; }
        public string? CardCode { get; set; }
        public string? CardName { get; set; }
        public DateTime? DocDate { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? OpenQuantity { get; set; }
        public bool Closed { get; set; }
        public string Kind { get; set; } = string.Empty;
        public List<WorkOrderPositionPurchaseDocumentDto> Documents { get; set; } = [];
    }
}
