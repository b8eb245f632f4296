/*
 * Shapes a quality history per item. One QcOrderQualityEvolutionDto per ItemCode holds year and
 * month buckets, and each bucket carries counts plus a NewestOrders list of order summaries with
 * their own Ok and Error counts.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderQualityEvolution;

public class QcOrderQualityEvolutionDto
{
    public string ItemCode { get; set; } = string.Empty;
    public List<QcOrderQualityMonthDto> Months { get; set; } = [];
}

public class QcOrderQualityMonthDto
{
    public int Year { get; set; }
    public int Month { get; set; }
    public int OrderCount { get; set; }
    public int Ok { get; set; }
    public int Error { get; set; }
    public List<QcOrderQualityOrderDto> NewestOrders { get; set; } = [];
}

public class QcOrderQualityOrderDto
{
    public int? DocEntry { get; set; }
    public DateTime CreatedDate { get; set; }
    public string ChargeId { get; set; } = string.Empty;
    public int Ok { get; set; }
    public int Error { get; set; }
}
