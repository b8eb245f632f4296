using GalvoVan.Data;
using GalvoVan.Models.Global;
using GalvoVan.Models.Hana;
using GalvoVan.Models.Purchase.PurchaseLine;
using GalvoVan.Models.Sap.BasePurchase;
using GalvoVan.Models.BriletroWosCustomSettings;
using GalvoVan.Models.Sap.BtpOrder;
using GalvoVan.Models.Sap.BtpStock;
using GalvoVan.Models.Setting.Settings;
using GalvoVan.Models.View.WoReservationDemands;
using GalvoVan.Models.View.WoReservationDemands.WoReservationDemandsDB;
using GalvoVan.Models.WorkOrder.WorkOrderMaterial;
using GalvoVan.Services.Implementations.Setting.Settings;
using GalvoVan.Services.Implementations.WosConfiguration.BriletroWosCustomSetting;
using GalvoVan.Services.Implementations.WosConfiguration.Config;
using GalvoVan.Services.Implementations.WosConfiguration.Hana;
using GalvoVan.Services.Repositories.Views;
using GalvoVan.Utils;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Views.WoReservationDemands;

public class WoReservationDemandsService : IWoReservationDemandsRepository
{
    private readonly BriletroDbContext briletroContext;

    private const string WorkOrderBaseType = "wo";

    private const string WorkOrderMrpBaseType = "F";

    private const string StagingWarehouseFlag = "B";

    private const string ReservationTypeStock = "S";

    private const string OpenPurchaseLineStatus = "O";

    private const decimal NoExternalWarehouseStock = 0m;

    private const string YesFlag = "Y";

    private const string NoFlag = "N";

    private const string GermanYesFlag = "J";

    private const string BomClosedAllowedVariable = "fert_bomabgallow";

    private const string GlobalSettingUser = "";

    public WoReservationDemandsService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }

    /// <summary>
    /// Returns an untracked, composable query; each optional filter narrows by AND and is skipped
    /// when its id is null.
    /// </summary>
    private IQueryable<WorkOrderMaterialDB> SelectedMaterialLines(
        int workOrderId,
        int? positionId,
        int? bomLineId)
    {
        // AsNoTracking means changes made to the returned entities are never saved by this
        // context.
        IQueryable<WorkOrderMaterialDB> bomLineQuery = briletroContext.WorkOrderMaterials
            .AsNoTracking()
            .Where(bom => bom.DocEntry == workOrderId);

        if (positionId.HasValue)
        {
            bomLineQuery = bomLineQuery.Where(bom => bom.LineNumber == positionId.Value);
        }

        if (bomLineId.HasValue)
        {
            // Both narrowing filters can apply together, matching one BOM line of one position.
            bomLineQuery = bomLineQuery.Where(bom => bom.BomLineId == bomLineId.Value);
        }

        // Closed lines are dropped only when the global row (empty user) for this variable holds
        // "N"; with no such row, or any other value, closed lines stay in.
        return bomLineQuery.Where(bom => !bom.Closed ||
                                         briletroContext.BriletroSysSetup.Count(s => s.VariableId == BomClosedAllowedVariable
                                                                             && s.User == GlobalSettingUser
                                                                             && s.Value == NoFlag) == 0);
    }
}
