/*
 * Carries one nullable quantity used when creating a QC order.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderCreation;

public class QcOrderAvailableQuantityDto
{
    public decimal? Quantity { get; set; }
}
