/*
 * Carries the editable measurement, valuation, block and release values of one line; only
 * ValuationText has a length limit, and Release is a nullable bool.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcOrder.QcOrderLine;

public class QcOrderLineUpdateDto
{
    public decimal? MeasuredValue { get; set; }
    public string? MeasuredValueText { get; set; }
    public string? ValuationId { get; set; }
    public string? BlockReasonId { get; set; }
    public string? BlockReason { get; set; }

    [StringLength(255)]
    public string? ValuationText { get; set; }

    public string? Ok { get; set; }
    public bool? Release { get; set; }
}
