/*
 * Flat read shape for one activity tied to a QC order; every field except ClgCode and Closed is
 * nullable, so missing values arrive as null.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcOrder.QcOrderActivity;

public class QcOrderActivityDto
{
    public int ClgCode { get; set; }
    public string? Action { get; set; }
    public string? TypeName { get; set; }
    public string? CardCode { get; set; }
    public string? CardName { get; set; }
    public DateTime? ContactDate { get; set; }
    public int? ContactTime { get; set; }
    public bool Closed { get; set; }
    public string? Details { get; set; }
    public string? Notes { get; set; }
}
