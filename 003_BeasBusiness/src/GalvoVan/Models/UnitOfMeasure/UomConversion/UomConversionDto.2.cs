/*
 * Carries one unit conversion out of the service, with the same key, formula and audit fields as
 * UomConversionDB but without the from-unit navigation.
 */
namespace BeasBusiness.Models.UnitOfMeasure.UomConversion
{
  public class UomConversionDto
  {
    public required string FromUomCode { get; set; }
    public required string ToUomCode { get; set; }
    public required string ConversionType { get; set; }
    public string? Formula { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
  }
}
