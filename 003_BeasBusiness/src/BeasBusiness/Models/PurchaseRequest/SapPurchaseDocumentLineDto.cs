/*
 * Holds one purchase document line with item, warehouse, vendor, quantity, date, price, agreement,
 * costing and dimension fields. It also has U_ fields named exactly like the user columns that the
 * entity types map.
 */
namespace BeasBusiness.Models.PurchaseRequest;

public class SapPurchaseDocumentLineDto
{
    /// <summary>
    /// ItemCode defaults to an empty string rather than null, while every other field starts as
    /// null.
    /// </summary>
    public string ItemCode { get; set; } = "";
    public string? WarehouseCode { get; set; }

    public string? LineVendor { get; set; }
    public decimal? Quantity { get; set; }
    /// <summary>
    /// ShipDate and RequiredDate are strings rather than DateTime, so their format is whatever the
    /// caller writes.
    /// </summary>
    public string? ShipDate { get; set; }
    public decimal? RequiredQuantity { get; set; }
    public string? RequiredDate { get; set; }
    public decimal? UnitPrice { get; set; }
    public decimal? PriceAfterVAT { get; set; }
    public string? Currency { get; set; }
    public int? AgreementNo { get; set; }
    public int? AgreementRowNumber { get; set; }
    public string? CostingCode { get; set; }
    public string? ProjectCode { get; set; }
    public string? FreeText { get; set; }
    public decimal? Width1 { get; set; }
    public decimal? Height1 { get; set; }
    public decimal? Lengh1 { get; set; }

    public int? U_beas_basedocentry { get; set; }
    public string? U_beas_basetype {  get; set; }
    public int? U_belnrid { get; set; }
    public int? U_belposid { get; set; }
    public int? U_posid { get; set; }
    public string? U_beas_ver { get; set; }
    public string? U_beas_znr { get; set; }
    public int? U_beas_prjuid { get; set; }

}
