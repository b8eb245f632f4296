/*
 * Public branch shape; when validation runs, Range rejects a BranchId of zero or below.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BusinessPlace;

public class BusinessPlaceDto
{
    [Range(1, int.MaxValue)]
    public required int BranchId { get; set; }
    public string? BranchName { get; set; }
}
