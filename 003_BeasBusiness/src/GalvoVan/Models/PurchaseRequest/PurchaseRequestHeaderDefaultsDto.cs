namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// Header prefill values for the new purchase document header dialog.
    /// </summary>
    public class PurchaseRequestHeaderDefaultsDto
    {
        /// <summary>Default contact person.</summary>
        public int? ContactPersonCode { get; set; }

        /// <summary>Default buyer.</summary>
        public int? SalesPersonCode { get; set; }

        /// <summary>Default header transport ID; null when none.</summary>
        public int? TransportationCode { get; set; }

        /// <summary>Warehouse code, null when unmaintained.</summary>
        public string? WarehouseCode { get; set; }

        /// <summary>Default ship-to address.</summary>
        public string? Address { get; set; }

        /// <summary>True when <see cref="Address"/> was derived from a warehouse address.</summary>
        public bool AddressFromWarehouse { get; set; }
    }
}
