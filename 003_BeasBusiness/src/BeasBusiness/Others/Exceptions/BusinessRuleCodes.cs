/*
 * Public const codes for business rule violations, each being its member name in upper snake case.
 * Codes are grouped by a leading area prefix such as POST_CALC_, MRP_TRANSFER_, MAINTENANCE_PLAN_
 * or WO_POSITION_. Values are copied into every compiled caller, so changing one requires
 * rebuilding them. Several codes extend another code's text, so matching must compare whole
 * strings.
 */
namespace BeasBusiness.Others.Exceptions
{
    /// <summary>
    /// Codes of business rule violations used in error responses.
    /// </summary>
    public static class BusinessRuleCodes
    {
        /// <summary>
        /// Area prefixes abbreviate: CALC_SCHEMA here against CALCULATION_SCHEMA in BeasEntity, and
        /// likewise POST_CALC and PRECALC. A rule prefix therefore isn't an entity code.
        /// </summary>
        public const string CalcSchemaStdProtected = "CALC_SCHEMA_STD_PROTECTED";
        public const string CalcSchemaInUse = "CALC_SCHEMA_IN_USE";
        public const string PostCalcNoPositions = "POST_CALC_NO_POSITIONS";
        public const string PostCalcSqlFilterRejected = "POST_CALC_SQL_FILTER_REJECTED";
        public const string PostCalcFilterEmpty = "POST_CALC_FILTER_EMPTY";
        public const string PostCalcNothingCalculated = "POST_CALC_NOTHING_CALCULATED";
        public const string PostCalcRunning = "POST_CALC_RUNNING";
        /// <summary>
        /// POST_CALC_RUNNING above is the leading part of this code, so
        /// StartsWith("POST_CALC_RUNNING") matches both.
        /// </summary>
        public const string PostCalcRunningDelete = "POST_CALC_RUNNING_DELETE";
        public const string PostCalcOrderNoPositions = "POST_CALC_ORDER_NO_POSITIONS";
        public const string PostCalcPlannedQuantity = "POST_CALC_PLANNED_QUANTITY";
        public const string PostCalcExternalBySupplier = "POST_CALC_EXTERNAL_BY_SUPPLIER";
        public const string PostCalcResourceCostUnitZero = "POST_CALC_RESOURCE_COST_UNIT_ZERO";
        public const string PostCalcToolWithoutQuantity = "POST_CALC_TOOL_WITHOUT_QUANTITY";
        public const string OverheadCostUsedInFormula = "OVERHEAD_COST_USED_IN_FORMULA";
        public const string WarehouseRuleInUse = "WAREHOUSE_RULE_IN_USE";
        /// <summary>
        /// These share their start with BeasEntity's WAREHOUSE_RULE code, so a prefix test over
        /// both classes mixes entity and rule codes.
        /// </summary>
        public const string WarehouseRuleExists = "WAREHOUSE_RULE_EXISTS";
        public const string PrecalcSchemaLocked = "PRECALC_SCHEMA_LOCKED";
        public const string PrecalcSchemaNotPerAssembly = "PRECALC_SCHEMA_NOT_PER_ASSEMBLY";
        public const string CalcScriptCommandUnsupported = "CALC_SCRIPT_COMMAND_UNSUPPORTED";
        public const string CalcScriptNotFound = "CALC_SCRIPT_NOT_FOUND";
        public const string CalcScriptFailed = "CALC_SCRIPT_FAILED";
        /// <summary>
        /// Work-order codes use WO_, while BeasEntity spells WORK_ORDER.
        /// </summary>
        public const string WoCloseRequiresDesktopWipPosting = "WO_CLOSE_REQUIRES_DESKTOP_WIP_POSTING";
        public const string WoReopenNotClosed = "WO_REOPEN_NOT_CLOSED";
        public const string MrpScenarioEndBeyondCalendar = "MRP_SCENARIO_END_BEYOND_CALENDAR";
        public const string MrpScenarioIsStandard = "MRP_SCENARIO_IS_STANDARD";
        /// <summary>
        /// The six MRP_TRANSFER_ codes run from here to MRP_TRANSFER_SAME_WAREHOUSE.
        /// </summary>
        public const string MrpTransferNoReplenishmentWarehouse = "MRP_TRANSFER_NO_REPLENISHMENT_WAREHOUSE";
        public const string MrpTransferItemNotBuy = "MRP_TRANSFER_ITEM_NOT_BUY";
        public const string MrpTransferFromNotReplenishment = "MRP_TRANSFER_FROM_NOT_REPLENISHMENT";
        public const string MrpTransferWarehouseRequired = "MRP_TRANSFER_WAREHOUSE_REQUIRED";
        public const string MrpTransferWarehouseUnknown = "MRP_TRANSFER_WAREHOUSE_UNKNOWN";
        public const string MrpTransferSameWarehouse = "MRP_TRANSFER_SAME_WAREHOUSE";
        /// <summary>
        /// Four MAINTENANCE_ORDER_ codes and six MAINTENANCE_PLAN_ codes follow, then three that
        /// carry only the MAINTENANCE_ prefix.
        /// </summary>
        public const string MaintenanceOrderOpenTimeStamps = "MAINTENANCE_ORDER_OPEN_TIME_STAMPS";
        public const string MaintenanceOrderClosed = "MAINTENANCE_ORDER_CLOSED";
        public const string MaintenanceOrderDateLocked = "MAINTENANCE_ORDER_DATE_LOCKED";
        public const string MaintenanceOrderHasWorkOrder = "MAINTENANCE_ORDER_HAS_WORK_ORDER";
        /// <summary>
        /// This code is the leading part of MAINTENANCE_PLAN_NO_WORK_ORDER_ITEM, as
        /// MAINTENANCE_PLAN_NO_ACTIVITY is of its _DETAILS variant.
        /// </summary>
        public const string MaintenancePlanNoWorkOrder = "MAINTENANCE_PLAN_NO_WORK_ORDER";
        public const string MaintenancePlanNoWorkOrderItem = "MAINTENANCE_PLAN_NO_WORK_ORDER_ITEM";
        public const string MaintenancePlanNoServiceCall = "MAINTENANCE_PLAN_NO_SERVICE_CALL";
        public const string MaintenancePlanNoActivity = "MAINTENANCE_PLAN_NO_ACTIVITY";
        public const string MaintenancePlanNoActivityDetails = "MAINTENANCE_PLAN_NO_ACTIVITY_DETAILS";
        public const string MaintenancePlanNoInterruption = "MAINTENANCE_PLAN_NO_INTERRUPTION";
        public const string MaintenanceNoBusinessPartner = "MAINTENANCE_NO_BUSINESS_PARTNER";
        public const string MaintenanceBusinessPartnerNotCustomer = "MAINTENANCE_BUSINESS_PARTNER_NOT_CUSTOMER";
        public const string MaintenanceOriginNotResource = "MAINTENANCE_ORIGIN_NOT_RESOURCE";
        public const string PermissionSelfEdit = "PERMISSION_SELF_EDIT";
        public const string PermissionOwnGroupEdit = "PERMISSION_OWN_GROUP_EDIT";
        public const string QcReferenceManualOrderDisabled = "QC_REFERENCE_MANUAL_ORDER_DISABLED";
        public const string QcReferenceOrderOutdated = "QC_REFERENCE_ORDER_OUTDATED";
        /// <summary>
        /// The eight codes from DISABLED to APS_PLANNED each match by name a non-None member of
        /// WorkOrderPositionRefreshBlocker. This generic BLOCKED code, CLIENT_TOO_OLD and
        /// CONFIGURATOR_INPUT have no such counterpart.
        /// </summary>
        public const string WoPositionRefreshBlocked = "WO_POSITION_REFRESH_BLOCKED";
        public const string WoPositionRefreshDisabled = "WO_POSITION_REFRESH_DISABLED";
        public const string WoPositionRefreshUnknownBehaviour = "WO_POSITION_REFRESH_UNKNOWN_BEHAVIOUR";
        public const string WoPositionRefreshCollectiveOrder = "WO_POSITION_REFRESH_COLLECTIVE_ORDER";
        public const string WoPositionRefreshPositionClosed = "WO_POSITION_REFRESH_POSITION_CLOSED";
        /// <summary>
        /// Its prefix is WO_POSITION_FORMULAS_, not WO_POSITION_REFRESH_, so a refresh-prefix test
        /// misses it.
        /// </summary>
        public const string WoPositionFormulasPositionClosed = "WO_POSITION_FORMULAS_POSITION_CLOSED";
        public const string WoPositionRefreshChangesNotAllowed = "WO_POSITION_REFRESH_CHANGES_NOT_ALLOWED";
        public const string WoPositionRefreshQuantityReported = "WO_POSITION_REFRESH_QUANTITY_REPORTED";
        public const string WoPositionRefreshDocumentsExist = "WO_POSITION_REFRESH_DOCUMENTS_EXIST";
        public const string WoPositionRefreshApsPlanned = "WO_POSITION_REFRESH_APS_PLANNED";
        public const string WoPositionRefreshClientTooOld = "WO_POSITION_REFRESH_CLIENT_TOO_OLD";
        public const string WoPositionRefreshConfiguratorInput = "WO_POSITION_REFRESH_CONFIGURATOR_INPUT";
        /// <summary>
        /// Differs from the refresh variant above only in CREATE.
        /// </summary>
        public const string WoPositionCreateConfiguratorInput = "WO_POSITION_CREATE_CONFIGURATOR_INPUT";
        /// <summary>
        /// The six WO_POSITION_WIP_CLEAR_ codes close the class.
        /// </summary>
        public const string WoPositionWipClearWipDifferenceType = "WO_POSITION_WIP_CLEAR_WIP_DIFFERENCE_TYPE";
        public const string WoPositionWipClearBalancingOff = "WO_POSITION_WIP_CLEAR_BALANCING_OFF";
        public const string WoPositionWipClearNoBalance = "WO_POSITION_WIP_CLEAR_NO_BALANCE";
        public const string WoPositionWipClearNotPosted = "WO_POSITION_WIP_CLEAR_NOT_POSTED";
        public const string WoPositionWipClearUnconfirmed = "WO_POSITION_WIP_CLEAR_UNCONFIRMED";
        public const string WoPositionWipClearNoPerpetualInventory = "WO_POSITION_WIP_CLEAR_NO_PERPETUAL_INVENTORY";
    }
}
