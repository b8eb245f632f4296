/*
 * Exposes two composable stock queries for work order reservations. One is keyed by item, version,
 * work order, position, BOM line and warehouse. The other serves material issue and is keyed only
 * by item and version.
 */
using BeasBusiness.Models.Views.WoReservationStock;
using BeasBusiness.Models.WoMaterialIssue;

namespace BeasBusiness.Services.Repositories.Views;

public partial interface IWoReservationStocksRepository
{
    /// <summary>
    /// All six arguments are required, and position and BOM line are non-nullable ints here.
    /// </summary>
    IQueryable<WoReservationStockDto> Get(
        string itemCode,
        string version,
        int workOrderId,
        int positionId,
        int bomLineId,
        string warehouseCode);

    /// <summary>Chargengefuehrte und seriennummerngefuehrte Bestandszeilen fuer den Materialentnahme-Dialog —
    /// je Charge/Seriennummer eine Zeile.</summary>
    IQueryable<WoMaterialIssueStockSourceDto> GetForIssue(
        string itemCode,
        string version);
}
