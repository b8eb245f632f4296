/*
 * One row of a goods movement's Details list: an optional batch or serial number moved in a
 * quantity between warehouse/bin pairs.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    public class WorkOrderPositionTransferDetailDto
    {
        public string? BatchNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string? FromWarehouseCode { get; set; }
        public string? FromBinCode { get; set; }
        public string? ToWarehouseCode { get; set; }
        public string? ToBinCode { get; set; }
        public decimal? Quantity { get; set; }
    }
}
