/*
 * Public shape of a personnel group, with the same fields as PersonnelGroupDB. The group code is
 * checked through the BeasIdentifier attribute, while PersonnelGroupDomain calls
 * BeasIdentifier.IsValid directly.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Validation;

namespace BeasBusiness.Models.PersonnelGroup;

public class PersonnelGroupDto
{
    [BeasIdentifier]
    public required string PersonnelGroup { get; set; }
    public string? Description { get; set; }
    public decimal? MachinePersonCount { get; set; }
    public decimal? PlannedCapacityPerDay { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
