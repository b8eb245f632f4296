/*
 * Heads a material-requirements calculation with its id, calculation date and total count.
 */
namespace BeasBusiness.Models.Cockpit;

public class MaterialRequirementsHeaderDto
{
    public int Id { get; set; }
    public DateTime CalculationDate { get; set; }
    public int Total { get; set; }
}
