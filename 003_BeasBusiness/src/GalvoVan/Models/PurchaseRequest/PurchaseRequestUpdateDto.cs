using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// Update part of the purchase request create/update contract.
    /// <see cref="PurchaseRequestCreateDto"/> adds the item code.
    /// </summary>
    public class PurchaseRequestUpdateDto
    {
        /// <summary>
        /// Requested purchase quantity in purchasing units.
        /// </summary>
        public decimal? PurchaseQuantity { get; set; }

        /// <summary>Line unit price; net or gross depends on <see cref="IsGrossPrice"/>.</summary>
        public decimal? Price { get; set; }

        /// <summary>Document currency; empty string means the company's system currency.</summary>
        [StringLength(20)]
        public string? Currency { get; set; }

        /// <summary>
        /// Whether <see cref="Price"/> includes tax.
        /// </summary>
        public bool IsGrossPrice { get; set; }

        /// <summary>
        /// Brief reason (<c>U_beas_info</c>).
        /// </summary>
        [StringLength(100)]
        public string? Info { get; set; }

        /// <summary>Confirmed flag (<c>Confirmed</c>).</summary>
        public bool Confirmed { get; set; }

        /// <summary>Item length (<c>Length1</c>).</summary>
        public decimal? Length { get; set; }

        /// <summary>Item width (<c>Width1</c>).</summary>
        public decimal? Width { get; set; }

        /// <summary>Item height (<c>Height1</c>).</summary>
        public decimal? Height { get; set; }

        /// <summary>Required date (<c>PQTReqDate</c>).</summary>
        public DateTime? DeliveryDate { get; set; }

        /// <summary>Warehouse code (<c>WhsCode</c>).</summary>
        [StringLength(20)]
        public string? WhsCode { get; set; }

        /// <summary>Vendor code (<c>LineVendor</c>).</summary>
        [StringLength(20)]
        public string? CardCode { get; set; }

        /// <summary>Drawing number.</summary>
        [StringLength(50)]
        public string? DrawingNumber { get; set; }

        /// <summary>Item version (<c>U_beas_ver</c>).</summary>
        [StringLength(20)]
        public string? Version { get; set; }

        /// <summary>Project code.</summary>
        [StringLength(20)]
        public string? Project { get; set; }
        /// <summary>
        /// Project object key.
        /// </summary>
        public int? ProjectUid { get; set; }

        /// <summary>Profit center code.</summary>
        [StringLength(20)]
        public string? ProfitCenter { get; set; }

        /// <summary>Blanket agreement number.</summary>
        public int? BlanketAgreementNo { get; set; }

        /// <summary>Additional text. Max 100 characters.</summary>
        [StringLength(100)]
        public string? AdditionalText { get; set; }

        /// <summary>User-defined field 1. Max 50 characters.</summary>
        [StringLength(50)]
        public string? Udf1 { get; set; }
        /// <summary>
        /// User-defined field 2, with the same 50-character limit as Udf1. StringLength applies
        /// where ASP.NET Core validates the bound model, so a longer value fails validation there
        /// and null always passes.
        /// </summary>
        [StringLength(50)]
        public string? Udf2 { get; set; }
        /// <summary>
        /// User-defined field 3, also limited to 50 characters. Keep this limit in step with the
        /// other Udf fields, because callers may fill all four from one source.
        /// </summary>
        [StringLength(50)]
        public string? Udf3 { get; set; }
        /// <summary>
        /// User-defined field 4, limited to 50 characters like Udf1 to Udf3.
        /// PurchaseRequestCreateDto inherits this limit, so create and update accept the same
        /// lengths.
        /// </summary>
        [StringLength(50)]
        public string? Udf4 { get; set; }
    }
}
