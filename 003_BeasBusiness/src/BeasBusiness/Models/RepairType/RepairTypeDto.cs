/*
 * Public shape of a repair type. Its flags are plain bools as in RepairTypeDomain, plus the audit
 * stamps from RepairTypeDB that the domain class lacks.
 */
namespace BeasBusiness.Models.RepairType;

public class RepairTypeDto
{
    public required string Code { get; set; }

    public string? Description { get; set; }

    public bool ForSales { get; set; }

    public bool ForPurchase { get; set; }

    public bool ForInternal { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
