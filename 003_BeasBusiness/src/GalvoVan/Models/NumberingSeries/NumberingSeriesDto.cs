/*
 * Hands one numbering series to callers, with the table's 'Y'/'N' Locked and IsManual columns
 * given as booleans.
 */
namespace BeasBusiness.Models.NumberingSeries;

public class NumberingSeriesDto
{
    public int Series { get; set; }
    public string? SeriesName { get; set; }
    public string? ObjectCode { get; set; }
    /// <summary>Locked = 'Y'.</summary>
    public bool Locked { get; set; }
    /// <summary>IsManual = 'Y'.</summary>
    public bool IsManual { get; set; }
}
