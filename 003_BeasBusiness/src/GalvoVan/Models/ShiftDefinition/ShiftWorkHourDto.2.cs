/*
 * Wire shape of one work-hour row, carrying the time fields as strings rather than the DateTime
 * values that ShiftWorkHourDB stores.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// One day-template row attached to a shift.
/// </summary>
public class ShiftWorkHourDto
{
    /// <summary>
    /// TagmusterId must be set at construction, but ShiftDefinitionDomain.Validate still rejects
    /// blank values and repeats within one shift.
    /// </summary>
    public required string TagmusterId { get; set; }
    public string? SchichtId { get; set; }

    public string? AnfVon { get; set; }
    public string? AnfBis { get; set; }
    public string? Pause1Von { get; set; }
    public string? Pause1Bis { get; set; }
    public string? Pause2Von { get; set; }
    public string? Pause2Bis { get; set; }
    public string? Pause3Von { get; set; }
    public string? Pause3Bis { get; set; }
    public string? EndeVon { get; set; }
    public string? EndeBis { get; set; }
    public string? TagStd { get; set; }
    public string? TagStd2 { get; set; }
    public string? TagStd3 { get; set; }

    public string? Wagetype { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
