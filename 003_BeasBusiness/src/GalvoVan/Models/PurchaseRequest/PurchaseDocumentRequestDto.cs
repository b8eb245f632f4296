using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// Shared request for the document-conversion actions that promote a selection of purchase
    /// requests into a purchase order or a purchase quotation: the selected line ids, document
    /// header values and the optional opening/closing remarks for the conversion.
    /// </summary>
    public class PurchaseDocumentRequestDto
    {
        /// <summary>Which document type the conversion promotes the selection into.</summary>
        public PurchaseDocumentKind Kind { get; set; }

        /// <summary>The PRQ1 line ids to convert.</summary>
        public IReadOnlyList<int> Ids { get; set; }

        /// <summary>Document header values.</summary>
        public PurchaseDocumentHeaderDto? Header { get; set; }
    }

    /// <summary>Header values carried by a purchase request document conversion.</summary>
    public class PurchaseDocumentHeaderDto
    {
        /// <summary>
        /// Same names as in PurchaseRequestHeaderDefaultsDto and SapPurchaseDocumentDto, so
        /// prefilled defaults and the outgoing document can be matched field by field. Null means
        /// no value was chosen.
        /// </summary>
        public int? ContactPersonCode { get; set; }

        /// <summary>Vendor's reference number shown on the document.</summary>
        [StringLength(100)]
        public string? NumAtCard { get; set; }

        /// <summary>
        /// Buyer code, an SlpCode as listed by PurchaseRequestSalesPersonDto.
        /// </summary>
        public int? SalesPersonCode { get; set; }
        /// <summary>
        /// Header transport ID. Null when none applies, as in the defaults DTO.
        /// </summary>
        public int? TransportationCode { get; set; }

        /// <summary>Remarks printed on the document.</summary>
        [StringLength(254)]
        public string? Comments { get; set; }

        /// <summary>
        /// Explicit ship-to address.
        /// </summary>
        [StringLength(254)]
        public string? Address { get; set; }

        /// <summary>
        /// SAP OpeningRemarks text body.
        /// </summary>
        public string? OpeningRemarks { get; set; }

        /// <summary>
        /// SAP ClosingRemarks text body.
        /// </summary>
        public string? ClosingRemarks { get; set; }
    }

    /// <summary>Result of a purchase document conversion.</summary>
    public class PurchaseDocumentResultDto
    {
        /// <summary>The document type that was created.</summary>
        public PurchaseDocumentKind Kind { get; set; }

        /// <summary>SAP DocEntry of the (last) created document.</summary>
        public int DocumentEntry { get; set; }

        /// <summary>SAP DocNum of the (last) created document.</summary>
        public int? DocumentNumber { get; set; }

        /// <summary>
        /// The request line ids that were converted and closed.
        /// </summary>
        public List<int> ClosedIds { get; set; } = [];
    }
}
