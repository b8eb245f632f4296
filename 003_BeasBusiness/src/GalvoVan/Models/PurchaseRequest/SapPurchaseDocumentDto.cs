namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// Minimal flat JSON contract for creating a purchase order or a purchase quotation in
    /// SAP Business One from purchase requests.
    /// </summary>
    public class SapPurchaseDocumentDto
    {
        /// <summary>Vendor business partner code (<c>CardCode</c>), 15 characters max.</summary>
        public string? CardCode { get; set; }

        /// <summary>Posting date (<c>DocDate</c>), ISO date.</summary>
        public string? DocDate { get; set; }

        /// <summary>Due date (<c>DocDueDate</c>), ISO date.</summary>
        public string? DocDueDate { get; set; }

        /// <summary>
        /// Requested delivery date (<c>RequriedDate</c>), ISO date - SAP's spelling of the
        /// field name.
        /// </summary>
        public string? RequriedDate { get; set; }

        /// <summary>Document currency (<c>DocCurrency</c>), 3-character code or blank for system currency.</summary>
        public string? DocCurrency { get; set; }

        /// <summary>Contact person code.</summary>
        public int? ContactPersonCode { get; set; }

        /// <summary>Vendor's reference number (<c>NumAtCard</c>), 100 characters max.</summary>
        public string? NumAtCard { get; set; }

        /// <summary>Sales employee / buyer code.</summary>
        public int? SalesPersonCode { get; set; }

        /// <summary>Header transport ID.</summary>
        public int? TransportationCode { get; set; }

        /// <summary>Remarks (<c>Comments</c>), 254 characters max.</summary>
        public string? Comments { get; set; }

        /// <summary>
        /// Ship-to address (<c>Address</c>), header field.
        /// </summary>
        public string? Address { get; set; }

        /// <summary>Branch key (<c>BPLId</c>).</summary>
        public int? BPL_IDAssignedToInvoice { get; set; }

        /// <summary>
        /// SAP opening remarks of the document.
        /// </summary>
        public string? OpeningRemarks { get; set; }

        /// <summary>
        /// SAP closing remarks of the document.
        /// </summary>
        public string? ClosingRemarks { get; set; }

        /// <summary>
        /// Document object code.
        /// </summary>
        public int? DocObjectCode { get; set; }

        /// <summary>BEAS document type (<c>U_beas_type</c>).</summary>
        public string? U_beas_type { get; set; }

        /// <summary>BEAS station key (<c>U_beas_station</c>).</summary>
        public string? U_beas_station { get; set; }

        /// <summary>BEAS version (<c>U_beas_version</c>).</summary>
        public string? U_beas_version { get; set; }

        /// <summary>Line items in creation order.</summary>
        public List<SapPurchaseDocumentLineDto> DocumentLines { get; set; } = [];
    }
}
