namespace BeasBusiness.Models.BeasKalender;

/// <summary>
/// Data Transfer Object for BEAS_KALENDER
/// </summary>
public class BeasKalenderDto
{
    /// <summary>
    /// Carries only the date and the working share; TagmusterId is left out on purpose.
    /// </summary>
    public DateTime DateId { get; set; }
    public decimal? WorkPercentage { get; set; }
}
