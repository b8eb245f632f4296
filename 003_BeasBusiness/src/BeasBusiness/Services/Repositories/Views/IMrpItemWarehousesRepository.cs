using BeasBusiness.Models.Views.MrpItemWarehouse;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Both methods return composable queries over the same DTO type.
/// </summary>
public interface IMrpItemWarehousesRepository
{
    IQueryable<MrpItemWarehouseDto> Get();

    /// <summary>
    /// Replenishment-Proposal-Sicht: nur Zeilen mit einem Nachschubvorschlag.
    /// Die Hauptsicht (<see cref="Get"/>) liefert die vollständige Berechnung.
    /// </summary>
    IQueryable<MrpItemWarehouseDto> GetReplenishment();
}
