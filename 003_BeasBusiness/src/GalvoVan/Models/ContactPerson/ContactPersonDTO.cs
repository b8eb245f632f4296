/*
 * Carries a contact person to callers; unlike the table model, Active is a bool.
 */
namespace BeasBusiness.Models.ContactPerson;

public class ContactPersonDto
{
	public required int Code { get; set; }
	public string? CardCode { get; set; }
	public string? Name { get; set; }
	public string? Position { get; set; }
	public string? Phone { get; set; }
	public string? MobilePhone { get; set; }
	public string? Email { get; set; }
	public bool Active { get; set; }
}
