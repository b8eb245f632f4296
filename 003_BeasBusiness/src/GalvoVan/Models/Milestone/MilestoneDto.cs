/*
 * Transfers milestone data with the same fields as the table entity, but without the entity's
 * length limits.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Milestone;

public class MilestoneDto
{
    public required string Code { get; set; }

    public string? Description { get; set; }

    /// <summary>DHTMLX typeicon CSS class.</summary>
    public string? BitmapName { get; set; }

    public string? GroupId { get; set; }

    public string? ReceiptUser1 { get; set; }

    public string? ReceiptUser2 { get; set; }

    public string? ReceiptText { get; set; }

    /// <summary>
    /// Negative day counts fail validation, while null passes, because RangeAttribute treats a
    /// missing value as valid.
    /// </summary>
    [Range(0, int.MaxValue)]
    public int? AlarmDay { get; set; }

    [Range(0, int.MaxValue)]
    public int? DaysAfter { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
