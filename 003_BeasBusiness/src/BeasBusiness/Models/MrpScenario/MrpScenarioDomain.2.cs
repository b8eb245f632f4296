/*
 * Minimal scenario shape: an Id, and a Description every object initializer must set.
 */
namespace BeasBusiness.Models.MrpScenario;

internal class MrpScenarioDomain
{
    public int Id { get; set; }
    public required string Description { get; set; }
}
