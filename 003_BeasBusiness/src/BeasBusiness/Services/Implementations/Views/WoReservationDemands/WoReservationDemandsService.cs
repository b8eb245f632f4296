using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace BeasBusiness.Services.Implementations.Views.WoReservationDemands
{
    public class WoReservationDemandsService : IWoReservationDemandsRepository
    {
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

        private readonly BeasDbContext beasContext;

        public WoReservationDemandsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returns a deferred, untracked query that reads nothing until the caller enumerates it.
        /// </summary>
        private IQueryable<WorkOrderMaterialDB> SelectedMaterialLines(int workOrderId, int? positionId, int? bomLineId)
        {
            IQueryable<WorkOrderMaterialDB> lines = beasContext.WorkOrderMaterials
                .AsNoTracking()
                .Where(bom => bom.DocEntry == workOrderId);

            if (positionId.HasValue)
            {
                lines = lines.Where(bom => bom.LineNumber == positionId.Value);
            }

            // The two filters apply independently, so a BOM line id given alone matches across
            // every position of the work order.
            if (bomLineId.HasValue)
            {
                lines = lines.Where(bom => bom.BomLineId == bomLineId.Value);
            }

            // Closed lines stay in unless a setting row for BomClosedAllowedVariable and
            // GlobalSettingUser holds NoFlag. With no such row, closed lines are kept. The count
            // is part of the query, so the database evaluates it.
            return lines.Where(bom => !bom.Closed || beasContext.BeasSysSetup.Count(s => s.VariableId == BomClosedAllowedVariable
                && s.User == GlobalSettingUser
                && s.Value == NoFlag) == 0);
        }
    }
}
