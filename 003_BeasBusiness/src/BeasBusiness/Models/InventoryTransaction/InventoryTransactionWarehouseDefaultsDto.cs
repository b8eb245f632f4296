/*
 * Tells for one warehouse whether bin management and BEAS bin management are on, and names its
 * default bin.
 */
namespace BeasBusiness.Models.InventoryTransaction;

public class InventoryTransactionWarehouseDefaultsDto
{
    public string WarehouseCode { get; set; } = "";
    public bool BinManaged { get; set; }
    public bool BeasBinManaged { get; set; }
    public string DefaultBinCode { get; set; }
}
