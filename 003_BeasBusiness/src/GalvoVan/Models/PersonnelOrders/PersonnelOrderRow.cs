/*
 * Internal flat row holding the same identifiers, times, quantities and customer fields as
 * PersonnelOrderDto, plus PosText and finer status data. Every member is a plain auto-property
 * with no behavior.
 */
namespace BeasBusiness.Models.PersonnelOrders;

internal class PersonnelOrderRow
{
    public int BuchNrId { get; set; }
    public string PersId { get; set; } = null!;
    public string? Typ { get; set; }
    public string? TypeName { get; set; }
    public int BelnrId { get; set; }
    public int BelposId { get; set; }
    public int PosId { get; set; }
    public string? PosText { get; set; }
    public DateTime? AnfZeit { get; set; }
    public DateTime? EndZeit { get; set; }
    public decimal Zeit { get; set; }
    public decimal? MengeGutRm { get; set; }
    public decimal? MengeSchlechtRm { get; set; }
    public string? RmMe { get; set; }
    /// <summary>
    /// The row keeps three separate closed flags, for operation, position and header, where the Dto
    /// has the single Complete flag.
    /// </summary>
    public bool OperationClosed { get; set; }
    public bool PositionClosed { get; set; }
    public bool HeaderClosed { get; set; }
    /// <summary>
    /// A nullable int rather than a bool, so an absent value and zero stay distinct.
    /// </summary>
    public int? Cancel { get; set; }
    public string? Grund { get; set; }
    public string? Activity { get; set; }
    public string? AplatzId { get; set; }
    public string? KststId { get; set; }
    public string? Auftrag { get; set; }
    public DateTime? Beldat { get; set; }
    public string? KndId { get; set; }
    public string? KndName { get; set; }
    public string? ItemCode { get; set; }
    public string? Project { get; set; }
}
