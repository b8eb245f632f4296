/*
 * Carries a serial number whose AbsEntry must be set on creation; the item, drawing and
 * manufacturer fields stay optional.
 */
namespace BeasBusiness.Models.SerialNumber;

public class SerialNumberDto
{
	required public int AbsEntry { get; set; }
	public string? DistNumber { get; set; }
	public string? ItemCode { get; set; }
	public string? ItemName { get; set; }
	public string? ProcurementMethod { get; set; }
	public string? DrawingNumber { get; set; }
	public string? ManufacturerSerialNumber { get; set; }
}
