/*
 * Wire shape of a shift. It mirrors the domain fields, adds created and modified stamps, and nests
 * its work-hour rows as ShiftWorkHourDto items.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// Wire-format master shape including its work-hour rows.
/// </summary>
public class ShiftDefinitionDto
{
    public required string SchichtId { get; set; }
    public string? Gruppe { get; set; }
    public int? Sortierung { get; set; }
    public string? StdRglId { get; set; }
    public string? Bez { get; set; }
    public string? BdeStart { get; set; }
    public string? BdeEnde { get; set; }
    public short? BdeTyp { get; set; }
    public string? MittagVon { get; set; }
    public string? MittagBis { get; set; }
    public string? MittagDauer { get; set; }
    public int? Berechnungsdatum { get; set; }
    public string? Berechnungab { get; set; }
    public bool SplittMidnight { get; set; }
    public bool Locked { get; set; }
    public int? Color { get; set; }
    public string? BitmapId { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
    /// <summary>
    /// The list starts empty, so a payload without rows yields an empty list rather than null.
    /// ShiftDefinitionDomain.Validate reports zero rows as an error.
    /// </summary>
    public List<ShiftWorkHourDto> WorkHours { get; set; } = [];
}
