/*
 * Declares list, create, update and delete for saved planning pool scenarios, each scoped by the
 * caller's userCode. Scenario ids are strings.
 */
using BeasBusiness.Models.PlanningPoolScenario;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>Szenario-Sicherung des Planungspools. Lesen/Anlegen/Bearbeiten/Loeschen ist an die Berechtigung gebunden;
/// "geteilt" nutzt das vorhandene MRP-Teilen-Recht.</summary>
public interface IPlanningPoolScenariosRepository
{
    Task<IReadOnlyList<PlanningPoolScenarioDto>> ListAsync(string userCode, bool canShare, CancellationToken cancellationToken);
    Task<PlanningPoolScenarioDto> CreateAsync(PlanningPoolScenarioWriteDto body, string userCode, bool canShare, CancellationToken cancellationToken);
    Task<PlanningPoolScenarioDto> UpdateAsync(string id, PlanningPoolScenarioWriteDto body, string userCode, bool canShare, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike the other three methods, delete takes no canShare flag and returns nothing.
    /// </summary>
    Task DeleteAsync(string id, string userCode, CancellationToken cancellationToken);
}
