using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.MrpOrder;

namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// API transfer object for a purchase request line (MRP order extension).
    /// </summary>
    public class PurchaseRequestDto : MrpOrderDto
    {
        /// <summary>
        /// Whether the unit price includes tax.
        /// </summary>
        public bool IsGrossPrice { get; set; }

        /// <summary>Item length (<c>Length1</c>).</summary>
        public decimal? Length { get; set; }

        /// <summary>Item width (<c>Width1</c>).</summary>
        public decimal? Width { get; set; }

        /// <summary>Item height (<c>Height1</c>).</summary>
        public decimal? Height { get; set; }

        /// <summary>Items per purchasing unit.</summary>
        public decimal NumInBuy { get; set; }

        /// <summary>Read-only purchase quantity.</summary>
        public decimal? PurchaseQuantity { get; set; }

        /// <summary>Read-only purchasing UoM.</summary>
        public string? PurchaseUom { get; set; }

        /// <summary>Read-only inventory UoM.</summary>
        public string? InventoryUom { get; set; }

        /// <summary>Vendor lead time in days (item master), null when unmaintained.</summary>
        public int? LeadTime { get; set; }

        /// <summary>Line total.</summary>
        public decimal? Total { get; set; }

        /// <summary>Requested-by person name.</summary>
        public string? RequestedByName { get; set; }

        /// <summary>Task description.</summary>
        public string? TaskDescription { get; set; }

        /// <summary>The line's vendor name.</summary>
        public string? SupplierName { get; set; }

        /// <summary>
        /// Document type the line has been converted into
        /// (<see cref="PurchaseDocumentKind"/> value); null - not converted into a document.
        /// </summary>
        public string? DocumentKind { get; set; }

        /// <summary>
        /// SAP document entry (DocEntry) of the document the line has been converted into,
        /// when any of its lines are; null otherwise.
        /// </summary>
        public int? DocumentEntry { get; set; }

        /// <summary>
        /// SAP document number (DocNum) of the document the line has been converted into,
        /// when any of its lines are; null otherwise.
        /// </summary>
        public int? DocumentNumber { get; set; }
    }
}
