/*
 * Carries one priority record: its id, description, two percentages, an optional pool factor, an
 * immediate-order flag, and creation and change stamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Priority;

public class PriorityDto
{
    /// <summary>
    /// The required keyword forces the id to be set, and MinLength(1) fails validation on an empty
    /// string.
    /// </summary>
    [MinLength(1)]
    public required string PriorityId { get; set; }
    public string? Description { get; set; }
    public decimal CapacityUtilizationPercent { get; set; }
    public decimal TransitionTimePercent { get; set; }
    [Range(int.MinValue, int.MaxValue)]
    public int? PoolFactor { get; set; }
    public bool ImmediateOrder { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
