/*
 * Maps the application's entity types onto one tenant's database through EF Core, on SQL Server or
 * SAP HANA depending on the provider string in BeasDbOptions. OnConfiguring runs for each context
 * instance that arrives unconfigured. It builds that tenant's connection string, selects the
 * provider, and registers the static shared interceptors together with any injected audit and
 * webhook interceptors. OnModelCreating runs a fixed sequence of helpers that declare keys,
 * relationships, yes/no conversions and view mappings. After them come the steps that depend on
 * the provider and on the tenant's custom fields. Because the custom-field step makes the model
 * differ from tenant to tenant, EF Core's default model caching, which keys on the context type
 * alone, is replaced with CustomFieldModelCacheKeyFactory.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;
using BeasBusiness.Models.PostCalculation;
using BeasBusiness.Models.PostCalculation.PostCalculationRun;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Item.ItemParameter;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Item.Currency;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Models.WorkOrder.WorkOrderAllocation;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionReservation;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.WorkOrder.ProjectStatus;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.ProductConfiguration;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Models.Document;
using BeasBusiness.Models.PostingPeriod;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Models.Configurator.ConfiguratorFormula;
using BeasBusiness.Models.Configurator.ConfiguratorFormulaVariable;
using BeasBusiness.Models.Configurator.ConfiguratorVariable;
using BeasBusiness.Models.Configurator.ConfiguratorVariableOrigin;
using BeasBusiness.Models.Configurator.ConfiguratorVariantParameter;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.ExpirationDefinition;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Models.Item.ItemPriceList;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Models.CalculationScript;
using BeasBusiness.Models.DesktopTranslation;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Auth;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.UdfConfig;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Models.UserGridState;
using BeasBusiness.Models.UserState;
using BeasBusiness.Models.GridView;
using BeasBusiness.Models.Menu;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Models.PlanningPoolScenario;
using BeasBusiness.Models.Tool.ToolComponent;
using BeasBusiness.Models.Tool.ToolCostChange;
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Models.TimeTypeGroup;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Models.StationSetup;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.RepairType;
using BeasBusiness.Models.ComplaintOrigin;
using BeasBusiness.Models.ComplaintType;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.Complaint.ComplaintTypeLine;
using BeasBusiness.Models.Complaint.ComplaintOriginLine;
using BeasBusiness.Models.Complaint.ComplaintPersonnelLine;
using BeasBusiness.Models.Complaint.ComplaintAttachment;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Models.Session;
using BeasBusiness.Models.Priority;
using BeasBusiness.Models.Milestone;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.BlanketAgreement;
using BeasBusiness.Models.ItemPreferredVendor;
using BeasBusiness.Models.BpCatalogNumber;
using BeasBusiness.Models.ContactPerson;
using BeasBusiness.Models.Country;
using BeasBusiness.Models.NumberingSeries;
using BeasBusiness.Models.ShippingType;
using BeasBusiness.Models.ErrorLog;
using BeasBusiness.Models.Mcp;
using BeasBusiness.Models.SchemaVersion;
using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.SalesCreditMemo;
using BeasBusiness.Models.Delivery;
using BeasBusiness.Models.SalesReturn;
using BeasBusiness.Models.BatchNumberTransfer;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.PurchaseCreditMemo;
using BeasBusiness.Models.GoodsReceiptPO;
using BeasBusiness.Models.PurchaseReturn;
using BeasBusiness.Models.GoodsIssue;
using BeasBusiness.Models.StockTransfer;
using BeasBusiness.Models.ProductionOrder;
using BeasBusiness.Models.InventoryRevaluation;
using BeasBusiness.Models.InventoryTransactionLog;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Activity;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.ServiceCall;
using BeasBusiness.Models.CustomerEquipmentCard;
using BeasBusiness.Models.SapEmployee;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Models.SapInventoryMovement;
using BeasBusiness.Models.BeasInventoryMovement;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.PurchaseQuotation;
using BeasBusiness.Models.PurchaseRequest;
using BeasBusiness.Models.PurchaseDraft;
using BeasBusiness.Models.SalesPerson;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Models.MaterialRequirementsHeader;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.ApsScenario;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.MrpResource;
using BeasBusiness.Models.MrpWorkOrderLink;
using BeasBusiness.Models.Forecast;
using BeasBusiness.Models.ItemProperty;
using BeasBusiness.Models.ItemPrice;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.BeasSysStation;
using BeasBusiness.Models.ItemAlternative;
using BeasBusiness.Models.ServerTask;
using BeasBusiness.Models.BeasWebSysSetup;
using BeasBusiness.Models.Item.ItemGroup;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using BeasBusiness.Models.LengthUnit;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.InventoryValuation;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.ShipToAddress;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.AttendanceReport;

using Microsoft.EntityFrameworkCore;
using BeasBusiness.Others.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using BeasBusiness.Others.Shared.Hana;
using Sap.EntityFrameworkCore.Hana;
using Sap.EntityFrameworkCore.Hana.Infrastructure.Internal;

namespace BeasBusiness.Data
{
    /// <summary>
    /// One instance is bound to one tenant and one provider for its whole life. Both are fixed when
    /// OnConfiguring runs, so a context must not be reused across tenants. Most entity sets are
    /// internal, so code outside this assembly cannot query them.
    /// </summary>
    public class BeasDbContext : DbContext
    {
        /// <summary>
        /// Supplies the tenant id for two things: the connection string built in OnConfiguring and
        /// the custom-field lookup in ConfigureCustomFieldShadowProperties.
        /// </summary>
        private readonly TenantProvider tenantProvider;
        /// <summary>
        /// Read once in the constructor. Its Provider string is compared exactly against "MSSQL"
        /// and "HANA", so "hana" or "Hana" are not recognized. It also carries the optional HANA
        /// command timeout.
        /// </summary>
        private readonly BeasDbOptions beasDbOptions;
        /// <summary>
        /// Optional. When it is null, OnConfiguring registers no audit interceptor, and saving
        /// through this context writes no audit hook at all.
        /// </summary>
        private readonly AuditInterceptor? auditInterceptor;
        /// <summary>
        /// Optional in the same way as the audit interceptor. It is added only when the container
        /// provides one.
        /// </summary>
        private readonly WebhookEventInterceptor? webhookEventInterceptor;
        /// <summary>
        /// Null means no custom-field shadow properties are added to the model for any tenant.
        /// </summary>
        private readonly CustomFieldModelState? customFieldModelState;
        /// <summary>
        /// Static, so a single instance serves every context, tenant and thread in the process. Any
        /// state it keeps is therefore shared across all of them. It is added only when the
        /// provider is HANA.
        /// </summary>
        private static readonly HanaCommandInterceptor SharedHanaCommandInterceptor = new();
        private static readonly HanaQueryExpressionInterceptor SharedHanaQueryExpressionInterceptor = new();
        private static readonly HanaDecimalScaleInterceptor SharedHanaDecimalScaleInterceptor = new();
        /// <summary>
        /// Also static and shared process-wide. Unlike the three HANA-only interceptors above, it
        /// is registered for every supported provider.
        /// </summary>
        private static readonly BooleanOrderingInterceptor SharedBooleanOrderingInterceptor = new();

        /// <summary>
        /// The last three parameters default to null, so the context can also be built without
        /// audit, webhook or custom-field services. In that case the matching features are simply
        /// skipped instead of failing.
        /// </summary>
        public BeasDbContext(
            DbContextOptions<BeasDbContext> options,
            TenantProvider tenantProvider,
            IOptions<BeasDbOptions> beasDbOptions,
            AuditInterceptor? auditInterceptor = null,
            WebhookEventInterceptor? webhookEventInterceptor = null,
            CustomFieldModelState? customFieldModelState = null)
            : base(options)
        {
            this.tenantProvider = tenantProvider;
            // Unwrapped here once. Later changes to the bound options are not seen by an existing
            // context.
            this.beasDbOptions = beasDbOptions.Value;
            this.auditInterceptor = auditInterceptor;
            this.webhookEventInterceptor = webhookEventInterceptor;
            this.customFieldModelState = customFieldModelState;
        }

        /// <summary>
        /// Internal, so other types in this assembly can read the same tenant id that this context
        /// uses. Here it is the key passed to the custom-field lookup during model building.
        /// </summary>
        internal string GetTenantKeyForModelCache() => tenantProvider.GetTenantId();

        /// <summary>
        /// Each set below exposes one mapped type. Several of them are read-only.
        /// WorkOrderCalculationHeaders, GlAccountWipFlags, WorkOrderPositionsView,
        /// WorkOrderRoutingStatus and SapInventoryMovements are bound to database views in
        /// ConfigureViewMappings, and DbColumns is bound to the system column catalog.
        /// </summary>
        internal DbSet<BeasBusiness.Models.BeasEvent.BeasEventDB> BeasEvents { get; set; }
        internal DbSet<BeasBusiness.Models.BeasProtokoll.BeasProtokollDB> BeasProtokolls { get; set; }
        internal DbSet<ItemDB> Items { get; set; }
        internal DbSet<ItemMaterialDB> ItemMaterials { get; set; }
        internal DbSet<ItemRoutingDB> ItemRoutings { get; set; }
        internal DbSet<ItemVersionDB> ItemVersions { get; set; }
        internal DbSet<ItemVersionStatusDB> ItemVersionStatuses { get; set; }
        internal DbSet<ItemParameterDB> ItemParameters { get; set; }
        internal DbSet<WorkOrderDB> WorkOrders { get; set; }
        internal DbSet<WorkOrderPositionDB> WorkOrdersPositions { get; set; }
        internal DbSet<WorkOrderPositionParameterDB> WorkOrderPositionParameters { get; set; }
        internal DbSet<WorkOrderPositionJournalDB> WorkOrderPositionJournals { get; set; }

        internal DbSet<GlAccountDB> GlAccounts { get; set; }
        internal DbSet<GlAccountWipFlagDB> GlAccountWipFlags { get; set; }
        /// <summary>
        /// WorkOrderStatuses, ProjectStatuses and MaintenanceStatuses are subtypes of one
        /// BeasStatusDB hierarchy. ConfigureWorkOrderRelationships gives each subtype a Type
        /// letter, and queries on each set filter by that letter.
        /// </summary>
        internal DbSet<WorkOrderStatusDB> WorkOrderStatuses { get; set; }
        internal DbSet<ProjectStatusDB> ProjectStatuses { get; set; }
        internal DbSet<PrecalculationDB> Precalculations { get; set; }
        internal DbSet<PrecalculationStructureDB> PrecalculationStructures { get; set; }

        internal DbSet<ShortVariantDB> ShortVariants { get; set; }
        internal DbSet<ProductConfigurationDB> ProductConfigurations { get; set; }
        internal DbSet<MaintenanceStatusDB> MaintenanceStatuses { get; set; }
        internal DbSet<WorkOrderMaterialDB> WorkOrderMaterials { get; set; }
        internal DbSet<PostingPeriodDB> PostingPeriods { get; set; }
        internal DbSet<WorkOrderCalculationSchemaDB> WorkOrderCalculationSchemas { get; set; }
        internal DbSet<WorkOrderCalculationHeaderDB> WorkOrderCalculationHeaders { get; set; }
        internal DbSet<PostCalculationDB> PostCalculations { get; set; }
        internal DbSet<PostCalculationRunDB> PostCalculationRuns { get; set; }
        
        internal DbSet<WorkOrderRoutingDB> WorkOrderRoutings { get; set; }
        internal DbSet<BusinessPlaceDB> BusinessPlaces { get; set; }
        internal DbSet<BeasBusinessPlaceDB> BeasBusinessPlaces { get; set; }
        internal DbSet<ProjectDB> Projects { get; set; }
        internal DbSet<ProjectTaskDB> ProjectTasks { get; set; }
        internal DbSet<BeasBusiness.Models.ShipToAddress.ShipToAddressDB> ShipToAddresses { get; set; }
        internal DbSet<BeasBusiness.Models.MrpOrder.MrpOrderDB> MrpOrders { get; set; }
        internal DbSet<BeasBusiness.Models.PurchaseOrder.PurchaseOrderLineDB> PurchaseOrderLines { get; set; }
        /// <summary>
        /// The SAP and beas unit tables are paired one-to-one through UomCode in
        /// ConfigureUomRelationships. So a unit code is expected to exist in both sets.
        /// </summary>
        internal DbSet<UnitOfMeasureSapDB> UnitsOfMeasure { get; set; }
        internal DbSet<UnitOfMeasureBeasDB> UnitsOfMeasureBeas { get; set; }
        internal DbSet<LengthUnitDB> LengthUnits { get; set; }
        internal DbSet<WeightUnitDB> WeightUnits { get; set; }
        internal DbSet<UomGroupDB> UomGroups { get; set; }
        internal DbSet<UomGroupLineDB> UomGroupLines { get; set; }
        internal DbSet<UomConversionDB> UomConversions { get; set; }
        internal DbSet<RawMaterialDB> RawMaterials { get; set; }
        internal DbSet<OperationTypeDB> OperationTypes { get; set; }
        internal DbSet<CurrencyDB> Currencies { get; set; }
        internal DbSet<BeasBusiness.Models.Operation.OperationDB> Operations { get; set; }
        internal DbSet<BeasBusiness.Models.Operation.OperationDALROREL.OperationTUPADB> OperationTools { get; set; }
        internal DbSet<BeasBusiness.Models.Document.DocumentDB> Documents { get; set; }
        internal DbSet<MaterialGroupDB> MaterialGroups { get; set; }
        internal DbSet<MaterialGroupSurchargeDB> MaterialGroupSurcharges { get; set; }
        internal DbSet<WorkOrderPoolDB> WorkOrderPools { get; set; }
        internal DbSet<WorkOrderPlanningDB> WorkOrderPlannings { get; set; }
        internal DbSet<WorkOrderPlanningLinkDB> WorkOrderPlanningLinks { get; set; }
        internal DbSet<WorkOrderAllocationDB> WorkOrderAllocations { get; set; }
        internal DbSet<WorkOrderConfigVarEntryDB> WorkOrderConfigVarEntries { get; set; }
        internal DbSet<WorkOrderPositionReservationDB> WorkOrderPositionReservations { get; set; }

        internal DbSet<ConfiguratorFormulaDB> ConfiguratorFormulas { get; set; }
        internal DbSet<ConfiguratorFormulaVariableDB> ConfiguratorFormulaVariables { get; set; }
        internal DbSet<ConfiguratorVariableDB> ConfiguratorVariables { get; set; }
        internal DbSet<ConfiguratorVariableOriginDB> ConfiguratorVariableOrigins { get; set; }
        internal DbSet<ConfiguratorVariantParameterDB> ConfiguratorVariantParameters { get; set; }
        internal DbSet<BeasBusiness.Models.PurchaseInvoice.PurchaseInvoiceLineDB> PurchaseInvoiceLines { get; set; }
        internal DbSet<WarehouseDB> Warehouses { get; set; }
        internal DbSet<BeasWarehouseDB> BeasWarehouses { get; set; }
        internal DbSet<BeasWarehouseAreaDB> BeasWarehouseAreas { get; set; }
        internal DbSet<WarehouseRuleDB> WarehouseRules { get; set; }
        internal DbSet<ItemWarehouseDB> ItemWarehouses { get; set; }
        internal DbSet<CalculationSchemaDB> CalculationSchemas { get; set; }
        internal DbSet<ExpirationDefinitionDB> ExpirationDefinitions { get; set; }
        internal DbSet<BatchCalculationDB> BatchCalculations { get; set; }
        internal DbSet<BatchCalculationHeaderDB> BatchCalculationHeaders { get; set; }
        internal DbSet<CalculationPriceDB> CalculationPrices { get; set; }
        internal DbSet<CalculationPriceSchemaDB> CalculationPriceSchemas { get; set; }
        internal DbSet<PriceListDB> PriceLists { get; set; }
        internal DbSet<ItemPriceListDB> ItemPriceLists { get; set; }
        internal DbSet<OverheadCostDB> OverheadCosts { get; set; }
        internal DbSet<CalculationScriptDB> CalculationScripts { get; set; }
        internal DbSet<DesktopTranslationDB> DesktopTranslations { get; set; }
        internal DbSet<ScrapTableDB> ScrapTables { get; set; }
        internal DbSet<ScrapTableValueDB> ScrapTableValues { get; set; }
        internal DbSet<ReservationDB> Reservations { get; set; }

        internal DbSet<OAuthUsersDB> OAuthUsers { get; set; }

        internal DbSet<BeasBusiness.Models.ResourceGroup.ResourceGroupDB> ResourceGroups { get; set; }
        internal DbSet<BeasBusiness.Models.ResourceGroup.ResourceAllocationDB> ResourceAllocations { get; set; }
        internal DbSet<ResourceCalendarDB> ResourceCalendars { get; set; }
        internal DbSet<BeasJournalDB> BeasJournals { get; set; }
        internal DbSet<PostCalcSchemaHeaderDB> PostCalcSchemaHeaders { get; set; }
        internal DbSet<JournalHistoryDB> JournalHistory { get; set; }
        
        internal DbSet<UdfConfigDB> UdfConfigs { get; set; }
        internal DbSet<CustomFieldDB> CustomFields { get; set; }
        /// <summary>
        /// Not an application table: it is bound in ConfigureSchemaInspection to the provider's
        /// column catalog and has no key. Queries return catalog rows, and nothing can be saved
        /// through it.
        /// </summary>
        internal DbSet<DbColumnInfoDB> DbColumns { get; set; }
        internal DbSet<UserFieldDefinitionDB> UserFieldDefinitions { get; set; }
        internal DbSet<UserFieldValidValueDB> UserFieldValidValues { get; set; }

        internal DbSet<WebhookSubscriptionDB> WebhookSubscriptions { get; set; }
        internal DbSet<WebhookEventDB> WebhookEvents { get; set; }
        internal DbSet<WebhookDeliveryDB> WebhookDeliveries { get; set; }
        internal DbSet<UserGridStateDB> UserGridStates { get; set; }
        internal DbSet<GridViewDB> GridViews { get; set; }
        internal DbSet<PlanningPoolScenarioDB> PlanningPoolScenarios { get; set; }
        internal DbSet<PlanningPoolScenarioLineDB> PlanningPoolScenarioLines { get; set; }
        internal DbSet<BeasBusiness.Models.UserHomeConfig.UserHomeConfigDB> UserHomeConfigs { get; set; }
        internal DbSet<UserStateDB> UserStates { get; set; }
        internal DbSet<MenuPresetDB> MenuPresets { get; set; }
        internal DbSet<MenuAssignmentDB> MenuAssignments { get; set; }
        internal DbSet<MenuUserPrefDB> MenuUserPrefs { get; set; }
        internal DbSet<BeasKalenderDB> BeasKalenders { get; set; }
        internal DbSet<BeasBusiness.Models.QcOrder.QcOrderDB> QcOrders { get; set; }
        internal DbSet<BeasBusiness.Models.QcOrder.QcOrderLine.QcOrderLineDB> QcOrderLines { get; set; }
        internal DbSet<BeasBusiness.Models.QcOrder.QcOrderAttachment.QcOrderAttachmentDB> QcOrderAttachments { get; set; }
        internal DbSet<BeasBusiness.Models.InterruptionReason.InterruptionReasonDB> InterruptionReasons { get; set; }
        internal DbSet<BeasBusiness.Models.Interruption.InterruptionDB> Interruptions { get; set; }
        internal DbSet<BeasBusiness.Models.ReasonForScrap.ReasonForScrapDB> ReasonForScraps { get; set; }
        internal DbSet<BeasBusiness.Models.BillOfMaterialHeader.BillOfMaterialHeaderDB> BillOfMaterialHeaders { get; set; }
        internal DbSet<BeasBusiness.Models.RoutingHeader.RoutingHeaderDB> RoutingHeaders { get; set; }
        internal DbSet<BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingTUPADB> ItemRoutingTools { get; set; }
        internal DbSet<BeasBusiness.Models.Tool.ToolDB> Tools { get; set; }
        internal DbSet<BeasBusiness.Models.Tool.ToolComponent.ToolComponentDB> ToolComponents { get; set; }
        internal DbSet<BeasBusiness.Models.Tool.ToolCostChange.ToolCostChangeDB> ToolCostChanges { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.ResourceDB> Resources { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.ResourceConsumableDB> ResourceConsumables { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.ResourceCostRate.ResourceCostRateDB> ResourceCostRates { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.ResourceCostRate.ResourceCostRateHeadDB> ResourceCostRateHeads { get; set; }
        internal DbSet<BeasBusiness.Models.TimeOperator.TimeOperatorDB> TimeOperators { get; set; }
        internal DbSet<BeasBusiness.Models.TimeType.TimeTypeDB> TimeTypes { get; set; }
        internal DbSet<BeasBusiness.Models.TimeTypeGroup.TimeTypeGroupDB> TimeTypeGroups { get; set; }
        internal DbSet<BeasBusiness.Models.ProductionType.ProductionTypeDB> ProductionTypes { get; set; }
        internal DbSet<BeasBusiness.Models.StatementCycle.StatementCycleDB> StatementCycles { get; set; }
        internal DbSet<BeasBusiness.Models.StationSetup.StationSetupDB> StationSetups { get; set; }
        internal DbSet<BeasBusiness.Models.GoodsReceipt.GoodsReceiptDB> GoodsReceipts { get; set; }
        internal DbSet<BeasBusiness.Models.GoodsReceipt.GoodsReceiptLineDB> GoodsReceiptLines { get; set; }
        internal DbSet<BeasBusiness.Models.QcTemplate.QcTemplateDB> QcTemplates { get; set; }
        internal DbSet<BeasBusiness.Models.QcGroup.QcGroupDB> QcGroups { get; set; }
        internal DbSet<BeasBusiness.Models.QcBlockageReason.QcBlockageReasonDB> QcBlockageReasons { get; set; }
        internal DbSet<BeasBusiness.Models.RepairType.RepairTypeDB> RepairTypes { get; set; }
        internal DbSet<BeasBusiness.Models.ComplaintOrigin.ComplaintOriginDB> ComplaintOrigins { get; set; }
        internal DbSet<BeasBusiness.Models.ComplaintType.ComplaintTypeDB> ComplaintTypes { get; set; }
        internal DbSet<BeasBusiness.Models.Complaint.ComplaintDB> Complaints { get; set; }
        internal DbSet<BeasBusiness.Models.Complaint.ComplaintTypeLine.ComplaintTypeLineDB> ComplaintTypeLines { get; set; }
        internal DbSet<BeasBusiness.Models.Complaint.ComplaintOriginLine.ComplaintOriginLineDB> ComplaintOriginLines { get; set; }
        internal DbSet<BeasBusiness.Models.Complaint.ComplaintPersonnelLine.ComplaintPersonnelLineDB> ComplaintPersonnelLines { get; set; }
        internal DbSet<BeasBusiness.Models.Complaint.ComplaintAttachment.ComplaintAttachmentDB> ComplaintAttachments { get; set; }
        internal DbSet<BeasBusiness.Models.QcOrder.QcOrderMeasurement.QcOrderMeasurementDB> QcOrderMeasurements { get; set; }
        internal DbSet<BeasBusiness.Models.ProductionTime.ProductionTimeDB> ProductionTimes { get; set; }
        internal DbSet<BeasBusiness.Models.TimeReceipt.TimeReceiptScrapDB> TimeReceiptScraps { get; set; }
        internal DbSet<BeasBusiness.Models.QcValuation.QcValuationDB> QcValuations { get; set; }
        internal DbSet<BeasBusiness.Models.QcInspectionPlan.QcInspectionPlanDB> QcInspectionPlans { get; set; }
        internal DbSet<BeasBusiness.Models.QcInspectionPlan.QcInspectionPlanParallelPlanDB> QcInspectionPlanParallelPlans { get; set; }
        internal DbSet<BeasBusiness.Models.QcInspectionPlan.QcInspectionPlanAttachmentDB> QcInspectionPlanAttachments { get; set; }
        internal DbSet<BeasBusiness.Models.QcInspectionPlan.QcInspectionPlanPositionDB> QcInspectionPlanPositions { get; set; }
        internal DbSet<BeasBusiness.Models.QcInspectionPlan.QcInspectionPlanSamplingDB> QcInspectionPlanSamplings { get; set; }
        internal DbSet<BeasBusiness.Models.QcReference.QcReferenceDB> QcReferences { get; set; }
        internal DbSet<BeasBusiness.Models.QcExpiringBatch.QcOriginBatchDb> QcOriginBatches { get; set; }
        internal DbSet<SessionDB> Sessions { get; set; }
        internal DbSet<PriorityDB> Priorities { get; set; }
        internal DbSet<MilestoneDB> Milestones { get; set; }
        internal DbSet<ManufacturerDB> Manufacturers { get; set; }
        internal DbSet<PageViewDB> AnalyticsPageViews { get; set; }
        internal DbSet<ApiCallDB> AnalyticsApiCalls { get; set; }
        internal DbSet<DailyAnalyticsDB> AnalyticsDaily { get; set; }
        internal DbSet<AnalyticsSyncDB> AnalyticsSyncs { get; set; }
        internal DbSet<BusinessPartnerDB> BusinessPartners { get; set; }
        internal DbSet<BlanketAgreementDB> BlanketAgreements { get; set; }
        internal DbSet<BlanketAgreementLineDB> BlanketAgreementLines { get; set; }
        internal DbSet<ItemPreferredVendorDB> ItemPreferredVendors { get; set; }
        internal DbSet<BpCatalogNumberDB> BpCatalogNumbers { get; set; }
        internal DbSet<ContactPersonDB> ContactPersons { get; set; }
        internal DbSet<CountryDB> Countries { get; set; }
        internal DbSet<NumberingSeriesDB> NumberingSeries { get; set; }
        internal DbSet<ShippingTypeDB> ShippingTypes { get; set; }
        internal DbSet<CardGroupDB> CardGroups { get; set; }
        internal DbSet<ErrorLogDB> ErrorLogs { get; set; }
        internal DbSet<McpCallLogDB> McpCallLogs { get; set; }
        internal DbSet<SchemaVersionDB> SchemaVersions { get; set; }
        /// <summary>
        /// The only public set in the context, so code outside the assembly can query
        /// LegacyApiConnections directly. Its Id is generated by the database on insert, as
        /// configured in ConfigureManualKeys.
        /// </summary>
        public DbSet<LegacyApiConnectionDB> LegacyApiConnections { get; set; }
        internal DbSet<SalesOrderDB> SalesOrders { get; set; }
        internal DbSet<SalesOrderLineDB> SalesOrderLines { get; set; }
        internal DbSet<BeasBusiness.Models.SalesOrder.SalesQuotationLineDB> SalesQuotationLines { get; set; }
        /// <summary>
        /// Reads from the BEASV_WORKORDER_ROUTING view. It has a key, so its rows can be tracked
        /// and joined to positions through RoutingStatuses. Because it has no table mapping, EF
        /// Core cannot save changes to it.
        /// </summary>
        internal DbSet<WorkOrderRoutingStatusDB> WorkOrderRoutingStatus { get; set; }
        internal DbSet<InvoiceDB> Invoices { get; set; }
        internal DbSet<InvoiceLineDB> InvoiceLines { get; set; }
        internal DbSet<SalesCreditMemoDB> SalesCreditMemos { get; set; }
        internal DbSet<SalesCreditMemoLineDB> SalesCreditMemoLines { get; set; }
        internal DbSet<BeasBusiness.Models.Delivery.DeliveryDB> Deliveries { get; set; }
        internal DbSet<BeasBusiness.Models.Delivery.DeliveryLineDB> DeliveryLines { get; set; }
        internal DbSet<SalesReturnDB> SalesReturns { get; set; }
        internal DbSet<SalesReturnLineDB> SalesReturnLines { get; set; }
        internal DbSet<InventoryPostingDB> InventoryPostings { get; set; }
        internal DbSet<BatchNumberTransferDB> BatchNumberTransfers { get; set; }
        internal DbSet<PurchaseInvoiceDB> PurchaseInvoices { get; set; }
        internal DbSet<PurchaseCreditMemoDB> PurchaseCreditMemos { get; set; }
        internal DbSet<GoodsReceiptPODB> GoodsReceiptPOs { get; set; }
        internal DbSet<GoodsReceiptPOLineDB> GoodsReceiptPOLines { get; set; }
        internal DbSet<PurchaseReturnDB> PurchaseReturns { get; set; }
        internal DbSet<PurchaseReturnLineDB> PurchaseReturnLines { get; set; }
        internal DbSet<WarehouseRuleLineDB> WarehouseRuleLines { get; set; }
        internal DbSet<GoodsIssueDB> GoodsIssues { get; set; }
        internal DbSet<GoodsIssueLineDB> GoodsIssueLines { get; set; }
        internal DbSet<StockTransferDB> StockTransfers { get; set; }
        internal DbSet<StockTransferLineDB> StockTransferLines { get; set; }
        internal DbSet<ProductionOrderDB> ProductionOrders { get; set; }
        internal DbSet<InventoryRevaluationDB> InventoryRevaluations { get; set; }
        internal DbSet<InventoryTransactionLogDB> InventoryTransactionLogs { get; set; }
        internal DbSet<InventoryTransactionLogLineDB> InventoryTransactionLogLines { get; set; }
        internal DbSet<BatchNumberDB> BatchNumbers { get; set; }
        internal DbSet<BatchNumberWarehouseDB> BatchNumberWarehouses { get; set; }
        internal DbSet<BatchNumberBinDB> BatchNumberBins { get; set; }
        internal DbSet<BeasBusiness.Models.Activity.ActivityDB> Activities { get; set; }
        internal DbSet<BeasBusiness.Models.Activity.ActivityTypeDB> ActivityTypes { get; set; }
        internal DbSet<BeasBusiness.Models.SerialNumber.SerialNumberDB> SerialNumbers { get; set; }
        internal DbSet<BeasBusiness.Models.ServiceCall.ServiceCallDB> ServiceCalls { get; set; }
        internal DbSet<BeasBusiness.Models.ServiceCall.ServiceCallStatusDB> ServiceCallStatuses { get; set; }
        internal DbSet<BeasBusiness.Models.CustomerEquipmentCard.CustomerEquipmentCardDB> CustomerEquipmentCards { get; set; }
        internal DbSet<SerialNumberWarehouseDB> SerialNumberWarehouses { get; set; }
        internal DbSet<SerialNumberBinDB> SerialNumberBins { get; set; }
        internal DbSet<SapEmployeeDB> SapEmployees { get; set; }
        internal DbSet<SapUserDB> SapUsers { get; set; }
        internal DbSet<SapUserGroupDB> SapUserGroups { get; set; }
        internal DbSet<SapUserGroupMembershipDB> SapUserGroupMemberships { get; set; }
        internal DbSet<PermissionDB> Permissions { get; set; }
        internal DbSet<GroupPermissionDB> GroupPermissions { get; set; }
        internal DbSet<UserPermissionDB> UserPermissions { get; set; }
        internal DbSet<CompanyInfoDB> CompanyInfo { get; set; }
        internal DbSet<CompanyVersionDB> CompanyVersions { get; set; }
        internal DbSet<SapInventoryMovementDB> SapInventoryMovements { get; set; }
        internal DbSet<BeasInventoryMovementDB> BeasInventoryMovements { get; set; }
        internal DbSet<PurchaseOrderDB> PurchaseOrders { get; set; }
        internal DbSet<TransferRequestDB> TransferRequests { get; set; }
        internal DbSet<TransferRequestLineDB> TransferRequestLines { get; set; }
        internal DbSet<PurchaseQuotationDB> PurchaseQuotations { get; set; }
        internal DbSet<PurchaseQuotationLineDB> PurchaseQuotationLines { get; set; }
        internal DbSet<PurchaseRequestDB> PurchaseRequests { get; set; }
        internal DbSet<PurchaseRequestLineDB> PurchaseRequestLines { get; set; }
        internal DbSet<PurchaseDraftDB> PurchaseDrafts { get; set; }
        internal DbSet<PurchaseDraftLineDB> PurchaseDraftLines { get; set; }
        internal DbSet<SalesPersonDB> SalesPersons { get; set; }
        internal DbSet<WorkOrderTimeReceiptDB> WorkOrderTimeReceipts { get; set; }
        internal DbSet<MaterialRequirementsHeaderDB> MaterialRequirementsHeaders { get; set; }
        internal DbSet<MaterialRequirementsLineDB> MaterialRequirementsLines { get; set; }
        internal DbSet<MrpScenarioDB> MrpScenarios { get; set; }
        internal DbSet<ApsScenarioDB> ApsScenarios { get; set; }
        internal DbSet<MrpDetailDB> MrpDetails { get; set; }
        internal DbSet<MrpResultDB> MrpResults { get; set; }
        internal DbSet<MrpResourceDB> MrpResources { get; set; }
        internal DbSet<MrpWorkOrderLinkDB> MrpWorkOrderLinks { get; set; }
        internal DbSet<ForecastDB> Forecasts { get; set; }
        internal DbSet<ItemPropertyDB> ItemProperties { get; set; }
        internal DbSet<ItemSpecialPriceDB> ItemSpecialPrices { get; set; }
        internal DbSet<ItemSpecialPricePeriodDB> ItemSpecialPricePeriods { get; set; }
        internal DbSet<ItemSpecialPriceQuantityDB> ItemSpecialPriceQuantities { get; set; }
        internal DbSet<ItemAlternativeDB> ItemAlternatives { get; set; }
        internal DbSet<BeasSysSetupDB> BeasSysSetup { get; set; }
        internal DbSet<BeasSysStationDB> BeasSysStations { get; set; }
        internal DbSet<ServerTaskDB> ServerTasks { get; set; }
        internal DbSet<BeasWebSysSetupDB> BeasWebSysSetup { get; set; }
        internal DbSet<ItemGroupDB> ItemGroups { get; set; }
        /// <summary>
        /// Keyless and bound to the BEASV_WORKORDER_POS view. Results are never tracked, so they
        /// can be read but not updated or deleted through this set.
        /// </summary>
        internal DbSet<WorkOrderPositionViewDB> WorkOrderPositionsView { get; set; }
        internal DbSet<BatchInWarehouseDB> BatchesInWarehouse { get; set; }
        internal DbSet<SerialInWarehouseDB> SerialsInWarehouse { get; set; }
        internal DbSet<BinLocationDB> BinLocations { get; set; }
        internal DbSet<BeasBinLocationDB> BeasBinLocations { get; set; }
        internal DbSet<BinLocationItemDB> BinLocationItems { get; set; }
        internal DbSet<BeasBinLocationItemDB> BeasBinLocationItems { get; set; }
        internal DbSet<BeasBinJournalDB> BeasBinJournal { get; set; }
        internal DbSet<StockTransferBinAllocationDB> StockTransferBinAllocations { get; set; }
        internal DbSet<InventoryJournalDB> InventoryJournal { get; set; }
        internal DbSet<InventoryValuationLineDB> InventoryValuationLines { get; set; }
        internal DbSet<InventoryValuationLayerDB> InventoryValuationLayers { get; set; }
        internal DbSet<PersonnelDB> Personnel { get; set; }
        internal DbSet<PersonnelEditRightDB> PersonnelEditRights { get; set; }
        internal DbSet<PersonnelAccountPlanDB> PersonnelAccountPlans { get; set; }
        internal DbSet<BeasUserDB> BeasUsers { get; set; }
        internal DbSet<BeasWebProgramDB> BeasWebPrograms { get; set; }
        internal DbSet<BeasMenuGroupDB> BeasMenuGroups { get; set; }
        internal DbSet<BeasMenuEntryDB> BeasMenuEntries { get; set; }
        internal DbSet<BeasMenuPersDB> BeasMenuPers { get; set; }
        internal DbSet<AttendanceStampDB> AttendanceStamps { get; set; }
        internal DbSet<PresenceTypeDB> PresenceTypes { get; set; }
        internal DbSet<BeasBusiness.Models.WageType.WageTypeDB> WageTypes { get; set; }
        internal DbSet<BeasBusiness.Models.PersonnelGroup.PersonnelGroupDB> PersonnelGroups { get; set; }
        internal DbSet<BeasBusiness.Models.CostCarrier.CostCarrierDB> CostCarriers { get; set; }
        internal DbSet<BeasBusiness.Models.AbsenceType.AbsenceTypeDB> AbsenceTypes { get; set; }
        internal DbSet<BeasBusiness.Models.AbsenceTime.AbsenceTimeDB> AbsenceTimes { get; set; }
        internal DbSet<BeasBusiness.Models.PeriodRule.PeriodRuleDB> PeriodRules { get; set; }
        internal DbSet<PersonnelRuleWorkingTimeDB> PersonnelRuleWorkingTimes { get; set; }
        internal DbSet<PersonnelSpecialShiftDB> PersonnelSpecialShifts { get; set; }
        internal DbSet<BeasBusiness.Models.MonthlyFigures.MonthlyFiguresDB> MonthlyFigures { get; set; }
        internal DbSet<BeasBusiness.Models.PersonnelWageType.PersonnelWageTypeDB> PersonnelWageTypes { get; set; }
        internal DbSet<BeasBusiness.Models.ShiftDefinition.ShiftDefinitionDB> ShiftDefinitions { get; set; }
        internal DbSet<ShiftWorkHourDB> ShiftWorkHours { get; set; }
        internal DbSet<DayTemplateDB> DayTemplates { get; set; }
        internal DbSet<AttendanceReportDB> AttendanceReports { get; set; }
        internal DbSet<AttendanceReportLineDB> AttendanceReportLines { get; set; }
        internal DbSet<AttendanceTimeDB> AttendanceTimes { get; set; }
        internal DbSet<PersonnelDayTimeDB> PersonnelDayTimes { get; set; }
        /// <summary>
        /// Audit log Ids are never generated by the database (see ConfigureManualKeys). The code
        /// that writes audit rows must assign each Id itself.
        /// </summary>
        internal DbSet<BeasBusiness.Models.Audit.AuditLogDB> AuditLogs { get; set; }
        internal DbSet<BeasBusiness.Models.Audit.AuditConfigDB> AuditConfigs { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.ResourceDowntime.ResourceDowntimeDB> ResourceDowntimes { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.MaintenanceObject.MaintenanceObjectDB> MaintenanceObjects { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.MaintenanceOrder.MaintenanceOrderDB> MaintenanceOrders { get; set; }
        internal DbSet<BeasBusiness.Models.Maintenance.MaintenancePlan.MaintenancePlanDB> MaintenancePlans { get; set; }
        internal DbSet<BeasBusiness.Models.Maintenance.MaintenanceComponent.MaintenanceComponentDB> MaintenanceComponents { get; set; }
        internal DbSet<BeasBusiness.Models.Maintenance.MaintenanceHistory.MaintenanceHistoryDB> MaintenanceHistories { get; set; }
        internal DbSet<BeasBusiness.Models.ChangeLog.ChangeLogDB> ChangeLogs { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.ResourcePlanning.ResourcePlanningDB> ResourcePlannings { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.ResourceType.ResourceTypeDB> ResourceTypes { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.FactoryCalendar.FactoryCalendarDB> FactoryCalendars { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.LayerPlan.ResourceLayerPlanDB> ResourceLayerPlans { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.LayerPlan.ResourceLayerPlanPosDB> ResourceLayerPlanPositions { get; set; }
        internal DbSet<BeasBusiness.Models.Location.LocationDB> Locations { get; set; }
        internal DbSet<BeasBusiness.Models.Language.LanguageDB> Languages { get; set; }
        internal DbSet<BeasBusiness.Models.CostCenter.CostCenterDB> CostCenters { get; set; }
        internal DbSet<BeasBusiness.Models.AccessGroup.AccessGroupDB> AccessGroups { get; set; }
        internal DbSet<BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp.WorkOrderTimeStampDB> WorkOrderTimeStamps { get; set; }
        internal DbSet<WorkOrderRoutingTUPADB> WorkOrderRoutingTools { get; set; }
        internal DbSet<BeasBusiness.Models.Resource.TransitTime.TransitTimeDB> TransitTimes { get; set; }

        /// <summary>
        /// The order of the steps matters. Later HasColumnName calls override earlier ones for the
        /// same property, so the HANA column names win over any default. The custom-field step runs
        /// after every Entity call, so that types that have no entity set here are already in the
        /// model when it checks for them. Examples are BeasStatusDB and ItemOperationDB.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Calls the base DbContext implementation first, before any of this context's own
            // configuration.
            base.OnModelCreating(modelBuilder);

            // Key generation rules go first, so the relationship steps that follow build on keys
            // whose value-generation behavior is already fixed.
            ConfigureManualKeys(modelBuilder);
            ConfigureUomRelationships(modelBuilder);
            ConfigureItemRelationships(modelBuilder);
            ConfigureReservationRelationships(modelBuilder);
            ConfigureOperationRelationships(modelBuilder);
            ConfigureDalrorelRelationships(modelBuilder);
            ConfigurePersonnelRelationships(modelBuilder);
            // Declares one-to-one pairs that have no navigations, linking entities through non-key
            // columns. They must exist before queries that join these types are translated.
            ConfigureSharedTables(modelBuilder);
            ConfigureValueConversions(modelBuilder);
            ConfigureViewMappings(modelBuilder);
            ConfigureWorkOrderRelationships(modelBuilder);
            ConfigureBatchCalculationRelationships(modelBuilder);
            ConfigurePostCalculationRelationships(modelBuilder);
            // The flag is stored as an integer. Writing sends 1 only when the flag is true, and 0
            // otherwise. Reading treats only 1 as true. For example, a stored 2 reads as false,
            // and saving it again writes 0.
            modelBuilder.Entity<BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp.WorkOrderTimeStampDB>()
                .Property(x => x.TakeoverFlag)
                .HasColumnName("TAKEOVER")
                .HasConversion(
                    v => v == true ? 1 : 0,
                    v => v == 1);
            // The column holds a single character. Writing produces "Y" or "N". Reading accepts
            // only an exact "Y", so "y" or "Y " with a trailing blank reads as false. This differs
            // from the trimmed J/N flags in ConfigureValueConversions.
            modelBuilder.Entity<BeasBusiness.Models.Account.GlAccountDB>()
                .Property(x => x.Postable)
                .HasColumnName("Postable")
                .HasMaxLength(1)
                .HasConversion(
                    v => v == true ? "Y" : "N",
                    v => v == "Y");
            // Writing uses the same "Y"/"N" scheme as Postable. Reading is delegated to
            // GlAccountWipFlag.IsSet, so the spellings accepted as set are decided there, not
            // here.
            modelBuilder.Entity<BeasBusiness.Models.Account.GlAccountDB>()
                .Property(x => x.IsWipAccount)
                .HasColumnName("U_beas_wip")
                .HasMaxLength(1)
                .HasConversion(
                    v => v == true ? "Y" : "N",
                    v => GlAccountWipFlag.IsSet(v));
            // Does nothing unless the provider is HANA. It must run after the relationship steps
            // so that its column names replace the default names for the same properties.
            ConfigureHanaColumnMappings(modelBuilder);
            // Must come after every step that calls Entity. It only adds columns to types that are
            // already in the model, so a type that entered later would be skipped.
            ConfigureCustomFieldShadowProperties(modelBuilder);
            // The DbColumnInfoDB mapping depends on the provider, so this context must not be
            // built for one provider and used against the other.
            ConfigureSchemaInspection(modelBuilder);
        }

        /// <summary>
        /// Keyless view over the provider's system catalog of columns:
        /// SYS.TABLE_COLUMNS on HANA, INFORMATION_SCHEMA.COLUMNS otherwise.
        /// </summary>
        private void ConfigureSchemaInspection(ModelBuilder modelBuilder)
        {
            // The mapping is decided while the model is built. If the provider were changed
            // between model creation and use, queries would name the wrong catalog.
            modelBuilder.Entity<DbColumnInfoDB>(entity =>
            {
                // Catalog rows have no primary key in this model. The set can only be queried, and
                // results are never tracked.
                entity.HasNoKey();

                // Only the exact string "HANA" selects the HANA catalog. Every other value,
                // including "MSSQL", falls through to INFORMATION_SCHEMA.
                if (beasDbOptions.Provider == "HANA")
                {
                    entity.ToView("TABLE_COLUMNS", "SYS");
                    entity.Property(e => e.SchemaName).HasColumnName("SCHEMA_NAME");
                    entity.Property(e => e.TableName).HasColumnName("TABLE_NAME");
                    entity.Property(e => e.ColumnName).HasColumnName("COLUMN_NAME");
                    entity.Property(e => e.DataType).HasColumnName("DATA_TYPE_NAME");
                    entity.Property(e => e.MaxLength).HasColumnName("LENGTH");
                    entity.Property(e => e.IsNullable).HasColumnName("IS_NULLABLE");
                }
                else
                {
                    // On SQL Server, CHARACTER_MAXIMUM_LENGTH is -1 for (max) types and null for
                    // non-character columns. So MaxLength must be able to hold both.
                    entity.ToView("COLUMNS", "INFORMATION_SCHEMA");
                    entity.Property(e => e.SchemaName).HasColumnName("TABLE_SCHEMA");
                    entity.Property(e => e.TableName).HasColumnName("TABLE_NAME");
                    entity.Property(e => e.ColumnName).HasColumnName("COLUMN_NAME");
                    entity.Property(e => e.DataType).HasColumnName("DATA_TYPE");
                    entity.Property(e => e.MaxLength).HasColumnName("CHARACTER_MAXIMUM_LENGTH");
                    entity.Property(e => e.IsNullable).HasColumnName("IS_NULLABLE");
                }
            });
        }

        /// <summary>
        /// Registers a shadow property per tenant custom field column on entity types known to the model.
        /// </summary>
        private void ConfigureCustomFieldShadowProperties(ModelBuilder modelBuilder)
        {
            // With no custom-field service, the tenant's model is the plain static model, and no
            // shadow columns are added.
            if (customFieldModelState is null) return;

            // The lookup is keyed by the same tenant id that the connection string uses. So a
            // context sees the custom columns of the tenant whose database it opens.
            foreach (var (clrType, columns) in customFieldModelState.GetTenantShadowColumns(GetTenantKeyForModelCache()))
            {
                // Entity(clrType) would add an unknown type to the model as a new entity. Skipping
                // such types keeps a custom field registered for an unmapped type from creating a
                // table mapping of its own.
                if (modelBuilder.Model.FindEntityType(clrType) is null) continue;

                foreach (var col in columns)
                {
                    // The shadow property has no CLR member. It can be read and written only by
                    // its PropertyName, for example through EF.Property in queries or
                    // Entry(entity).Property(name). Its column name can differ from that property
                    // name.
                    modelBuilder.Entity(clrType).Property(col.ClrType, col.PropertyName).HasColumnName(col.ColumnName);
                }
            }
        }

        private static void ConfigureSharedTables(ModelBuilder modelBuilder)
        {
            // Interruption is the dependent. Its composite foreign key pairs by position: AplatzId
            // with ResourceCode, and IntNr with InternalNumber. Those two principal columns become
            // an alternate key, so each pair must be unique and cannot be changed on a tracked
            // downtime.
            modelBuilder.Entity<BeasBusiness.Models.Interruption.InterruptionDB>()
                .HasOne<BeasBusiness.Models.Resource.ResourceDowntime.ResourceDowntimeDB>()
                .WithOne()
                .HasForeignKey<BeasBusiness.Models.Interruption.InterruptionDB>(i => new { i.AplatzId, i.IntNr })
                .HasPrincipalKey<BeasBusiness.Models.Resource.ResourceDowntime.ResourceDowntimeDB>(rd => new { rd.ResourceCode, rd.InternalNumber });

            // Also one-to-one with no navigation on either side. A time stamp's BookingId must
            // match a receipt's ReceiptId. Because the link is one-to-one, the change tracker
            // allows only one time stamp per receipt.
            modelBuilder.Entity<BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp.WorkOrderTimeStampDB>()
                .HasOne<BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt.WorkOrderTimeReceiptDB>()
                .WithOne()
                .HasForeignKey<BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp.WorkOrderTimeStampDB>(s => s.BookingId)
                .HasPrincipalKey<BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt.WorkOrderTimeReceiptDB>(r => r.ReceiptId);

            // Links a calendar entry to a factory calendar day by DateId, one-to-one, with
            // BeasKalenderDB as the dependent side.
            modelBuilder.Entity<BeasBusiness.Models.BeasKalender.BeasKalenderDB>()
                .HasOne<BeasBusiness.Models.Resource.FactoryCalendar.FactoryCalendarDB>()
                .WithOne()
                .HasForeignKey<BeasBusiness.Models.BeasKalender.BeasKalenderDB>(b => b.DateId)
                .HasPrincipalKey<BeasBusiness.Models.Resource.FactoryCalendar.FactoryCalendarDB>(f => f.DateId);
        }

        private static void ConfigureUomRelationships(ModelBuilder modelBuilder)
        {
            // UomCode becomes an alternate key. It must be unique, and EF Core rejects changes to
            // it on a tracked unit. It also serves as this type's foreign key in the next
            // relationship.
            modelBuilder.Entity<UnitOfMeasureSapDB>()
                .HasAlternateKey(u => u.UomCode);

            // The SAP unit is the dependent here, even though its UomCode is itself a key.
            // Assigning UnitOfMeasureBeas makes relationship fixup copy the beas unit's UomCode
            // into the SAP unit's UomCode.
            modelBuilder.Entity<UnitOfMeasureSapDB>()
                .HasOne(o => o.UnitOfMeasureBeas)
                .WithOne(o => o.UnitOfMeasureSap)
                .HasForeignKey<UnitOfMeasureSapDB>(b => b.UomCode)
                .HasPrincipalKey<UnitOfMeasureBeasDB>(o => o.UomCode);

            // This foreign key targets the principal's primary key because no principal key is
            // named. The Groups collection lists every group line that uses the unit.
            modelBuilder.Entity<UomGroupLineDB>()
                .HasOne(o => o.UnitOfMeasure)
                .WithMany(o => o.Groups)
                .HasForeignKey(o => o.UomEntry);

            // Only the source unit of a conversion is linked here. It is matched by code, not by
            // entry number, and the unit has no collection of conversions.
            modelBuilder.Entity<UomConversionDB>()
                .HasOne(o => o.FromUom)
                .WithMany()
                .HasForeignKey(o => o.FromUomCode)
                .HasPrincipalKey(o => o.UomCode);
        }

        private static void ConfigureItemRelationships(ModelBuilder modelBuilder)
        {
            // One-to-one from item to version on two columns. For example, an item with ItemCode
            // "A" and IVersionCode "2" joins the version row whose ItemCode is "A" and Version is
            // "2". Because ItemCode is part of this foreign key, assigning IVersion makes fixup
            // write the version's ItemCode into the item's own ItemCode.
            modelBuilder.Entity<ItemDB>()
                .HasOne(d => d.IVersion)
                .WithOne(p => p.Item)
                .HasForeignKey<ItemDB>(d => new { d.ItemCode, d.IVersionCode })
                .HasPrincipalKey<ItemVersionDB>(p => new { p.ItemCode, p.Version });

            // The inventory unit matches on the unit code. The counting unit just below matches on
            // the numeric UomEntry instead, so the two links use different principal keys.
            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.InventoryUoM)
                .WithMany()
                .HasForeignKey(i => i.InventoryUoMCode)
                .HasPrincipalKey(u => u.UomCode);

            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.CountingUoMRef)
                .WithMany()
                .HasForeignKey(i => i.CountingUoMEntry)
                .HasPrincipalKey(u => u.UomEntry);

            // The weight and dimension unit links name no principal key, so they target each unit
            // type's primary key. None of them calls IsRequired, so whether each link is required
            // follows whether its foreign key property can be null.
            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.InventoryWeight1Unit)
                .WithMany()
                .HasForeignKey(i => i.InventoryWeight1UnitId);
            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.InventoryWeight2Unit)
                .WithMany()
                .HasForeignKey(i => i.InventoryWeight2UnitId);

            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.PurchaseLengthUnit)
                .WithMany()
                .HasForeignKey(i => i.PurchaseLengthUnitId);
            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.PurchaseWidthUnit)
                .WithMany()
                .HasForeignKey(i => i.PurchaseWidthUnitId);
            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.PurchaseHeightUnit)
                .WithMany()
                .HasForeignKey(i => i.PurchaseHeightUnitId);

            // Declared explicitly because the item link below targets Code rather than the rule's
            // primary key. Code must be unique and must not change on a tracked rule.
            modelBuilder.Entity<BeasBusiness.Models.Warehouse.WarehouseRule.WarehouseRuleDB>()
                .HasAlternateKey(w => w.Code);

            // An item refers to its warehouse rule by the rule's Code. Many items can share one
            // rule, and the rule has no collection back to them.
            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.WareHouseRule)
                .WithMany()
                .HasForeignKey(i => i.WareHouseRuleCode)
                .HasPrincipalKey(w => w.Code);

            modelBuilder.Entity<BeasBusiness.Models.Item.ItemMaterial.ItemMaterialDB>()
                .HasOne(i => i.InputUnit)
                .WithMany()
                .HasForeignKey(i => i.InputUnitCode)
                .HasPrincipalKey(u => u.UomCode);

            // Optional two-column link from a bill-of-material line to the version of its
            // component. MaterialCode pairs with ItemCode, and Version with Version. A line whose
            // pair matches no version row still loads, with MaterialVersion left null.
            modelBuilder.Entity<BeasBusiness.Models.Item.ItemMaterial.ItemMaterialDB>()
                .HasOne(i => i.MaterialVersion)
                .WithMany()
                .HasForeignKey(i => new { i.MaterialCode, i.Version })
                .HasPrincipalKey(v => new { v.ItemCode, v.Version })
                .IsRequired(false);

            // Many material lines point to one header through the shared ItemCode, so the header's
            // ItemCode becomes an alternate key. Two headers with the same ItemCode would break
            // this link.
            modelBuilder.Entity<BeasBusiness.Models.Item.ItemMaterial.ItemMaterialDB>()
                .HasOne(i => i.BomHeader)
                .WithMany()
                .HasForeignKey(i => i.ItemCode)
                .HasPrincipalKey(h => h.ItemCode)
                .IsRequired(false);

            // The warehouse is matched by the warehouse's primary key using WhsCode. No IsRequired
            // call appears, so whether it is required follows whether WhsCode can be null.
            modelBuilder.Entity<ItemWarehouseDB>()
                .HasOne(iw => iw.Warehouse)
                .WithMany()
                .HasForeignKey(iw => iw.WhsCode);
        }

        private static void ConfigureReservationRelationships(ModelBuilder modelBuilder)
        {
            // Optional, so including Item uses an outer join. A reservation whose item code
            // matches no item still loads, with Item left null.
            modelBuilder.Entity<ReservationDB>()
                .HasOne(r => r.Item)
                .WithMany()
                .HasForeignKey(r => r.ItemCode)
                .IsRequired(false);
        }

        private static void ConfigureOperationRelationships(ModelBuilder modelBuilder)
        {
            // The operation's ResourceId holds a resource Code, not a resource primary key.
            // Operations with no matching resource still load.
            modelBuilder.Entity<BeasBusiness.Models.Operation.OperationDB>()
                .HasOne(o => o.Resource)
                .WithMany()
                .HasForeignKey(o => o.ResourceId)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);

            // The foreign key property is named OperationType, and the navigation is
            // OperationTypeEntity. A code with no matching type leaves the navigation null.
            modelBuilder.Entity<BeasBusiness.Models.Operation.OperationDB>()
                .HasOne(o => o.OperationTypeEntity)
                .WithMany()
                .HasForeignKey(o => o.OperationType)
                .HasPrincipalKey(t => t.Code)
                .IsRequired(false);
        }

        private static void ConfigureDalrorelRelationships(ModelBuilder modelBuilder)
        {
            // All three tool tables resolve ToolCode against the resource's Code. So tools are
            // looked up in the same set as the other resources, and every link is optional.
            modelBuilder.Entity<ItemRoutingTUPADB>()
                .HasOne(t => t.Resource)
                .WithMany()
                .HasForeignKey(t => t.ToolCode)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);

            modelBuilder.Entity<BeasBusiness.Models.Operation.OperationDALROREL.OperationTUPADB>()
                .HasOne(t => t.Resource)
                .WithMany()
                .HasForeignKey(t => t.ToolCode)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);

            modelBuilder.Entity<WorkOrderRoutingTUPADB>()
                .HasOne(t => t.Resource)
                .WithMany()
                .HasForeignKey(t => t.ToolCode)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);
        }

        private static void ConfigurePersonnelRelationships(ModelBuilder modelBuilder)
        {
            // Personnel ids are supplied by the caller and are never generated by the database. An
            // entity saved with PersId still at 0 is inserted with 0.
            modelBuilder.Entity<PersonnelDB>()
                .Property(e => e.PersId)
                .ValueGeneratedNever();

            // Optional, with AttendanceStamps as the inverse collection. A stamp whose PersId
            // matches no person still loads, with Personnel null.
            modelBuilder.Entity<AttendanceStampDB>()
                .HasOne(s => s.Personnel)
                .WithMany(p => p.AttendanceStamps)
                .HasForeignKey(s => s.PersId)
                .IsRequired(false);

            // The presence type is matched by its Code, which becomes an alternate key of that
            // type and must therefore be unique.
            modelBuilder.Entity<AttendanceStampDB>()
                .HasOne(s => s.PresenceTypeNav)
                .WithMany()
                .HasForeignKey(s => s.PresenceTypeCode)
                .HasPrincipalKey(pt => pt.Code)
                .IsRequired(false);
        }

        private static void ConfigureValueConversions(ModelBuilder modelBuilder)
        {
            // The J/N flags are written as "J" for true and "N" for false. On reading, the value
            // is trimmed first, so a padded "J " is true, while "Y", "j" or an empty string read
            // as false. Whenever the property is modified and saved, the column is rewritten with
            // "J" or "N".
            modelBuilder.Entity<BeasBusiness.Models.WorkOrder.WorkOrderDB>()
                .Property(e => e.Closed)
                .HasConversion(
                    v => v ? "J" : "N",
                    v => v.Trim() == "J");

            modelBuilder.Entity<BeasBusiness.Models.WorkOrder.WorkOrderPosition.WorkOrderPositionDB>()
                .Property(e => e.Closed)
                .HasConversion(
                    v => v ? "J" : "N",
                    v => v.Trim() == "J");

            modelBuilder.Entity<BeasBusiness.Models.WorkOrder.WorkOrderDB>()
                .Property(e => e.Locked)
                .HasConversion(
                    v => v ? "J" : "N",
                    v => v.Trim() == "J");

            modelBuilder.Entity<BeasBusiness.Models.WorkOrder.WorkOrderMaterial.WorkOrderMaterialDB>()
                .Property(e => e.Closed)
                .HasConversion(
                    v => v ? "J" : "N",
                    v => v.Trim() == "J");

            modelBuilder.Entity<BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDB>()
                .Property(e => e.Closed)
                .HasConversion(
                    v => v ? "J" : "N",
                    v => v.Trim() == "J");

            // Booking numbers are assigned by the caller, never by the database.
            modelBuilder.Entity<ProductionTimeDB>()
                .Property(e => e.BuchNrId)
                .ValueGeneratedNever();

            modelBuilder.Entity<BeasBusiness.Models.ProductionTime.ProductionTimeDB>()
                .Property(e => e.Abgkz)
                .HasConversion(new ValueConverter<bool, string>(
                    v => v ? "J" : "N",
                    v => v.Trim() == "J"));

            // The only flag here that also reads "Y" as true. Saving always writes "J" or "N", so
            // a row read as "Y" is stored as "J" once the property is modified and saved.
            modelBuilder.Entity<BeasBusiness.Models.ProductionTime.ProductionTimeDB>()
                .Property(e => e.Auswaertsbearbeitung)
                .HasConversion(new ValueConverter<bool, string>(
                    v => v ? "J" : "N",
                    v => v.Trim() == "J" || v.Trim() == "Y"));

            modelBuilder.Entity<BeasBusiness.Models.ProductionTime.ProductionTimeDB>()
                .Property(e => e.JournalEntry)
                .HasConversion(new ValueConverter<bool, string>(
                    v => v ? "J" : "N",
                    v => v.Trim() == "J"));
        }

        private static void ConfigureWorkOrderRelationships(ModelBuilder modelBuilder)
        {
            // Work order DocEntry values are supplied by the caller. EF Core never expects the
            // database to generate them, even when the value is 0.
            modelBuilder.Entity<WorkOrderDB>()
                .Property(e => e.DocEntry)
                .ValueGeneratedNever();

            // Table-per-hierarchy mapping. The Type column tells the three status kinds apart: "W"
            // for work orders, "M" for maintenance and "H" for projects. Saving a new status
            // writes its letter, and each subtype's set queries only rows with that letter.
            modelBuilder.Entity<BeasBusiness.Models.BeasStatus.BeasStatusDB>()
                .HasDiscriminator(x => x.Type)
                .HasValue<BeasBusiness.Models.WorkOrder.WorkOrderStatus.WorkOrderStatusDB>("W")
                .HasValue<BeasBusiness.Models.Maintenance.MaintenanceStatus.MaintenanceStatusDB>("M")
                .HasValue<BeasBusiness.Models.WorkOrder.ProjectStatus.ProjectStatusDB>("H");

            // Matches on the principal's StatusId column rather than on whatever its primary key
            // is. A work order whose StatusId matches nothing loads with StatusInfo null.
            modelBuilder.Entity<WorkOrderDB>()
                .HasOne(w => w.StatusInfo)
                .WithMany()
                .HasForeignKey(w => w.StatusId)
                .HasPrincipalKey(s => s.StatusId)
                .IsRequired(false);

            // The two-column foreign key must follow the order of the position's primary key,
            // because no principal key is named. The Operations collection on a position holds its
            // routing rows.
            modelBuilder.Entity<WorkOrderRoutingDB>()
                .HasOne(o => o.Position)
                .WithMany(p => p.Operations)
                .HasForeignKey(o => new { o.DocEntry, o.LineNumber })
                .IsRequired(false);

            // Links a time booking to one routing operation across three columns. For example, a
            // booking with BelnrId 100, BelposId 2 and PosId 30 joins the routing row with
            // DocEntry 100, LineNumber 2 and PosId 30. Together these three routing columns form
            // an alternate key.
            modelBuilder.Entity<BeasBusiness.Models.ProductionTime.ProductionTimeDB>()
                .HasOne(p => p.Operation)
                .WithMany()
                .HasForeignKey(p => new { p.BelnrId, p.BelposId, p.PosId })
                .HasPrincipalKey(o => new { o.DocEntry, o.LineNumber, o.PosId })
                .IsRequired(false);

            modelBuilder.Entity<WorkOrderRoutingDB>()
                .HasOne(o => o.Resource)
                .WithMany()
                .HasForeignKey(o => o.ResourceId)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);

            // Four separate links to the time types, one for each time-type column, all matched on
            // Code. Each needs its own foreign key, because EF Core cannot tell which of four
            // navigations to the same type belongs to which column.
            modelBuilder.Entity<WorkOrderRoutingDB>()
                .HasOne(o => o.ThTimeType)
                .WithMany()
                .HasForeignKey(o => o.ThTimeTypeId)
                .HasPrincipalKey(t => t.Code)
                .IsRequired(false);
            modelBuilder.Entity<WorkOrderRoutingDB>()
                .HasOne(o => o.TnTimeType)
                .WithMany()
                .HasForeignKey(o => o.TnTimeTypeId)
                .HasPrincipalKey(t => t.Code)
                .IsRequired(false);
            modelBuilder.Entity<WorkOrderRoutingDB>()
                .HasOne(o => o.TrTimeType)
                .WithMany()
                .HasForeignKey(o => o.TrTimeTypeId)
                .HasPrincipalKey(t => t.Code)
                .IsRequired(false);
            modelBuilder.Entity<WorkOrderRoutingDB>()
                .HasOne(o => o.TimeType)
                .WithMany()
                .HasForeignKey(o => o.TimeTypeId)
                .HasPrincipalKey(t => t.Code)
                .IsRequired(false);

            // Matches PersId on both sides. Because the person's PersId is never generated, a
            // booking saved for a person not yet inserted keeps the caller's value.
            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.Personnel)
                .WithMany()
                .HasForeignKey(p => p.PersId)
                .HasPrincipalKey(p => p.PersId)
                .IsRequired(false);

            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.Resource)
                .WithMany()
                .HasForeignKey(p => p.APlatzId)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);

            // BelnrId is shared by three links: this one, the position link and the operation
            // link. Assigning a different WorkOrder through fixup rewrites BelnrId, which also
            // shifts the booking's position and operation references.
            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.WorkOrder)
                .WithMany()
                .HasForeignKey(p => p.BelnrId)
                .HasPrincipalKey(w => w.DocEntry)
                .IsRequired(false);

            // Two-column link to a position, using DocEntry with LineNumber as the principal key.
            // Its first column is the same BelnrId used by the work order link above.
            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.Position)
                .WithMany()
                .HasForeignKey(p => new { p.BelnrId, p.BelposId })
                .HasPrincipalKey(p => new { p.DocEntry, p.LineNumber })
                .IsRequired(false);

            // The Typ column holds the time operator's Code. An unknown code leaves TimeOperator
            // null.
            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.TimeOperator)
                .WithMany()
                .HasForeignKey(p => p.Typ)
                .HasPrincipalKey(t => t.Code)
                .IsRequired(false);
        }

        private static void ConfigureViewMappings(ModelBuilder modelBuilder)
        {
            // These types are read from database views instead of tables. Keyed ones such as this
            // can be tracked and navigated. The keyless ones, marked with HasNoKey, are never
            // tracked. Without a table mapping, none of them can be saved.
            modelBuilder.Entity<WorkOrderRoutingStatusDB>().ToView("BEASV_WORKORDER_ROUTING");
            modelBuilder.Entity<BeasBusiness.Models.WorkOrder.WorkOrderPosition.WorkOrderPositionViewDB>().ToView("BEASV_WORKORDER_POS").HasNoKey();
            modelBuilder.Entity<BeasBusiness.Models.SapInventoryMovement.SapInventoryMovementDB>().ToView("B1_OinmWithBinTransfer");
            modelBuilder.Entity<WorkOrderCalculationHeaderDB>().ToView("BEAS_FTPOS_SCHEMA_HEADER").HasNoKey();
            modelBuilder.Entity<GlAccountWipFlagDB>().ToView("OACT").HasNoKey();
            // The item operations read the routing table as a keyless view, beside ItemRoutingDB's writable mapping.
            modelBuilder.Entity<BeasBusiness.Models.Item.ItemOperation.ItemOperationDB>().ToTable((string?)null).ToView("BEAS_APL").HasNoKey();

            // The view rows point to their position through the same DocEntry and LineNumber pair
            // as the routing table. The RoutingStatuses collection on a position is filled from
            // the view.
            modelBuilder.Entity<WorkOrderRoutingStatusDB>()
                .HasOne(r => r.Position)
                .WithMany(p => p.RoutingStatuses)
                .HasForeignKey(r => new { r.DocEntry, r.LineNumber })
                .IsRequired(false);
        }

        private static void ConfigureBatchCalculationRelationships(ModelBuilder modelBuilder)
        {
            // Matches on the header's HeaderId column. Price rows whose HeaderId has no match
            // still load, with Header null.
            modelBuilder.Entity<CalculationPriceDB>()
                .HasOne(p => p.Header)
                .WithMany()
                .HasForeignKey(p => p.HeaderId)
                .HasPrincipalKey(h => h.HeaderId)
                .IsRequired(false);

            // The header's property named Id is its foreign key to the batch calculation's primary
            // key. Headers that carry the same Id all appear in that calculation's Runs.
            modelBuilder.Entity<BatchCalculationHeaderDB>()
                .HasOne(h => h.BatchCalculation)
                .WithMany(b => b.Runs)
                .HasForeignKey(h => h.Id)
                .IsRequired(false);
        }

        private static void ConfigurePostCalculationRelationships(ModelBuilder modelBuilder)
        {
            // Each run points to its post calculation through CalcHeaderId and shows up in that
            // calculation's Runs. Runs with no match still load.
            modelBuilder.Entity<PostCalculationRunDB>()
                .HasOne(r => r.PostCalculation)
                .WithMany(p => p.Runs)
                .HasForeignKey(r => r.CalcHeaderId)
                .IsRequired(false);
        }

        private static void ConfigureManualKeys(ModelBuilder modelBuilder)
        {
            // Keys the caller must assign itself. EF Core always sends these values in the INSERT,
            // so a forgotten value is inserted as the type's default.
            modelBuilder.Entity<SessionDB>().Property(e => e.Id).ValueGeneratedNever();
            modelBuilder.Entity<ManufacturerDB>().Property(e => e.Code).ValueGeneratedNever();
            modelBuilder.Entity<BeasBusiness.Models.Audit.AuditLogDB>().Property(e => e.Id).ValueGeneratedNever();
            modelBuilder.Entity<BeasBusiness.Models.ChangeLog.ChangeLogDB>().Property(e => e.Number).ValueGeneratedNever();

            // Keys the database fills in. When the property still holds its default, EF Core
            // leaves it out of the INSERT and reads the generated value back after saving.
            modelBuilder.Entity<PageViewDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<ApiCallDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<DailyAnalyticsDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<AnalyticsSyncDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<ErrorLogDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<McpCallLogDB>().Property(e => e.Id).ValueGeneratedOnAdd();

            // LegacyApiConnections gets the same database-generated Id as the logging tables
            // above.
            modelBuilder.Entity<LegacyApiConnectionDB>().Property(e => e.Id).ValueGeneratedOnAdd();
        }

        private void ConfigureHanaColumnMappings(ModelBuilder modelBuilder)
        {
            // On SQL Server, none of the renames below apply, and these properties keep the column
            // names from their own mapping.
            if (beasDbOptions.Provider != "HANA") return;

            // HANA compares quoted identifiers by exact case, so each name here must match the
            // catalog column exactly, including its lowercase part.
            modelBuilder.Entity<ItemDB>().Property(i => i.ScrapTableCode).HasColumnName("U_beas_verschn");
            modelBuilder.Entity<ItemDB>().Property(i => i.Scrap).HasColumnName("U_beas_aussch");
            modelBuilder.Entity<ItemDB>().Property(i => i.RawMaterialCode).HasColumnName("U_beas_wst_id");
            modelBuilder.Entity<ItemDB>().Property(i => i.MaterialGroupCode).HasColumnName("U_beas_gruppe");
            modelBuilder.Entity<ItemDB>().Property(i => i.CalculationSchemaCode).HasColumnName("U_beas_kalksche");
            modelBuilder.Entity<ItemDB>().Property(i => i.LotSize).HasColumnName("U_beas_losgr");
            modelBuilder.Entity<ItemDB>().Property(i => i.CalcLotSize).HasColumnName("U_beas_losgr_ka");
            modelBuilder.Entity<ItemDB>().Property(i => i.DinStandard).HasColumnName("U_beas_din");
            modelBuilder.Entity<ItemDB>().Property(i => i.DrawingNumber).HasColumnName("U_beas_znr");
            modelBuilder.Entity<ItemDB>().Property(i => i.BeasLeadTime).HasColumnName("U_beas_wbz");
            modelBuilder.Entity<ItemDB>().Property(i => i.Disposition).HasColumnName("U_beas_dispo");
            modelBuilder.Entity<ItemDB>().Property(i => i.ResponsiblePerson).HasColumnName("U_beas_sachb_id");
            modelBuilder.Entity<ItemDB>().Property(i => i.CostCenter).HasColumnName("U_beas_prccode");
            modelBuilder.Entity<ItemDB>().Property(i => i.BatchSerialDetermination).HasColumnName("U_beas_batchroh");
            modelBuilder.Entity<ItemDB>().Property(i => i.SpecificGravity).HasColumnName("U_beas_spezgew");
            modelBuilder.Entity<ItemDB>().Property(i => i.GrossWeight).HasColumnName("U_beas_brgew");
            modelBuilder.Entity<ItemDB>().Property(i => i.CountryOfOrigin).HasColumnName("U_beas_uland");
            modelBuilder.Entity<ItemDB>().Property(i => i.ShelfLife).HasColumnName("U_beas_haltbark");
            modelBuilder.Entity<ItemDB>().Property(i => i.SecondShelfLife).HasColumnName("U_beas_haltbar2");
            modelBuilder.Entity<ItemDB>().Property(i => i.CalculationPrice).HasColumnName("U_beas_kalk_pr");
            modelBuilder.Entity<ItemDB>().Property(i => i.ProductionUoM).HasColumnName("U_beas_me_verbr");
            modelBuilder.Entity<ItemDB>().Property(i => i.StockUoM).HasColumnName("U_beas_me_lager");
            modelBuilder.Entity<ItemDB>().Property(i => i.MatchCode).HasColumnName("U_beas_match");
            modelBuilder.Entity<ItemDB>().Property(i => i.SA).HasColumnName("U_beas_sa");

            // Each document line type maps its work order references to the same three columns.
            // WoId is stored in U_beas_belnrid, WoPosId in U_beas_belposid, and WoOperationId in
            // U_beas_posid.
            modelBuilder.Entity<GoodsReceiptLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<GoodsReceiptLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<GoodsReceiptLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<GoodsIssueLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<GoodsIssueLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<GoodsIssueLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<PurchaseOrderLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<PurchaseOrderLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<PurchaseOrderLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<PurchaseOrderLineDB>().Property(x => x.UnitsPerQuantity).HasColumnName("U_beas_anz_pack");
            modelBuilder.Entity<PurchaseReturnLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<PurchaseReturnLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<PurchaseReturnLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<PurchaseInvoiceLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<PurchaseInvoiceLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<PurchaseInvoiceLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<GoodsReceiptPOLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<GoodsReceiptPOLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<GoodsReceiptPOLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<TransferRequestLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<TransferRequestLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<TransferRequestLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            // Purchase quotation lines and purchase request lines map only WoId and WoPosId.
            // Unlike the other line types, they have no operation column here.
            modelBuilder.Entity<PurchaseQuotationLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<PurchaseQuotationLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<PurchaseRequestLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<PurchaseRequestLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<StockTransferLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<StockTransferLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<StockTransferLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<DeliveryLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<DeliveryLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<DeliveryLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<SalesCreditMemoLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<SalesCreditMemoLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<SalesCreditMemoLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<SalesReturnLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<SalesReturnLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<SalesReturnLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<InvoiceLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<InvoiceLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<InvoiceLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            modelBuilder.Entity<SalesOrderLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<SalesOrderLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<SalesOrderLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            // Sales order lines and invoice lines are the only types in this list that map
            // UVonLag.
            modelBuilder.Entity<SalesOrderLineDB>().Property(x => x.UVonLag).HasColumnName("U_beas_von_lag");
            modelBuilder.Entity<InvoiceLineDB>().Property(x => x.UVonLag).HasColumnName("U_beas_von_lag");

            // The only header-level rename in this step. It gives GoodsReceiptDB.Canceled an
            // uppercase column name on HANA.
            modelBuilder.Entity<GoodsReceiptDB>().Property(x => x.Canceled).HasColumnName("CANCELED");
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            base.ConfigureConventions(configurationBuilder);

            // Every decimal property defaults to precision 19 and scale 6, unless a property sets
            // its own. That leaves 13 digits before the point, so the largest value is
            // 9999999999999.999999.
            configurationBuilder.Properties<decimal>().HavePrecision(19, 6);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // When the options already name a provider, the method returns early. This also skips
            // the interceptors, the warning settings and the replaced model cache key factory. So
            // a context configured from outside gets neither tenant-specific models nor audit and
            // webhook hooks.
            if (optionsBuilder.IsConfigured)
            {
                return;
            }

            string provider = beasDbOptions.Provider;
            // Built anew for each context instance from the current tenant id. This is what ties
            // one context to one tenant's database.
            string connectionString = Formatters.BuildConnectionString(provider, beasDbOptions, tenantProvider.GetTenantId());

            if (provider == "MSSQL")
            {
                // Compatibility level 120 stops EF Core from generating SQL that needs a newer
                // server level. One example is OPENJSON for collection parameters, which requires
                // level 130.
                optionsBuilder.UseSqlServer(connectionString, o => o.UseCompatibilityLevel(120));
            }
            else if (provider == "HANA")
            {
                optionsBuilder.UseHana(connectionString, o =>
                {
                    // A timeout of 0 or below leaves the HANA provider's default timeout
                    // unchanged.
                    if (beasDbOptions.HanaCommandTimeoutSeconds > 0)
                    {
                        o.CommandTimeout(beasDbOptions.HanaCommandTimeoutSeconds);
                    }
                });

                // The three HANA-specific interceptors are added only on HANA. They are the shared
                // static instances, so every context passes the same objects.
                optionsBuilder.AddInterceptors(
                    SharedHanaCommandInterceptor,
                    SharedHanaQueryExpressionInterceptor,
                    SharedHanaDecimalScaleInterceptor
                );
            }

            else
            {
                // Any provider other than exactly "MSSQL" or "HANA" stops context configuration
                // with this exception.
                throw new NotSupportedException($"Unsupported database provider: {provider}");
            }

            // Registered for both providers, after the provider-specific interceptors.
            optionsBuilder.AddInterceptors(SharedBooleanOrderingInterceptor);

            // EF Core's default factory keys the cached model on the context type alone. Without
            // this replacement, the first tenant's model, custom-field shadow properties included,
            // would be reused for every later tenant.
            optionsBuilder.ReplaceService<IModelCacheKeyFactory, CustomFieldModelCacheKeyFactory>();

            // Added only when dependency injection provided an instance. Contexts built without
            // one save without this interceptor.
            if (auditInterceptor != null)
            {
                optionsBuilder.AddInterceptors(auditInterceptor);
            }

            if (webhookEventInterceptor != null)
            {
                optionsBuilder.AddInterceptors(webhookEventInterceptor);
            }

            // These settings change only what EF Core logs or raises as warnings. Connection and
            // command failures still throw to the caller.
            optionsBuilder.ConfigureWarnings(w =>
            {
                // Connection and command errors are logged at Debug instead of Error. The
                // optional-dependent and service-provider-count warnings are silenced. The SQL
                // Server decimal-key warning is ignored too, and that setting has no effect on
                // HANA.
                w
                 .Log((RelationalEventId.ConnectionError, LogLevel.Debug))
                 .Log((RelationalEventId.CommandError, LogLevel.Debug))
                 .Ignore(RelationalEventId.OptionalDependentWithoutIdentifyingPropertyWarning)
                 .Ignore(CoreEventId.ManyServiceProvidersCreatedWarning)
                 .Ignore(SqlServerEventId.DecimalTypeKeyWarning);
            });
        }
    }
}
