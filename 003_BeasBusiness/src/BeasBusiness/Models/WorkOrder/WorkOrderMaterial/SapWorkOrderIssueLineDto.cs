/*
 * Describes one issue line: item, warehouse and quantity are always present, with empty strings
 * and zero as defaults, while project and costing codes may stay null.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial
{

    public class SapWorkOrderIssueLineDto
    {
        public string ItemCode { get; set; } = "";
        public decimal Quantity { get; set; }
        public string WarehouseCode { get; set; } = "";
        public string? ProjectCode { get; set; }
        public string? CostingCode { get; set; }
        /// <summary>
        /// These three integer keys default to 0 when a caller never sets them.
        /// </summary>
        public int U_belnrid { get; set; }
        public int U_belposid { get; set; }
        public int U_posid { get; set; }
    }
}
