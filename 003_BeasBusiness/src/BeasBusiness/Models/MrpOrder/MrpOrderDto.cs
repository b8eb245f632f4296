/*
 * Carries a planned MRP order outward with the fields of MrpOrderDB plus ItemName, OrderType and
 * Uom, which that table does not hold, so those come from outside the table or stay null.
 */
namespace BeasBusiness.Models.MrpOrder;

public class MrpOrderDto
{
    public int Id { get; set; }
    /// <summary>
    /// Required here although the ItemCode column is nullable, so every object initializer must set
    /// it, even for a row whose ItemCode is null.
    /// </summary>
    public required string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? OrderType { get; set; }
    public string? Typ { get; set; }
    public int? Status { get; set; }
    /// <summary>
    /// Only true or false, unlike the nullable Confirmed column, so a null in the table has to be
    /// shown as one of the two.
    /// </summary>
    public bool Confirmed { get; set; }
    public string? CardCode { get; set; }
    public decimal? Quantity { get; set; }
    public decimal? Price { get; set; }
    public string? Currency { get; set; }
    public string? Uom { get; set; }
    public string? WhsCode { get; set; }
    public string? BinCode { get; set; }
    public string? ProductionLine { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public string? BaseType { get; set; }
    public int? BaseDocEntry { get; set; }
    public int? BaseDocNum { get; set; }
    public int? BaseLine { get; set; }
    public int? BaseLine2 { get; set; }
    public string? Info { get; set; }
    public string? AdditionalText { get; set; }
    public string? Project { get; set; }
    public int? ProjectUid { get; set; }
    public string? ProfitCenter { get; set; }
    public int? BlanketAgreementNo { get; set; }
    public string? ProductionType { get; set; }
    public string? Version { get; set; }
    public string? DrawingNumber { get; set; }
    public string? ShortVariant { get; set; }
    public int? Configuration { get; set; }
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }
    public int? BranchId { get; set; }
    public string? BranchName { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? ModifiedBy { get; set; }
}
