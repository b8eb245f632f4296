namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// One row of the purchase request price analysis: a purchase order or purchase quotation line
    /// grouped by business partner, item and unit of measure.
    /// </summary>
    public class PurchaseRequestLastPriceDto
    {
        /// <summary>Business partner code of the source document (<c>CardCode</c>).</summary>
        public string CardCode { get; set; } = "";
        /// <summary>Business partner name of the source document (<c>CardName</c>).</summary>
        public string? CardName { get; set; }
        /// <summary>DocEntry of the matching order or quotation.</summary>
        public int DocEntry { get; set; }
        /// <summary>DocNum of the matching order or quotation.</summary>
        public int DocNum { get; set; }
        /// <summary>Posting date of the matching order or quotation.</summary>
        public DateTime? DocDate { get; set; }
        /// <summary>Quantity of the matching document's line.</summary>
        public decimal? Quantity { get; set; }
        /// <summary>Documented line price of the matching document (document currency).</summary>
        public decimal? Price { get; set; }
        /// <summary>Document currency of the matching document.</summary>
        public string? Currency { get; set; }
        /// <summary>Line unit of measure.</summary>
        public string? UnitMeasure { get; set; }
        /// <summary>Comparable per-unit price, in the comparison currency.</summary>
        public decimal? CurrentPrice { get; set; }
        /// <summary>Comparison currency the per-unit prices are shown in.</summary>
        public string? CurrentCurrency { get; set; }
        /// <summary>Price per quantity.</summary>
        public decimal? QuantityPrice { get; set; }
        /// <summary>Currency of <see cref="QuantityPrice"/>.</summary>
        public string? QuantityCurrency { get; set; }
    }
}
