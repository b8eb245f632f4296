/*
 * Converts MRP scenario records between the database entity and the DTO in both directions, and
 * prepares entities for new or copied scenarios. The read direction is an expression tree, so a
 * query provider can translate it. It trims some text columns and turns "J"/"N" or 1/0 columns
 * into booleans, each flag with its own default for null. ApplyToDb writes only the user-editable
 * settings back, always as "J"/"N" or 1/0. ApplyNewScenarioDefaults fills columns the DTO does not
 * carry. ToCopy changes an existing entity in place so it can be stored as a copy with cleared
 * calculation results.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.MrpScenario;

namespace BeasBusiness.Mappings.Entities.MrpScenario
{
    /// <summary>
    /// Stateless, so its members need no setup and can be called in any order; the only shared rule
    /// is the flag encoding, which the read projection and ApplyToDb must agree on column by
    /// column.
    /// </summary>
    internal static class MrpScenarioMapper
    {
        /// <summary>
        /// Declared as Expression rather than Func, so it can be given to an IQueryable Select and
        /// translated; it can also be compiled for in-memory use. Every initializer must therefore
        /// stay translatable. This is why null-safe trims are written as explicit ternaries: the ?.
        /// operator cannot appear in an expression tree. Flag defaults differ by column. For
        /// example, ChecksMinimumStock reads true when the column is null or "J", while
        /// InventoryTransferRequests reads true only for "J". Numeric columns read with ?? 0 arrive
        /// as 0 when the column is null.
        /// </summary>
        public static readonly Expression<Func<MrpScenarioDB, MrpScenarioDto>> FromDbToDto = db
        => new MrpScenarioDto
        {
            Id = db.Id,
            Description = db.Description != null ? db.Description.Trim() : null,
            ForecastCodes = db.ForecastCodes,
            MpsCodes = db.MpsCodes,
            Summary = db.Summary != null ? db.Summary.Trim() : null,
            OrderRecommendationBy = db.OrderRecommendationBy ?? 0,
            PlanningEndDate = db.PlanningEndDate,
            PlanningEndDays = db.PlanningEndDays,
            Order = db.Order != null ? db.Order.Trim() : null,
            OrderPosition = db.OrderPosition,
            BranchId = db.BranchId,
            BranchName = db.BranchName,
            ItemFrom = db.ItemFrom != null ? db.ItemFrom.Trim() : null,
            ItemTo = db.ItemTo,
            FilterItemGroups = db.FilterItemGroups,
            FilterMaterialGroups = db.FilterMaterialGroups,
            FilterItemProperties = db.FilterItemProperties,
            FilterUsers = db.FilterUsers,
            FilterSalesItem = db.FilterSalesItem,
            FilterPurchaseItem = db.FilterPurchaseItem,
            FilterSql = db.FilterSql,
            OnlyWithPegging = db.OnlyWithPegging == 1,
            DisplayZeroDemand = db.DisplayZeroDemand == "J",
            BitmapName = db.BitmapName,
            ColorId = db.ColorId,
            ExecuteIn = db.ExecuteIn != null ? db.ExecuteIn.Trim() : null,
            CalculateSwitch = db.CalculateSwitch == "J",
            SortId = db.SortId,
            ProposalBase = db.ProposalBase ?? 0,
            OrderProposalDay1 = db.OrderProposalDay1 ?? 0,
            OrderProposalDay2 = db.OrderProposalDay2 ?? 0,
            OrderProposalDay3 = db.OrderProposalDay3 ?? 0,
            OrderProposalDay4 = db.OrderProposalDay4 ?? 0,
            OrderProposalDay5 = db.OrderProposalDay5 ?? 0,
            OrderProposalDay6 = db.OrderProposalDay6 ?? 0,
            OrderProposalDay7 = db.OrderProposalDay7 ?? 0,
            OrderProposalDay8 = db.OrderProposalDay8 ?? 0,
            OrderProposalDay9 = db.OrderProposalDay9 ?? 0,
            OrderProposalDay10 = db.OrderProposalDay10 ?? 0,
            OrderProposalDay11 = db.OrderProposalDay11 ?? 0,
            OrderProposalDay12 = db.OrderProposalDay12 ?? 0,
            OrderProposalDay13 = db.OrderProposalDay13 ?? 0,
            OrderProposalDay14 = db.OrderProposalDay14 ?? 0,
            OrderProposalDay15 = db.OrderProposalDay15 ?? 0,
            OrderProposalDay16 = db.OrderProposalDay16 ?? 0,
            OrderProposalDay17 = db.OrderProposalDay17 ?? 0,
            OrderProposalDay18 = db.OrderProposalDay18 ?? 0,
            OrderProposalTitle1 = db.OrderProposalTitle1,
            OrderProposalTitle2 = db.OrderProposalTitle2,
            OrderProposalTitle3 = db.OrderProposalTitle3,
            OrderProposalTitle4 = db.OrderProposalTitle4,
            OrderProposalTitle5 = db.OrderProposalTitle5,
            OrderProposalTitle6 = db.OrderProposalTitle6,
            OrderProposalTitle7 = db.OrderProposalTitle7,
            OrderProposalTitle8 = db.OrderProposalTitle8,
            OrderProposalTitle9 = db.OrderProposalTitle9,
            OrderProposalTitle10 = db.OrderProposalTitle10,
            OrderProposalTitle11 = db.OrderProposalTitle11,
            OrderProposalTitle12 = db.OrderProposalTitle12,
            OrderProposalTitle13 = db.OrderProposalTitle13,
            OrderProposalTitle14 = db.OrderProposalTitle14,
            OrderProposalTitle15 = db.OrderProposalTitle15,
            OrderProposalTitle16 = db.OrderProposalTitle16,
            OrderProposalTitle17 = db.OrderProposalTitle17,
            OrderProposalTitle18 = db.OrderProposalTitle18,
            WarehousesActive = db.WarehousesActive != "N",
            ChecksMinimumStock = db.ChecksMinimumStock == null || db.ChecksMinimumStock == "J",
            MinimumInventoryBreakdown = db.MinimumInventoryBreakdown == null || db.MinimumInventoryBreakdown == "J",
            InventoryTransferRequests = db.InventoryTransferRequests == "J",
            ChecksWarehouseMinimum = db.ChecksWarehouseMinimum == "J",
            GoodsReceiptFromProduction = db.GoodsReceiptFromProduction == null || db.GoodsReceiptFromProduction == "J",
            GoodsIssueForProduction = db.GoodsIssueForProduction == null || db.GoodsIssueForProduction == "J",
            ConsiderBlockedProductionOrders = db.ConsiderBlockedProductionOrders == "J",
            ConsiderPlannedProductionOrders = db.ConsiderPlannedProductionOrders == null || db.ConsiderPlannedProductionOrders == "J",
            PlannedMaintenanceOrders = db.PlannedMaintenanceOrders == null || db.PlannedMaintenanceOrders == "J",
            ConsiderProductionDemands = db.ConsiderProductionDemands == null || db.ConsiderProductionDemands == "J",
            SubassemblyBreakdown = db.SubassemblyBreakdown != null ? db.SubassemblyBreakdown.Trim() : null,
            SalesOrders = db.SalesOrders == null || db.SalesOrders == "J",
            UnapprovedSalesOrders = db.UnapprovedSalesOrders == "J",
            SalesOrderReserveInvoices = db.SalesOrderReserveInvoices == null || db.SalesOrderReserveInvoices == "J",
            RecurringSalesOrders = db.RecurringSalesOrders == "J",
            SalesBlanketAgreements = db.SalesBlanketAgreements == "J",
            ConsiderCalculation = db.ConsiderCalculation == "J",
            SalesSubassemblyBreakdown = db.SalesSubassemblyBreakdown == null || db.SalesSubassemblyBreakdown == "J",
            UserField1Text = db.UserField1Text,
            UserField2Text = db.UserField2Text,
            UserField3Text = db.UserField3Text,
            UserField4Text = db.UserField4Text,
            UserField1Sql = db.UserField1Sql,
            UserField2Sql = db.UserField2Sql,
            UserField3Sql = db.UserField3Sql,
            UserField4Sql = db.UserField4Sql,
            SalesOrderFilterSql = db.SalesOrderFilterSql,
            PurchaseOrders = db.PurchaseOrders == null || db.PurchaseOrders == "J",
            ValueUnapprovedPurchaseOrders = db.ValueUnapprovedPurchaseOrders == null || db.ValueUnapprovedPurchaseOrders == "J",
            ShowPurchaseQuotations = db.ShowPurchaseQuotations == "J",
            EvaluatePurchaseQuotations = db.EvaluatePurchaseQuotations == "J",
            ShowPurchaseRequests = db.ShowPurchaseRequests == "J",
            EvaluatePurchaseRequests = db.EvaluatePurchaseRequests == "J",
            PurchaseBlanketAgreements = db.PurchaseBlanketAgreements == "J",
            ShowDraftPurchaseOrders = db.ShowDraftPurchaseOrders == null || db.ShowDraftPurchaseOrders == "J",
            EvaluateDraftPurchaseOrders = db.EvaluateDraftPurchaseOrders == "J",
            RecurringPurchaseOrders = db.RecurringPurchaseOrders == "J",
            PurchaseOrderReserveInvoices = db.PurchaseOrderReserveInvoices == "J",
            ManualReturns = db.ManualReturns != null ? db.ManualReturns.Trim() : null,
            PurchaseOrderDemands = db.PurchaseOrderDemands == null || db.PurchaseOrderDemands == "J",
            SumPegging = db.SumPegging != null ? db.SumPegging.Trim() : null,
            CalculateLeadTime = db.CalculateLeadTime == null || db.CalculateLeadTime == "J",
            ConsiderOperationLink = db.ConsiderOperationLink != "N",
            TracksVersions = db.TracksVersions == "J",
            CoverageCalculationOrder = db.CoverageCalculationOrder != null ? db.CoverageCalculationOrder.Trim() : null,
            ConsiderMultipleOrders = db.ConsiderMultipleOrders == "J",
            ConsiderProductionReceipts = db.ConsiderProductionReceipts == null || db.ConsiderProductionReceipts == "J",
            InflowInFutureDays = db.InflowInFutureDays,
            UseProductionReceiptReservation = db.UseProductionReceiptReservation == null || db.UseProductionReceiptReservation == "J",
            IncludeWarehouseStock = db.IncludeWarehouseStock == null || db.IncludeWarehouseStock == "J",
            ConsiderPurchaseOrderReceipts = db.ConsiderPurchaseOrderReceipts == null || db.ConsiderPurchaseOrderReceipts == "J",
            ConsiderDemands = db.ConsiderDemands == null || db.ConsiderDemands == "J",
            UseReservationBalance = db.UseReservationBalance == null || db.UseReservationBalance == "J",
            WarehouseFilterInTransactions = db.WarehouseFilterInTransactions == null || db.WarehouseFilterInTransactions == "J",
            SecondaryDemandOfUnvaluedIssues = db.SecondaryDemandOfUnvaluedIssues == null || db.SecondaryDemandOfUnvaluedIssues == "J",
            LockedBatchesAvailable = db.LockedBatchesAvailable == null || db.LockedBatchesAvailable == "J",
            GrossCalculation = db.GrossCalculation == "J",
            ResourceScheduling = db.ResourceScheduling == "J",
            PriceCalculate = db.PriceCalculate == null || db.PriceCalculate == 1,
            OwnTableSql = db.OwnTableSql,
            OwnTableSubassemblyBreakdown = db.OwnTableSubassemblyBreakdown == "J",
            RightsEdit = db.RightsEdit,
            RightsView = db.RightsView,
            RightsCalculate = db.RightsCalculate,
            WarehouseCodes = db.WarehouseCodes,
            ReplenishmentWarehouseCodes = db.ReplenishmentWarehouseCodes,
            CalculationStatus = db.CalculationStatus,
            LastCalculation = db.LastCalculation,
            StartDate = db.StartDate,
            EndDate = db.EndDate,
            QuantityMultiLevel = db.QuantityMultiLevel,
            TimeMultiLevel = db.TimeMultiLevel,
            TotalLines = db.TotalLines ?? 0,
        };

        /// <summary>
        /// Copies DTO settings onto an existing entity; it creates no row and sets no Id, so the
        /// caller supplies the target entity. Id, CalculationStatus, LastCalculation, StartDate,
        /// EndDate, QuantityMultiLevel, TimeMultiLevel and TotalLines are read by the projection
        /// but never written here, so edits to them on the DTO are dropped. Running a row through
        /// the projection and then ApplyToDb normalizes it. For example, a null ChecksMinimumStock
        /// reads as true and is stored back as "J", and a null OrderProposalDay3 reads as 0 and is
        /// stored back as 0.
        /// </summary>
        public static void ApplyToDb(MrpScenarioDto dto, MrpScenarioDB db)
        {
            // Text values that the projection trimmed (Description, Summary, Order, ItemFrom,
            // ExecuteIn and others) are written back in their trimmed form, so saving an unchanged
            // DTO can still shorten the stored text.
            db.Description = dto.Description;
            db.ForecastCodes = dto.ForecastCodes;
            db.MpsCodes = dto.MpsCodes;
            db.Summary = dto.Summary;
            // Receives the value produced by ?? 0 on read, so a column that was null is stored as
            // 0 after a round trip.
            db.OrderRecommendationBy = dto.OrderRecommendationBy;
            db.PlanningEndDate = dto.PlanningEndDate;
            db.PlanningEndDays = dto.PlanningEndDays;
            db.Order = dto.Order;
            db.OrderPosition = dto.OrderPosition;
            db.BranchId = dto.BranchId;
            db.BranchName = dto.BranchName;
            db.ItemFrom = dto.ItemFrom;
            db.ItemTo = dto.ItemTo;
            db.FilterItemGroups = dto.FilterItemGroups;
            db.FilterMaterialGroups = dto.FilterMaterialGroups;
            db.FilterItemProperties = dto.FilterItemProperties;
            db.FilterUsers = dto.FilterUsers;
            db.FilterSalesItem = dto.FilterSalesItem;
            db.FilterPurchaseItem = dto.FilterPurchaseItem;
            db.FilterSql = dto.FilterSql;
            // This column holds 1/0 rather than "J"/"N", matching the == 1 test on read; any
            // nonzero value other than 1 reads as false and is then stored as 0.
            db.OnlyWithPegging = dto.OnlyWithPegging ? 1 : 0;
            // Writes "N" for false, never null; for a flag whose null reads as true, a stored null
            // therefore becomes an explicit "J" or "N" on the first save.
            db.DisplayZeroDemand = dto.DisplayZeroDemand ? "J" : "N";
            db.BitmapName = dto.BitmapName;
            db.ColorId = dto.ColorId;
            db.ExecuteIn = dto.ExecuteIn;
            db.CalculateSwitch = dto.CalculateSwitch ? "J" : "N";
            db.SortId = dto.SortId;
            // ProposalBase and the eighteen OrderProposalDay values are read with ?? 0, so values
            // passed here are never null when they come from the projection.
            db.ProposalBase = dto.ProposalBase;
            db.OrderProposalDay1 = dto.OrderProposalDay1;
            db.OrderProposalDay2 = dto.OrderProposalDay2;
            db.OrderProposalDay3 = dto.OrderProposalDay3;
            db.OrderProposalDay4 = dto.OrderProposalDay4;
            db.OrderProposalDay5 = dto.OrderProposalDay5;
            db.OrderProposalDay6 = dto.OrderProposalDay6;
            db.OrderProposalDay7 = dto.OrderProposalDay7;
            db.OrderProposalDay8 = dto.OrderProposalDay8;
            db.OrderProposalDay9 = dto.OrderProposalDay9;
            db.OrderProposalDay10 = dto.OrderProposalDay10;
            db.OrderProposalDay11 = dto.OrderProposalDay11;
            db.OrderProposalDay12 = dto.OrderProposalDay12;
            db.OrderProposalDay13 = dto.OrderProposalDay13;
            db.OrderProposalDay14 = dto.OrderProposalDay14;
            db.OrderProposalDay15 = dto.OrderProposalDay15;
            db.OrderProposalDay16 = dto.OrderProposalDay16;
            db.OrderProposalDay17 = dto.OrderProposalDay17;
            db.OrderProposalDay18 = dto.OrderProposalDay18;
            // The eighteen titles are passed through unchanged in both directions, with no
            // trimming or defaulting, unlike the day values above.
            db.OrderProposalTitle1 = dto.OrderProposalTitle1;
            db.OrderProposalTitle2 = dto.OrderProposalTitle2;
            db.OrderProposalTitle3 = dto.OrderProposalTitle3;
            db.OrderProposalTitle4 = dto.OrderProposalTitle4;
            db.OrderProposalTitle5 = dto.OrderProposalTitle5;
            db.OrderProposalTitle6 = dto.OrderProposalTitle6;
            db.OrderProposalTitle7 = dto.OrderProposalTitle7;
            db.OrderProposalTitle8 = dto.OrderProposalTitle8;
            db.OrderProposalTitle9 = dto.OrderProposalTitle9;
            db.OrderProposalTitle10 = dto.OrderProposalTitle10;
            db.OrderProposalTitle11 = dto.OrderProposalTitle11;
            db.OrderProposalTitle12 = dto.OrderProposalTitle12;
            db.OrderProposalTitle13 = dto.OrderProposalTitle13;
            db.OrderProposalTitle14 = dto.OrderProposalTitle14;
            db.OrderProposalTitle15 = dto.OrderProposalTitle15;
            db.OrderProposalTitle16 = dto.OrderProposalTitle16;
            db.OrderProposalTitle17 = dto.OrderProposalTitle17;
            db.OrderProposalTitle18 = dto.OrderProposalTitle18;
            // Read as true for anything except "N", so a null or any other stored value such as an
            // empty string becomes "J" once saved.
            db.WarehousesActive = dto.WarehousesActive ? "J" : "N";
            // Read as true for null or "J"; a stored value other than "J", "N" or null reads as
            // false and is rewritten here as "N".
            db.ChecksMinimumStock = dto.ChecksMinimumStock ? "J" : "N";
            db.MinimumInventoryBreakdown = dto.MinimumInventoryBreakdown ? "J" : "N";
            db.InventoryTransferRequests = dto.InventoryTransferRequests ? "J" : "N";
            db.ChecksWarehouseMinimum = dto.ChecksWarehouseMinimum ? "J" : "N";
            db.GoodsReceiptFromProduction = dto.GoodsReceiptFromProduction ? "J" : "N";
            db.GoodsIssueForProduction = dto.GoodsIssueForProduction ? "J" : "N";
            db.ConsiderBlockedProductionOrders = dto.ConsiderBlockedProductionOrders ? "J" : "N";
            db.ConsiderPlannedProductionOrders = dto.ConsiderPlannedProductionOrders ? "J" : "N";
            db.PlannedMaintenanceOrders = dto.PlannedMaintenanceOrders ? "J" : "N";
            db.ConsiderProductionDemands = dto.ConsiderProductionDemands ? "J" : "N";
            // Unlike the neighbouring flags, this and SalesSubassemblyBreakdown differ in type:
            // SubassemblyBreakdown is trimmed text passed through as is, while
            // SalesSubassemblyBreakdown is a J/N flag.
            db.SubassemblyBreakdown = dto.SubassemblyBreakdown;
            db.SalesOrders = dto.SalesOrders ? "J" : "N";
            db.UnapprovedSalesOrders = dto.UnapprovedSalesOrders ? "J" : "N";
            db.SalesOrderReserveInvoices = dto.SalesOrderReserveInvoices ? "J" : "N";
            db.RecurringSalesOrders = dto.RecurringSalesOrders ? "J" : "N";
            db.SalesBlanketAgreements = dto.SalesBlanketAgreements ? "J" : "N";
            db.ConsiderCalculation = dto.ConsiderCalculation ? "J" : "N";
            db.SalesSubassemblyBreakdown = dto.SalesSubassemblyBreakdown ? "J" : "N";
            // UserField texts and SQL fragments are copied verbatim in both directions, including
            // null and surrounding spaces.
            db.UserField1Text = dto.UserField1Text;
            db.UserField2Text = dto.UserField2Text;
            db.UserField3Text = dto.UserField3Text;
            db.UserField4Text = dto.UserField4Text;
            db.UserField1Sql = dto.UserField1Sql;
            db.UserField2Sql = dto.UserField2Sql;
            db.UserField3Sql = dto.UserField3Sql;
            db.UserField4Sql = dto.UserField4Sql;
            db.SalesOrderFilterSql = dto.SalesOrderFilterSql;
            db.PurchaseOrders = dto.PurchaseOrders ? "J" : "N";
            db.ValueUnapprovedPurchaseOrders = dto.ValueUnapprovedPurchaseOrders ? "J" : "N";
            db.ShowPurchaseQuotations = dto.ShowPurchaseQuotations ? "J" : "N";
            db.EvaluatePurchaseQuotations = dto.EvaluatePurchaseQuotations ? "J" : "N";
            db.ShowPurchaseRequests = dto.ShowPurchaseRequests ? "J" : "N";
            db.EvaluatePurchaseRequests = dto.EvaluatePurchaseRequests ? "J" : "N";
            db.PurchaseBlanketAgreements = dto.PurchaseBlanketAgreements ? "J" : "N";
            db.ShowDraftPurchaseOrders = dto.ShowDraftPurchaseOrders ? "J" : "N";
            db.EvaluateDraftPurchaseOrders = dto.EvaluateDraftPurchaseOrders ? "J" : "N";
            db.RecurringPurchaseOrders = dto.RecurringPurchaseOrders ? "J" : "N";
            db.PurchaseOrderReserveInvoices = dto.PurchaseOrderReserveInvoices ? "J" : "N";
            // ManualReturns, SumPegging and CoverageCalculationOrder are text values trimmed on
            // read, not flags, so they are copied back rather than encoded as "J"/"N".
            db.ManualReturns = dto.ManualReturns;
            db.PurchaseOrderDemands = dto.PurchaseOrderDemands ? "J" : "N";
            db.SumPegging = dto.SumPegging;
            db.CalculateLeadTime = dto.CalculateLeadTime ? "J" : "N";
            // Read with != "N" like WarehousesActive, so only an explicit "N" keeps it off across
            // a round trip.
            db.ConsiderOperationLink = dto.ConsiderOperationLink ? "J" : "N";
            db.TracksVersions = dto.TracksVersions ? "J" : "N";
            db.CoverageCalculationOrder = dto.CoverageCalculationOrder;
            db.ConsiderMultipleOrders = dto.ConsiderMultipleOrders ? "J" : "N";
            db.ConsiderProductionReceipts = dto.ConsiderProductionReceipts ? "J" : "N";
            // Copied as is; the projection applies no default, so null survives a round trip here.
            db.InflowInFutureDays = dto.InflowInFutureDays;
            db.UseProductionReceiptReservation = dto.UseProductionReceiptReservation ? "J" : "N";
            db.IncludeWarehouseStock = dto.IncludeWarehouseStock ? "J" : "N";
            db.ConsiderPurchaseOrderReceipts = dto.ConsiderPurchaseOrderReceipts ? "J" : "N";
            db.ConsiderDemands = dto.ConsiderDemands ? "J" : "N";
            db.UseReservationBalance = dto.UseReservationBalance ? "J" : "N";
            db.WarehouseFilterInTransactions = dto.WarehouseFilterInTransactions ? "J" : "N";
            db.SecondaryDemandOfUnvaluedIssues = dto.SecondaryDemandOfUnvaluedIssues ? "J" : "N";
            db.LockedBatchesAvailable = dto.LockedBatchesAvailable ? "J" : "N";
            db.GrossCalculation = dto.GrossCalculation ? "J" : "N";
            db.ResourceScheduling = dto.ResourceScheduling ? "J" : "N";
            // Another 1/0 column, read as true for null or 1; a stored 2 reads as false and is
            // saved as 0.
            db.PriceCalculate = dto.PriceCalculate ? 1 : 0;
            db.OwnTableSql = dto.OwnTableSql;
            db.OwnTableSubassemblyBreakdown = dto.OwnTableSubassemblyBreakdown ? "J" : "N";
            // The three rights values and both warehouse code lists are copied without validation;
            // this is the last group ApplyToDb writes, and every column after it in the projection
            // is left unchanged on the entity.
            db.RightsEdit = dto.RightsEdit;
            db.RightsView = dto.RightsView;
            db.RightsCalculate = dto.RightsCalculate;
            db.WarehouseCodes = dto.WarehouseCodes;
            db.ReplenishmentWarehouseCodes = dto.ReplenishmentWarehouseCodes;
        }

        /// <summary>
        /// Sets columns that neither the projection nor ApplyToDb touches, giving them fixed
        /// starting values. Because ApplyToDb never writes these columns, calling it before or
        /// after this method gives the same result. Calling this on an existing row overwrites
        /// whatever those columns held.
        /// </summary>
        public static void ApplyNewScenarioDefaults(MrpScenarioDB db)
        {
            // ViewType is stored as the string "1", not as a number or a J/N flag.
            db.ViewType = "1";
            db.WarehouseStockActive = "J";
            db.ExtensionActive = "J";
            db.MrpProgB = "N";
            db.MrpFag = "N";
            db.MrpServiceOrders = "N";
            db.MrpRefresh = "J";
            db.ScmActive = "N";
        }

        /// <summary>
        /// Returns the same instance it was given, not a new object: the source entity itself
        /// becomes the copy. All scenario settings are kept, while identity, sort position,
        /// description and every calculation result are replaced. Any code that still needs the
        /// source's old Id or results must read them before this call. Nothing here checks that id
        /// or sortId is free; the caller chooses them.
        /// </summary>
        public static MrpScenarioDB ToCopy(MrpScenarioDB source, int id, int sortId, string description)
        {
            // The new id replaces the source's key, so if the entity is saved it must be saved as
            // a new row rather than an update of the original.
            source.Id = id;
            source.SortId = sortId;
            source.Description = description;
            // Cleared to an empty string rather than null, so a freshly copied scenario shows an
            // empty status, not a missing one.
            source.CalculationStatus = string.Empty;
            // Start, end and last-calculation times are nulled so the copy looks never calculated,
            // and the projection will report null for them.
            source.StartDate = null;
            source.EndDate = null;
            source.LastCalculation = null;
            // Every count and timing of the last calculation is zeroed, including CountItems and
            // the Time fields, which the DTO does not expose; the copy keeps none of the source's
            // results.
            source.CountItems = 0;
            source.CountPositionLinks = 0;
            source.TimeReadPositionLinks = 0;
            source.CountPositions = 0;
            source.TimePositions = 0;
            source.CountTimeReservations = 0;
            source.TimeCalcTimeReservations = 0;
            source.CountMaterials = 0;
            source.TimeCalcMaterials = 0;
            source.CountForecasts = 0;
            source.TimeCalcForecasts = 0;
            source.CountPurchase = 0;
            source.TimeCalcPurchase = 0;
            source.CountSales = 0;
            source.TimeCalcSales = 0;
            source.QuantityMultiLevel = 0;
            source.TimeMultiLevel = 0;
            // TotalLines is set to 0 here, and the projection also reads null as 0, so a copy
            // reports zero lines either way until it is calculated.
            source.TotalLines = 0;
            source.TimeCalcBalance = 0;
            source.TimeCalcPrice = 0;
            return source;
        }
    }
}
