
/*
 * Carries one row of a work-order position list. It has the position key, item, status id,
 * quantities, dates, warehouse, project and customer, plus display values: IsDelayed,
 * IsStartingToday, OperationProgressPercent and a text Status. Status starts as "Open" and
 * OperationProgressions as an empty list, so a row built without them still shows a status and has
 * an iterable progress list.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionList
{
    public class WorkOrderPositionListDto
    {
        public int DocEntry { get; set; }
        public int LineNumber { get; set; }
        public string? ItemCode { get; set; }
        public string? ItemName { get; set; }
        public string? StatusId { get; set; }
        public decimal? QuantityPlanned { get; set; }
        public decimal? QuantityMade { get; set; }
        public string? UnitOfMeasure { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string? WarehouseCode { get; set; }
        public string? Project { get; set; }
        public bool Closed { get; set; }
        public string? CustomerId { get; set; }
        public string? CustomerName { get; set; }
        public DateTime? WoDeliveryDate { get; set; }
        public bool IsDelayed { get; set; }
        public bool IsStartingToday { get; set; }
        public int OperationProgressPercent { get; set; }
        /// <summary>
        /// Status is separate from StatusId: StatusId stays null unless set, while Status always
        /// starts as "Open" even when StatusId says otherwise.
        /// </summary>
        public string Status { get; set; } = "Open";
        /// <summary>
        /// Aggregated raw progression values.
        /// </summary>
        public List<int> OperationProgressions { get; set; } = new();
        /// <summary>
        /// UDF1 to UDF15 are free nullable text fields with no length or content checks in this
        /// type.
        /// </summary>
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }
        public string? UDF5 { get; set; }
        public string? UDF6 { get; set; }
        public string? UDF7 { get; set; }
        public string? UDF8 { get; set; }
        public string? UDF9 { get; set; }
        public string? UDF10 { get; set; }
        public string? UDF11 { get; set; }
        public string? UDF12 { get; set; }
        public string? UDF13 { get; set; }
        public string? UDF14 { get; set; }
        public string? UDF15 { get; set; }
    }
}
