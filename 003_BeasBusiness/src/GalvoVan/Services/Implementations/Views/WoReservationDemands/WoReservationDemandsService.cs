/*
 * Builds a read-only query over the material (BOM) lines of one work order, optionally narrowed to
 * a single position and BOM line. Whether closed lines are included depends on a system setup
 * value read inside the same query. The query is returned unexecuted, so callers can compose
 * further filters before it runs.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Global;
using BeasBusiness.Models.Hana;
using BeasBusiness.Models.Purchase.PurchaseLine;
using BeasBusiness.Models.Sap.BasePurchase;
using BeasBusiness.Models.BeasWosCustomSettings;
using BeasBusiness.Models.Sap.BtpOrder;
using BeasBusiness.Models.Sap.BtpStock;
using BeasBusiness.Models.Setting.Settings;
using BeasBusiness.Models.View.WoReservationDemands;
using BeasBusiness.Models.View.WoReservationDemands.WoReservationDemandsDB;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Services.Implementations.Setting.Settings;
using BeasBusiness.Services.Implementations.WosConfiguration.BeasWosCustomSetting;
using BeasBusiness.Services.Implementations.WosConfiguration.Config;
using BeasBusiness.Services.Implementations.WosConfiguration.Hana;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Utils;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoReservationDemands;

public class WoReservationDemandsService : IWoReservationDemandsRepository
{
    private readonly BeasDbContext beasContext;

    private const string WorkOrderBaseType = "wo";

    private const string WorkOrderMrpBaseType = "F";

    private const string StagingWarehouseFlag = "B";

    private const string ReservationTypeStock = "S";

    private const string OpenPurchaseLineStatus = "O";

    private const decimal NoExternalWarehouseStock = 0m;

    private const string YesFlag = "Y";

    private const string NoFlag = "N";

    private const string GermanYesFlag = "J";

    /// <summary>
    /// Setup variable checked in BeasSysSetup; when its row for GlobalSettingUser holds NoFlag,
    /// closed BOM lines are dropped.
    /// </summary>
    private const string BomClosedAllowedVariable = "fert_bomabgallow";

    private const string GlobalSettingUser = "";

    public WoReservationDemandsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// A null positionId or bomLineId adds no filter on that column, so passing both null returns
    /// every qualifying line of the work order.
    /// </summary>
    private IQueryable<WorkOrderMaterialDB> SelectedMaterialLines(
        int workOrderId,
        int? positionId,
        int? bomLineId)
    {
        // AsNoTracking means the returned entities are not change-tracked, so edits to them are
        // not saved by SaveChanges.
        IQueryable<WorkOrderMaterialDB> bomLineQuery = beasContext.WorkOrderMaterials
            .AsNoTracking()
            .Where(bom => bom.DocEntry == workOrderId);

        if (positionId.HasValue)
        {
            bomLineQuery = bomLineQuery.Where(bom => bom.LineNumber == positionId.Value);
        }

        if (bomLineId.HasValue)
        {
            bomLineQuery = bomLineQuery.Where(bom => bom.BomLineId == bomLineId.Value);
        }

        // Keeps open lines always; a closed line is kept only when no matching setup row has value
        // NoFlag. Example: closed line with the setting "Y" or absent gives count 0, so it is
        // kept; "N" gives count 1, so it is dropped.
        return bomLineQuery.Where(bom => !bom.Closed ||
                                         beasContext.BeasSysSetup.Count(s => s.VariableId == BomClosedAllowedVariable
                                                                             && s.User == GlobalSettingUser
                                                                             && s.Value == NoFlag) == 0);
    }
}
