/*
 * Declares preflight, start and data-check opt-out calls for an MRP calculation. Each call takes
 * the user and a token. StartAsync additionally takes a force flag and returns an MrpScenarioDto.
 */
using BeasBusiness.Models.MrpCalculation;
using BeasBusiness.Models.MrpScenario;

namespace BeasBusiness.Services.Repositories.Views;

public interface IMrpCalculationRepository
{
    Task<MrpCalculationPreflightDto> PreflightAsync(int scenarioNr, string user, CancellationToken ct);

    Task<MrpScenarioDto> StartAsync(int scenarioNr, bool force, string user, CancellationToken ct);

    /// <summary>Schreibt den User-Opt-Out-Status in die DB.</summary>
    Task OptOutDataCheckAsync(string user, CancellationToken ct);
}
