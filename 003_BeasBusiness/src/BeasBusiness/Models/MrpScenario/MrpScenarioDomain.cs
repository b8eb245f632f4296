/*
 * Internal scenario record holding only an integer id and a required description.
 */
namespace BeasBusiness.Models.MrpScenario;

internal class MrpScenarioDomain
{
    public int Id { get; set; }

    public required string Description { get; set; }

}
