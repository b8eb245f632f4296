namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// One row of the purchase request supplier lookup: a vendor with the number of its
    /// open and closed purchase order lines.
    /// </summary>
    public class PurchaseRequestSupplierDto
    {
        /// <summary>Business partner code of the vendor (<c>OCRD.CardCode</c>).</summary>
        public string CardCode { get; set; } = "";

        /// <summary>Business partner name of the vendor (<c>OCRD.CardName</c>).</summary>
        public string? CardName { get; set; }

        /// <summary>Number of open purchase order lines.</summary>
        public int OpenCount { get; set; }

        /// <summary>Number of closed purchase order lines.</summary>
        public int ClosedCount { get; set; }
    }
}
