/*
 * Carries an equipment card to callers with the same fields as the table model; EquipmentId must
 * be set when the object is created.
 */
namespace BeasBusiness.Models.CustomerEquipmentCard;

public class CustomerEquipmentCardDto
{
	public required int EquipmentId { get; set; }
	public string? CustomerCode { get; set; }
	public string? CustomerName { get; set; }
	public string? ItemCode { get; set; }
	public string? ItemName { get; set; }
	public string? ManufacturerSerialNumber { get; set; }
	public string? InternalSerialNumber { get; set; }
	public string? Status { get; set; }
}
