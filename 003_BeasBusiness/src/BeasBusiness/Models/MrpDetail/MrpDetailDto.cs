/*
 * Data-transfer shape for one MRP detail position, with no logic of its own. It repeats most
 * fields of MrpDetailDB, but Approved and Released are bool and IconName becomes Icon. Several
 * members have no column in the entity, so whatever builds this object must fill them from other
 * sources.
 */
namespace BeasBusiness.Models.MrpDetail
{
    public class MrpDetailDto
    {
        public int ScenarioId { get; set; }
        /// <summary>
        /// ItemCode and Version are required, like the entity's key members, while ScenarioId and
        /// Position default to zero when not set.
        /// </summary>
        required public string ItemCode { get; set; }
        required public string Version { get; set; }
        public int Position { get; set; }
        public string? Art { get; set; }
        public string? TableRef { get; set; }
        public int? Priority { get; set; }
        public string? Name { get; set; }
        public string? Info { get; set; }
        public string? Info2 { get; set; }
        public string? Info3 { get; set; }
        /// <summary>
        /// Approved and Released are non-nullable bool, so a null in the entity's columns has to
        /// become false or true during mapping.
        /// </summary>
        public bool Approved { get; set; }
        public bool Released { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? RequirementDate { get; set; }

        public string? DocType { get; set; }
        public int? DocEntry { get; set; }
        public int? LineNum { get; set; }
        public string? WhsCode { get; set; }
        public string? Project { get; set; }
        public string? Supplier { get; set; }

        public decimal? OnHand { get; set; }
        public decimal? Balance { get; set; }
        public decimal? PurchaseInflow { get; set; }
        public decimal? ProductionInflow { get; set; }
        public decimal? ProductionOutflow { get; set; }
        public decimal? SalesDemand { get; set; }
        /// <summary>
        /// Inflow, Outflow and OutflowWithoutReservation have no counterpart in MrpDetailDB and are
        /// not computed in this class.
        /// </summary>
        public decimal? Inflow { get; set; }
        public decimal? Outflow { get; set; }
        public decimal? Reservation { get; set; }
        public decimal? DemandQty { get; set; }
        public decimal? CoveredQty { get; set; }
        public decimal? OutflowWithoutReservation { get; set; }

        public int? Id { get; set; }
        public string? Icon { get; set; }
        public int? Level { get; set; }
        public int? WorkOrder { get; set; }
        public int? WorkOrderPosition { get; set; }
        public int? BomLine { get; set; }
        public int? TaskId { get; set; }
        /// <summary>
        /// TaskDescription has no column in MrpDetailDB, and neither do the four members from
        /// InventoryUom onward.
        /// </summary>
        public string? TaskDescription { get; set; }
        public string? Variant { get; set; }
        public int? Configuration { get; set; }
        public string? DrawingNumber { get; set; }
        public int? ColorNumber { get; set; }
        public string? CrossReference { get; set; }
        public string? Coverage { get; set; }
        public string? InformationText { get; set; }

        public string? InventoryUom { get; set; }
        public int? CalendarWeekId { get; set; }
        public DateTime? DesiredDeliveryDate { get; set; }
        /// <summary>
        /// DeliveryDateConfirmed is non-nullable and stays false when nothing sets it.
        /// </summary>
        public bool DeliveryDateConfirmed { get; set; }

        public string? User1 { get; set; }
        public string? User2 { get; set; }
        public string? User3 { get; set; }
        public string? User4 { get; set; }
        public string? User5 { get; set; }
        public string? User6 { get; set; }
        public string? User7 { get; set; }
        public string? User8 { get; set; }
        public string? User9 { get; set; }
        public string? User10 { get; set; }
        public string? User11 { get; set; }
        public string? User12 { get; set; }
        public string? User13 { get; set; }
        public string? User14 { get; set; }
        public string? User15 { get; set; }
    }
}
