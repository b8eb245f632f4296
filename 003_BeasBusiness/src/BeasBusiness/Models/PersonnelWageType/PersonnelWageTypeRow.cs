/*
 * Pairs one stored wage type row with its Description, Color and BitmapId.
 */
namespace BeasBusiness.Models.PersonnelWageType;

internal class PersonnelWageTypeRow
{
    public required PersonnelWageTypeDB Row { get; set; }
    public string? Description { get; set; }
    public int? Color { get; set; }
    public string? BitmapId { get; set; }
}
