/*
 * Outward shape of a numbering series, with the entity's one-character Locked and IsManual flags
 * as bool.
 */
namespace BeasBusiness.Models.NumberingSeries;

public class NumberingSeriesDto
{
    public int Series { get; set; }
    public string? SeriesName { get; set; }
    public string? ObjectCode { get; set; }
    public bool Locked { get; set; }
    public bool IsManual { get; set; }
}
