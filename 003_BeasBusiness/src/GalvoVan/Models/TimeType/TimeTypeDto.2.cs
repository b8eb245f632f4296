/*
 * Carries one time type out of the service, with the same five fields as TimeTypeDB.
 */
namespace BeasBusiness.Models.TimeType
{
  public class TimeTypeDto
  {
    public required string Code { get; set; }
    public string? Description { get; set; }
    public string? GroupId { get; set; }
    public decimal? AdditionalCostGkPercent { get; set; }
    public decimal? AdditionalCostVkPercent { get; set; }
  }
}
