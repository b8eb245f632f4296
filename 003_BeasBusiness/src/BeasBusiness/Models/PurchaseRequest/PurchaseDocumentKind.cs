using System.Text.Json.Serialization;

namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// The document type a purchase-document entity represents.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<PurchaseDocumentKind>))]
    public enum PurchaseDocumentKind
    {
        /// <summary>Purchase order.</summary>
        PurchaseOrder,

        /// <summary>Draft purchase order.</summary>
        Draft,

        /// <summary>Purchase quotation.</summary>
        Quotation,

        /// <summary>Purchase request.</summary>
        PurchaseRequest,
    }
}
