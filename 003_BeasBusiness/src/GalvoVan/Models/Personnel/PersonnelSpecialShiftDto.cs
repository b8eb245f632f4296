/*
 * Public transfer shape for a special shift: the entity's fields plus ShiftDescription, which
 * neither PersonnelSpecialShiftDB nor PersonnelSpecialShiftDomain declares.
 */
namespace BeasBusiness.Models.Personnel;

public class PersonnelSpecialShiftDto
{
    public required string PersId { get; set; }

    public DateTime DatumId { get; set; }

    public DateTime? DateTo { get; set; }

    public required string SchichtId { get; set; }

    public string? Information { get; set; }

    public string? ShiftDescription { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
