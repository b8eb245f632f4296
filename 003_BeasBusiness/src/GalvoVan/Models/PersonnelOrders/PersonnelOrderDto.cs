/*
 * Public, flat counterpart of PersonnelOrderRow with no behavior. It shares most of that row's
 * fields but has OpSequence in place of PosText. It reduces the three closed flags and the
 * nullable Cancel code to two bools, Complete and Canceled.
 */
namespace BeasBusiness.Models.PersonnelOrders;

public class PersonnelOrderDto
{
    public int BuchNrId { get; set; }
    /// <summary>
    /// Initialised with null! rather than marked required, so an instance can be created with
    /// PersId left null.
    /// </summary>
    public string PersId { get; set; } = null!;
    public string? Typ { get; set; }
    public string? TypeName { get; set; }
    public int BelnrId { get; set; }
    public int BelposId { get; set; }
    public int PosId { get; set; }
    public string? OpSequence { get; set; }
    public DateTime? AnfZeit { get; set; }
    public DateTime? EndZeit { get; set; }
    /// <summary>
    /// Non-nullable, so an unset Zeit reads as 0, unlike the nullable quantities below.
    /// </summary>
    public decimal Zeit { get; set; }
    public decimal? MengeGutRm { get; set; }
    public decimal? MengeSchlechtRm { get; set; }
    public string? RmMe { get; set; }
    public bool Complete { get; set; }
    public bool Canceled { get; set; }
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
