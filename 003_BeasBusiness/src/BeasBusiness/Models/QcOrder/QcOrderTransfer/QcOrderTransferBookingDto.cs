/*
 * Reports whether a booking happened and the MaterialTransfer value that goes with it.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferBookingDto
{
    public bool Booked { get; set; }
    public int MaterialTransfer { get; set; }
}
