namespace BeasBusiness.Models.MrpDetail
{
    /// <summary>One line of the MRP detail calculation result (one demand/supply bucket).</summary>
    public class MrpDetailDto
    {
        /// <summary>MRP run to which the line belongs.</summary>
        public int ScenarioId { get; set; }

        /// <summary>Item code.</summary>
        public required string ItemCode { get; set; }

        /// <summary>Item version.</summary>
        public required string Version { get; set; }

        /// <summary>Sequential position within the result.</summary>
        public int Position { get; set; }

        /// <summary>
        /// Art carries the one-character ART code unchanged.
        /// </summary>
        public string? Art { get; set; }

        /// <summary>
        /// Info2 has no length limit in the entity, so it can be longer than Info.
        /// </summary>
        public string? Name { get; set; }
        public string? Info { get; set; }
        public string? Info2 { get; set; }

        /// <summary>Whether the line has been valued.</summary>
        public bool Approved { get; set; }

        /// <summary>Date of the bucket.</summary>
        public DateTime? Date { get; set; }

        /// <summary>Requirement date.</summary>
        public DateTime? RequirementDate { get; set; }

        /// <summary>Document type the line belongs to.</summary>
        public string? DocType { get; set; }

        /// <summary>
        /// DocEntry and LineNum locate the source document line named by DocType.
        /// </summary>
        public int? DocEntry { get; set; }
        public int? LineNum { get; set; }
        public string? WhsCode { get; set; }
        public string? Project { get; set; }
        /// <summary>
        /// Supplier comes from column LIEFERANT.
        /// </summary>
        public string? Supplier { get; set; }

        /// <summary>Quantity on hand.</summary>
        public decimal? OnHand { get; set; }

        /// <summary>Resulting balance of the bucket.</summary>
        public decimal? Balance { get; set; }

        /// <summary>Supply attributed to purchase orders.</summary>
        public decimal? PurchaseInflow { get; set; }

        /// <summary>Supply attributed to production.</summary>
        public decimal? ProductionInflow { get; set; }

        /// <summary>Demand from production.</summary>
        public decimal? ProductionOutflow { get; set; }

        /// <summary>Demand from sales orders.</summary>
        public decimal? SalesDemand { get; set; }

        /// <summary>Total supply of the bucket.</summary>
        public decimal? Inflow { get; set; }

        /// <summary>Total demand of the bucket.</summary>
        public decimal? Outflow { get; set; }

        /// <summary>
        /// Reservation comes from the detail row's RESERVATION column.
        /// </summary>
        public decimal? Reservation { get; set; }

        /// <summary>Quantity the bucket demands.</summary>
        public decimal? DemandQty { get; set; }

        /// <summary>Demand quantity covered by supply.</summary>
        public decimal? CoveredQty { get; set; }
    }
}
