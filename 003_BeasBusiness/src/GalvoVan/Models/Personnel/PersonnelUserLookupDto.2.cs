/*
 * Code-and-name pair; Code must be assigned when the object is created.
 */
namespace BeasBusiness.Models.Personnel;

public class PersonnelUserLookupDto
{
    public required string Code { get; set; }

    public string? Name { get; set; }
}
