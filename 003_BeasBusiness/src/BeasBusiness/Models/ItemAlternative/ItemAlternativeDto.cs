/*
 * Alternative-item row for callers that adds ScenarioId, description, unit and stock figures to
 * the OrigItem/AltItem pair; ScenarioId is 0 when it is never set.
 */
namespace BeasBusiness.Models.ItemAlternative;

public class ItemAlternativeDto
{
    public int ScenarioId { get; set; }

    public required string OrigItem { get; set; }

    public required string AltItem { get; set; }

    public string? Description { get; set; }

    public string? Uom { get; set; }

    public decimal? Inventory { get; set; }

    public decimal? Balance { get; set; }

    public decimal? Match { get; set; }

    public string? Remarks { get; set; }
}
