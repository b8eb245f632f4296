/*
 * Stock figures for one batch of an item in one bin and warehouse. The strings default to "" and
 * the numbers to 0, so no member is ever null.
 */
namespace BeasBusiness.Models.Reservation;

public class UnreservedStockDto
{
    public int BinAbsEntry { get; set; }
    public string ItemCode { get; set; } = "";
    public int SysNumber { get; set; }
    public string WarehouseCode { get; set; } = "";
    public string BinCode { get; set; } = "";
    public string BatchNumber { get; set; } = "";

    /// <summary>
    /// Available is stored as given; nothing in this class derives it from OnHand, Reserved or
    /// ReservedByWorkOrder.
    /// </summary>
    public decimal OnHand { get; set; }

    public decimal Reserved { get; set; }

    public decimal ReservedByWorkOrder { get; set; }

    public decimal Available { get; set; }
}
