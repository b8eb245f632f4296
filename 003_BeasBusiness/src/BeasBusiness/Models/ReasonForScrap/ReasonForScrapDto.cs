/*
 * Public counterpart of ReasonForScrapDB with the same property names and types but no column
 * mappings or length limits. Nothing in this class rejects a value longer than its column, and
 * only ScrapId must be set in an initializer.
 */
namespace BeasBusiness.Models.ReasonForScrap;

public class ReasonForScrapDto
{
    public required string ScrapId { get; set; }

    public string? Description { get; set; }

    public int? Active { get; set; }

    public int? LockDescription { get; set; }

    public int? CheckQuantity { get; set; }

    public string? FilterProductionType { get; set; }

    public string? FilterResourceId { get; set; }

    public string? FilterPersonId { get; set; }

    public string? BitmapName { get; set; }

    public int? Color { get; set; }

    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
