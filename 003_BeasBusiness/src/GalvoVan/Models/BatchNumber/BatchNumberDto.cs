/*
 * Public view of one batch number; AbsEntry is required, so every object initializer must set it.
 */
namespace BeasBusiness.Models.BatchNumber;

public class BatchNumberDto
{
    public required int AbsEntry { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? DistNumber { get; set; }
    public int SysNumber { get; set; }
    public string? MnfSerial { get; set; }
    public string? Status { get; set; }
}
