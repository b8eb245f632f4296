/*
 * One serial number entry; Quantity is 1 unless set otherwise.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapSerialNumberDto
{
    public string InternalSerialNumber { get; set; } = "";
    public int? SystemSerialNumber { get; set; }
    public decimal Quantity { get; set; } = 1;
}
