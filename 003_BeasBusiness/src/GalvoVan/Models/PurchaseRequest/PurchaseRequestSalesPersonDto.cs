namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// One sales employee row (<c>OSLP</c>) for the buyer (<c>SlpCode</c>) combo box.
    /// </summary>
    public class PurchaseRequestSalesPersonDto
    {
        /// <summary>SAP sales employee code (<c>SlpCode</c>).</summary>
        public int SlpCode { get; set; }

        /// <summary>Sales employee name (<c>SlpName</c>).</summary>
        public string SlpName { get; set; } = "";
    }
}
