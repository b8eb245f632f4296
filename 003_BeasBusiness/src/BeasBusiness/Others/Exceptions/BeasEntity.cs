/*
 * Public string codes, one per entity kind, each being its member name in upper snake case
 * (AbsenceBooking gives ABSENCE_BOOKING), so all values are distinct. Being public consts, the
 * strings are copied into every compiled caller, other assemblies included. Changing one means
 * rebuilding those callers, and any text stored or compared earlier no longer matches. Many codes
 * extend another code's text, so whole-string comparison is needed to tell them apart.
 */
namespace BeasBusiness.Others.Exceptions
{
    /// <summary>
    /// Entity codes used in error responses.
    /// </summary>
    public static class BeasEntity
    {
        public const string AbsenceBooking = "ABSENCE_BOOKING";
        public const string AbsenceType = "ABSENCE_TYPE";
        public const string ApsScenario = "APS_SCENARIO";
        public const string Attachment = "ATTACHMENT";
        public const string AttendanceBooking = "ATTENDANCE_BOOKING";
        public const string AttendanceReport = "ATTENDANCE_REPORT";
        public const string AttendanceStamp = "ATTENDANCE_STAMP";
        public const string AuditConfig = "AUDIT_CONFIG";
        public const string AuditLog = "AUDIT_LOG";
        /// <summary>
        /// BATCH is a leading part of BATCH_CALCULATION and BATCH_OR_SERIAL_NUMBER, so a
        /// StartsWith("BATCH") test matches three codes.
        /// </summary>
        public const string Batch = "BATCH";
        public const string BatchCalculation = "BATCH_CALCULATION";
        public const string BatchOrSerialNumber = "BATCH_OR_SERIAL_NUMBER";
        public const string BeasIcon = "BEAS_ICON";
        public const string BeasJournal = "BEAS_JOURNAL";
        public const string BeasMessage = "BEAS_MESSAGE";
        /// <summary>
        /// This entry breaks the otherwise alphabetical order; declaration order has no effect on
        /// any value.
        /// </summary>
        public const string AccessGroup = "ACCESS_GROUP";
        /// <summary>
        /// The three bill-of-materials codes share no prefix (BILL_OF_MATERIALS, ITEM_BOM_LINE,
        /// WORK_ORDER_BOM_LINE), so a prefix filter won't gather them.
        /// </summary>
        public const string BillOfMaterials = "BILL_OF_MATERIALS";
        public const string BinLocation = "BIN_LOCATION";
        public const string BusinessPartner = "BUSINESS_PARTNER";
        public const string CalculationSchema = "CALCULATION_SCHEMA";
        public const string CalculationScript = "CALCULATION_SCRIPT";
        public const string CalendarDay = "CALENDAR_DAY";
        /// <summary>
        /// Child codes extend their parent's text: COMPLAINT to COMPLAINT_ORIGIN to
        /// COMPLAINT_ORIGIN_LINE, and COMPLAINT_TYPE to COMPLAINT_TYPE_LINE.
        /// </summary>
        public const string Complaint = "COMPLAINT";
        public const string ComplaintAttachment = "COMPLAINT_ATTACHMENT";
        public const string ComplaintOrigin = "COMPLAINT_ORIGIN";
        public const string ComplaintOriginLine = "COMPLAINT_ORIGIN_LINE";
        public const string ComplaintPersonnelLine = "COMPLAINT_PERSONNEL_LINE";
        public const string ComplaintType = "COMPLAINT_TYPE";
        public const string ComplaintTypeLine = "COMPLAINT_TYPE_LINE";
        public const string CostElement = "COST_ELEMENT";
        public const string CostElementGroup = "COST_ELEMENT_GROUP";
        public const string CostRate = "COST_RATE";
        public const string Currency = "CURRENCY";
        public const string CustomField = "CUSTOM_FIELD";
        public const string CustomIcon = "CUSTOM_ICON";
        public const string DayTemplate = "DAY_TEMPLATE";
        public const string Document = "DOCUMENT";
        public const string ExpirationDefinition = "EXPIRATION_DEFINITION";
        public const string ExternalMaintenance = "EXTERNAL_MAINTENANCE";
        public const string GridView = "GRID_VIEW";
        public const string GroupPermission = "GROUP_PERMISSION";
        public const string InternalMaintenance = "INTERNAL_MAINTENANCE";
        public const string Interruption = "INTERRUPTION";
        public const string InterruptionReason = "INTERRUPTION_REASON";
        /// <summary>
        /// ITEM is the leading part of the six ITEM_ codes that follow.
        /// </summary>
        public const string Item = "ITEM";
        public const string ItemBomLine = "ITEM_BOM_LINE";
        public const string ItemRouting = "ITEM_ROUTING";
        public const string ItemRoutingLine = "ITEM_ROUTING_LINE";
        public const string ItemRoutingResource = "ITEM_ROUTING_RESOURCE";
        public const string ItemVersion = "ITEM_VERSION";
        public const string ItemWarehouse = "ITEM_WAREHOUSE";
        /// <summary>
        /// EXTERNAL_MAINTENANCE and INTERNAL_MAINTENANCE only contain the word, so a MAINTENANCE_
        /// prefix test misses them and matches just these four.
        /// </summary>
        public const string MaintenanceObject = "MAINTENANCE_OBJECT";
        public const string MaintenanceOrder = "MAINTENANCE_ORDER";
        public const string MaintenancePlan = "MAINTENANCE_PLAN";
        public const string MaintenanceStatus = "MAINTENANCE_STATUS";
        public const string Manufacturer = "MANUFACTURER";
        public const string MaterialGroup = "MATERIAL_GROUP";
        public const string McpCallLog = "MCP_CALL_LOG";
        public const string Milestone = "MILESTONE";
        public const string MonthlyFigures = "MONTHLY_FIGURES";
        public const string MrpScenario = "MRP_SCENARIO";
        /// <summary>
        /// OPERATION starts three other codes here, while WORK_ORDER_OPERATION only ends with it.
        /// </summary>
        public const string Operation = "OPERATION";
        public const string OperationRegistration = "OPERATION_REGISTRATION";
        public const string OperationResource = "OPERATION_RESOURCE";
        public const string OperationType = "OPERATION_TYPE";
        public const string OverheadCost = "OVERHEAD_COST";
        public const string PeriodRule = "PERIOD_RULE";
        public const string Permission = "PERMISSION";
        /// <summary>
        /// PERSONNEL starts the six codes after it. PERSONNEL_WAGE_TYPE is a separate value from
        /// WAGE_TYPE.
        /// </summary>
        public const string Personnel = "PERSONNEL";
        public const string PersonnelDayTime = "PERSONNEL_DAY_TIME";
        public const string PersonnelGroup = "PERSONNEL_GROUP";
        public const string PersonnelProgramGroup = "PERSONNEL_PROGRAM_GROUP";
        public const string PersonnelShiftModel = "PERSONNEL_SHIFT_MODEL";
        public const string PersonnelSpecialShift = "PERSONNEL_SPECIAL_SHIFT";
        public const string PersonnelWageType = "PERSONNEL_WAGE_TYPE";
        public const string Picture = "PICTURE";
        public const string PlanningPoolScenario = "PLANNING_POOL_SCENARIO";
        /// <summary>
        /// POST_CALCULATION is split into two words, while PRECALCULATION below is one, so the two
        /// don't share a word pattern.
        /// </summary>
        public const string PostCalculation = "POST_CALCULATION";
        public const string Precalculation = "PRECALCULATION";
        public const string PresenceType = "PRESENCE_TYPE";
        public const string PriceList = "PRICE_LIST";
        public const string Priority = "PRIORITY";
        public const string ProductionRequest = "PRODUCTION_REQUEST";
        public const string ProductionTime = "PRODUCTION_TIME";
        public const string ProductionType = "PRODUCTION_TYPE";
        /// <summary>
        /// PROJECT starts PROJECT_STATUS and PROJECT_TASK.
        /// </summary>
        public const string Project = "PROJECT";
        public const string ProjectStatus = "PROJECT_STATUS";
        public const string ProjectTask = "PROJECT_TASK";
        public const string PurchaseOrder = "PURCHASE_ORDER";
        public const string PurchaseRequest = "PURCHASE_REQUEST";
        /// <summary>
        /// Fourteen QC_ codes follow. QC_INSPECTION_PLAN starts three of them, and QC_ORDER starts
        /// QC_ORDER_ATTACHMENT and QC_ORDER_POSITION.
        /// </summary>
        public const string QcBlockageReason = "QC_BLOCKAGE_REASON";
        public const string QcGroup = "QC_GROUP";
        public const string QcInspectionPlan = "QC_INSPECTION_PLAN";
        public const string QcInspectionPlanParallelPlan = "QC_INSPECTION_PLAN_PARALLEL_PLAN";
        public const string QcInspectionPlanPosition = "QC_INSPECTION_PLAN_POSITION";
        public const string QcInspectionPlanSampling = "QC_INSPECTION_PLAN_SAMPLING";
        public const string QcMeasurement = "QC_MEASUREMENT";
        public const string QcOrder = "QC_ORDER";
        public const string QcOrderAttachment = "QC_ORDER_ATTACHMENT";
        public const string QcOrderPosition = "QC_ORDER_POSITION";
        public const string QcReference = "QC_REFERENCE";
        public const string QcSample = "QC_SAMPLE";
        public const string QcTemplate = "QC_TEMPLATE";
        public const string QcValuation = "QC_VALUATION";
        public const string RawMaterial = "RAW_MATERIAL";
        public const string RepairType = "REPAIR_TYPE";
        public const string Reservation = "RESERVATION";
        /// <summary>
        /// RESOURCE starts four codes after it, and ITEM_ROUTING_RESOURCE, OPERATION_RESOURCE and
        /// WORK_ORDER_OPERATION_RESOURCE end with it.
        /// </summary>
        public const string Resource = "RESOURCE";
        public const string ResourceGroup = "RESOURCE_GROUP";
        public const string ResourceLayerPlan = "RESOURCE_LAYER_PLAN";
        public const string ResourcePlanning = "RESOURCE_PLANNING";
        public const string ResourceType = "RESOURCE_TYPE";
        public const string SalesOrder = "SALES_ORDER";
        /// <summary>
        /// SAP_USER is the leading part of SAP_USER_GROUP.
        /// </summary>
        public const string SapUser = "SAP_USER";
        public const string SapUserGroup = "SAP_USER_GROUP";
        public const string ScrapReason = "SCRAP_REASON";
        /// <summary>
        /// SCRAP_TABLE is the leading part of SCRAP_TABLE_VALUE.
        /// </summary>
        public const string ScrapTable = "SCRAP_TABLE";
        public const string ScrapTableValue = "SCRAP_TABLE_VALUE";
        /// <summary>
        /// BATCH_OR_SERIAL_NUMBER ends with this code, so a suffix test matches both.
        /// </summary>
        public const string SerialNumber = "SERIAL_NUMBER";
        public const string ServiceCall = "SERVICE_CALL";
        public const string Session = "SESSION";
        public const string Shift = "SHIFT";
        public const string StatementCycle = "STATEMENT_CYCLE";
        public const string Surcharge = "SURCHARGE";
        public const string TimeReceipt = "TIME_RECEIPT";
        /// <summary>
        /// TOOL is the leading part of TOOL_COMPONENT.
        /// </summary>
        public const string Tool = "TOOL";
        public const string ToolComponent = "TOOL_COMPONENT";
        public const string TransitTime = "TRANSIT_TIME";
        public const string UdfConfig = "UDF_CONFIG";
        public const string UnitOfMeasure = "UNIT_OF_MEASURE";
        public const string UomConversion = "UOM_CONVERSION";
        public const string UserPermission = "USER_PERMISSION";
        public const string WageType = "WAGE_TYPE";
        /// <summary>
        /// WAREHOUSE starts WAREHOUSE_RULE, which in turn starts WAREHOUSE_RULE_LINE, and
        /// ITEM_WAREHOUSE ends with it.
        /// </summary>
        public const string Warehouse = "WAREHOUSE";
        public const string WarehouseRule = "WAREHOUSE_RULE";
        public const string WarehouseRuleLine = "WAREHOUSE_RULE_LINE";
        public const string WebhookEvent = "WEBHOOK_EVENT";
        public const string WebhookSubscription = "WEBHOOK_SUBSCRIPTION";
        /// <summary>
        /// WORK_ORDER starts the seven codes after it. WORK_ORDER_POSITION also starts
        /// WORK_ORDER_POSITION_PARAMETER, and WORK_ORDER_OPERATION starts
        /// WORK_ORDER_OPERATION_RESOURCE.
        /// </summary>
        public const string WorkOrder = "WORK_ORDER";
        public const string WorkOrderBomLine = "WORK_ORDER_BOM_LINE";
        public const string WorkOrderCalculationSchema = "WORK_ORDER_CALCULATION_SCHEMA";
        public const string WorkOrderOperation = "WORK_ORDER_OPERATION";
        public const string WorkOrderOperationResource = "WORK_ORDER_OPERATION_RESOURCE";
        public const string WorkOrderPosition = "WORK_ORDER_POSITION";
        public const string WorkOrderPositionParameter = "WORK_ORDER_POSITION_PARAMETER";
        public const string WorkOrderStatus = "WORK_ORDER_STATUS";
    }
}
