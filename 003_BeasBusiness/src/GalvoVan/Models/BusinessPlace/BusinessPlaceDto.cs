using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BusinessPlace;

public class BusinessPlaceDto
{
    /// <summary>
    /// Range rejects zero and negative branch ids during validation.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int BranchId { get; set; }

    public string? BranchName { get; set; }
}
