/*
 * Public data shape for one BEAS_MRP result row, mirroring MrpResultDB property for property under
 * the same names and types. It adds ItemName, which has no column in the entity, so reading that
 * table alone does not fill it. The class carries no attributes or logic.
 */
namespace BeasBusiness.Models.MrpResult
{
    /// <summary>One MRP result row (one item of one run).</summary>
    public class MrpResultDto
    {
        /// <summary>
        /// Together these three match the entity's primary key; the DTO itself does not enforce
        /// their uniqueness.
        /// </summary>
        public int ScenarioId { get; set; }
        public required string ItemCode { get; set; }
        public required string ItemVersion { get; set; }

        /// <summary>Item master description.</summary>
        public string? ItemName { get; set; }

        public decimal? ProductionInflow { get; set; }

        public decimal? ProductionOutflow { get; set; }

        public decimal? PurchaseInflow { get; set; }

        public decimal? SalesDemand { get; set; }

        /// <summary>Quantity on hand.</summary>
        public decimal? OnHand { get; set; }

        /// <summary>
        /// Balance here corresponds to the SALDO column.
        /// </summary>
        public decimal? Balance { get; set; }

        public decimal? MinLevel { get; set; }
        public decimal? MaxLevel { get; set; }

        public decimal? OrderQuantity { get; set; }

        public decimal? ReorderQuantity { get; set; }

        public decimal? Reservation { get; set; }

        public decimal? Price { get; set; }

        public string? Currency { get; set; }

        public string? CardCode { get; set; }

        public int? LeadTime { get; set; }

        public DateTime? DeliveryDate { get; set; }
        public DateTime? RequirementDate { get; set; }
        public string? Project { get; set; }
        public decimal? PurchaseFactor { get; set; }

        public int? Priority { get; set; }

        /// <summary>
        /// FirstDemand corresponds to the LETZTESDATUM column of BEAS_MRP.
        /// </summary>
        public DateTime? FirstDemand { get; set; }
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public int? BranchId { get; set; }

        /// <summary>Week quantities.</summary>
        public decimal? Week1 { get; set; }
        /// <summary>
        /// Week2 to Week18 continue the one-to-one match with the same-named properties of
        /// MrpResultDB, and a null week stays distinct from a zero week.
        /// </summary>
        public decimal? Week2 { get; set; }
        public decimal? Week3 { get; set; }
        public decimal? Week4 { get; set; }
        public decimal? Week5 { get; set; }
        public decimal? Week6 { get; set; }
        public decimal? Week7 { get; set; }
        public decimal? Week8 { get; set; }
        public decimal? Week9 { get; set; }
        public decimal? Week10 { get; set; }
        public decimal? Week11 { get; set; }
        public decimal? Week12 { get; set; }
        public decimal? Week13 { get; set; }
        public decimal? Week14 { get; set; }
        public decimal? Week15 { get; set; }
        public decimal? Week16 { get; set; }
        public decimal? Week17 { get; set; }
        public decimal? Week18 { get; set; }
    }
}
