namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Account-plan date range with its audit stamps (web detail view).
/// </summary>
public class PersonnelAccountPlanDto
{
    /// <summary>
    /// Mirrors the stored row. Nummer stays nullable because the column is nullable.
    /// </summary>
    public required string PersId { get; set; }

    public DateTime VonDat { get; set; }

    public DateTime BisDat { get; set; }

    /// <summary>1 or 2.</summary>
    public short? Nummer { get; set; }

    public string? Info { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
