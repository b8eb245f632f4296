/*
 * Exposes the application's entity sets and builds one Entity Framework Core model for them, then
 * connects that model to SQL Server or SAP HANA. OnModelCreating runs a fixed chain of private
 * Configure methods: key generation, relationships and shared tables, value conversions and views,
 * the inline Y/N and integer flags, HANA-only column renames, tenant custom-field shadow
 * properties, and last the system-catalog view. The later steps can rename columns that earlier
 * steps mapped. Model building and OnConfiguring both read the Provider string from BeasDbOptions
 * and the tenant id from TenantProvider. OnConfiguring, unless options were already configured,
 * builds the tenant connection string, adds the provider and optional audit and webhook
 * interceptors, and replaces the model cache key factory.
 */
using BeasBusiness.Models.Item;
using BeasBusiness.Models;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Document;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Item.ItemParameter;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Models.WorkOrder.ProjectStatus;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Item.Currency;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.PostingPeriod;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.ShipToAddress;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.LengthUnit;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Models.ProductConfiguration;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.ItemPrice;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.ItemAlternative;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionReservation;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderAllocation;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Models.Configurator.ConfiguratorFormula;
using BeasBusiness.Models.Configurator.ConfiguratorFormulaVariable;
using BeasBusiness.Models.Configurator.ConfiguratorVariable;
using BeasBusiness.Models.Configurator.ConfiguratorVariableOrigin;
using BeasBusiness.Models.Configurator.ConfiguratorVariantParameter;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.Auth;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using BeasBusiness.Models.GridView;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.UserHomeConfig;
using BeasBusiness.Models.UserGridState;
using BeasBusiness.Models.UserState;
using BeasBusiness.Models.Menu;
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Models.StationSetup;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcBlockageReason;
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
using Microsoft.Extensions.Options;
using BeasBusiness.Models.ErrorLog;
using BeasBusiness.Models.SchemaVersion;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.ShippingType;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.SalesCreditMemo;
using BeasBusiness.Models.Delivery;
using BeasBusiness.Models.SalesReturn;
using BeasBusiness.Models.PurchaseCreditMemo;
using BeasBusiness.Models.GoodsReceiptPO;
using BeasBusiness.Models.PurchaseReturn;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Models.GoodsIssue;
using BeasBusiness.Models.StockTransfer;
using BeasBusiness.Models.ProductionOrder;
using BeasBusiness.Models.InventoryRevaluation;
using BeasBusiness.Models.InventoryTransactionLog;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Activity;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Models.SapInventoryMovement;
using BeasBusiness.Models.BeasInventoryMovement;
using BeasBusiness.Models.Country;
using BeasBusiness.Models.NumberingSeries;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.BeasStatus;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.BeasWebSysSetup;
using BeasBusiness.Models.Item.ItemGroup;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.WageType;
using BeasBusiness.Models.PersonnelGroup;
using BeasBusiness.Models.CostCarrier;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.MonthlyFigures;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Models.BeasEvent;
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Models.Item.ItemPriceList;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Models.UdfConfig;
using BeasBusiness.Models.ContactPerson;
using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Models.MaterialRequirementsHeader;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Others.Shared.Hana;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Maintenance.MaintenanceComponent;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Models.Resource.ResourceType;
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Models.Location;
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Models.Resource.TransitTime;
using BeasBusiness.Others.Utils;
using LinqKit;
using Sap.EntityFrameworkCore.Hana;
using Sap.EntityFrameworkCore.Hana.Infrastructure;
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace BeasBusiness.Data
{
    /// <summary>
    /// Entity Framework context for both SQL Server and SAP HANA. Provider-specific mapping is
    /// chosen from BeasDbOptions.Provider while the model is built. The connection string and
    /// the custom field shadow columns are resolved per tenant through TenantProvider.
    /// </summary>
    public class BeasDbContext : DbContext
    {
        /// <summary>
        /// Asked for the current tenant id whenever one is needed: for the connection string in
        /// OnConfiguring and for choosing which custom-field columns go into the model.
        /// </summary>
        private readonly TenantProvider tenantProvider;
        /// <summary>
        /// Its Provider string is compared exactly against "HANA" and "MSSQL". A value with other
        /// casing takes the non-HANA path while the model is built, and it throws when
        /// OnConfiguring runs its setup.
        /// </summary>
        private readonly BeasDbOptions beasDbOptions;
        /// <summary>
        /// Optional; when the container supplies none it stays null and OnConfiguring does not
        /// register it.
        /// </summary>
        private readonly AuditInterceptor auditInterceptor;
        /// <summary>
        /// Also optional and null-checked the same way; when present it is registered after the
        /// audit interceptor, so it sits later in the interceptor list.
        /// </summary>
        private readonly WebhookEventInterceptor webhookEventInterceptor;
        /// <summary>
        /// When null, ConfigureCustomFieldShadowProperties returns at once and the model gets no
        /// custom-field columns.
        /// </summary>
        private readonly CustomFieldModelState customFieldModelState;

        /// <summary>
        /// The last three parameters default to null so the context can be built without audit,
        /// webhook or custom-field services; every use of them checks for null first.
        /// </summary>
        public BeasDbContext(
            DbContextOptions<BeasDbContext> options,
            TenantProvider tenantProvider,
            IOptions<BeasDbOptions> beasDbOptions,
            AuditInterceptor auditInterceptor = null,
            WebhookEventInterceptor webhookEventInterceptor = null,
            CustomFieldModelState customFieldModelState = null) : base(options)
        {
            this.tenantProvider = tenantProvider;
            // Value is read once here, so this instance keeps the options it saw at construction
            // for both model building and connection setup.
            this.beasDbOptions = beasDbOptions.Value;
            this.auditInterceptor = auditInterceptor;
            this.webhookEventInterceptor = webhookEventInterceptor;
            this.customFieldModelState = customFieldModelState;
        }

        /// <summary>
        /// Returns the tenant id unchanged. Within this class it decides which shadow columns are
        /// added during OnModelCreating, and it is internal so other types in the assembly can read
        /// the same value.
        /// </summary>
        internal string GetTenantKeyForModelCache()
        {
            return tenantProvider.GetTenantId();
        }

        #region Tables

        internal DbSet<BeasEventDB> BeasEvents { get; set; }

        internal DbSet<BeasProtokollDB> BeasProtokolls { get; set; }

        // Item
        internal DbSet<ItemDB> Items { get; set; }

        /// <summary>
        /// Material lines of an item; ConfigureItemRelationships links them to their input unit, to
        /// the material's version and to the BOM header, and the last two of these links are
        /// optional.
        /// </summary>
        internal DbSet<ItemMaterialDB> ItemMaterials { get; set; }

        internal DbSet<ItemRoutingDB> ItemRoutings { get; set; }

        /// <summary>
        /// Principal side of ItemDB.IVersion: the pair (ItemCode, Version) acts as the principal
        /// key, so together the two values must be unique and non-null in this table.
        /// </summary>
        internal DbSet<ItemVersionDB> ItemVersions { get; set; }

        internal DbSet<ItemVersionStatusDB> ItemVersionStatuses { get; set; }

        internal DbSet<ItemParameterDB> ItemParameters { get; set; }

        // WorkOrder
        internal DbSet<WorkOrderDB> WorkOrders { get; set; }

        /// <summary>
        /// Closed is stored as J/N text through ConfigureValueConversions, and Operations attach to
        /// a position through the (DocEntry, LineNumber) foreign key.
        /// </summary>
        internal DbSet<WorkOrderPositionDB> WorkOrdersPositions { get; set; }

        internal DbSet<WorkOrderPositionParameterDB> WorkOrderPositionParameters { get; set; }

        internal DbSet<WorkOrderPositionJournalDB> WorkOrderPositionJournals { get; set; }

        /// <summary>
        /// Postable and IsWipAccount are bools stored as one-character Y/N text; their converters
        /// are set inline in OnModelCreating.
        /// </summary>
        internal DbSet<GlAccountDB> GlAccounts { get; set; }

        // Work Order Status
        internal DbSet<WorkOrderStatusDB> WorkOrderStatuses { get; set; }

        // Project as Workorder  schema: U_beas_Mastat
        internal DbSet<ProjectStatusDB> ProjectStatuses { get; set; }

        // Precalculation
        internal DbSet<PrecalculationDB> Precalculations { get; set; }

        internal DbSet<PrecalculationStructureDB> PrecalculationStructures { get; set; }

        // ShortVar
        internal DbSet<ShortVariantDB> ShortVariants { get; set; }
        // ProductConfig
        internal DbSet<ProductConfigurationDB> ProductConfigurations { get; set; }

        // Maintenance
        internal DbSet<MaintenanceStatusDB> MaintenanceStatuses { get; set; }

        // Material Issue
        internal DbSet<WorkOrderMaterialDB> WorkOrderMaterials { get; set; }

        internal DbSet<PostingPeriodDB> PostingPeriods { get; set; }
        internal DbSet<WorkOrderCalculationSchemaDB> WorkOrderCalculationSchemas { get; set; }
        /// <summary>
        /// Backed by the keyless BEAS_FTPOS_SCHEMA_HEADER view, so its rows are read-only and
        /// untracked, and Find cannot be used on it.
        /// </summary>
        internal DbSet<WorkOrderCalculationHeaderDB> WorkOrderCalculationHeaders { get; set; }
        internal DbSet<PostCalcHeaderDB> PostCalcHeaders { get; set; }
        /// <summary>
        /// Closed uses the J/N converter. The resource link and the four time-type links are
        /// optional lookups by Code, configured in ConfigureWorkOrderRelationships.
        /// </summary>
        internal DbSet<WorkOrderRoutingDB> WorkOrderRoutings { get; set; }
        internal DbSet<BusinessPlaceDB> BusinessPlaces { get; set; }
        internal DbSet<BeasBusinessPlaceDB> BeasBusinessPlaces { get; set; }

        // Projects
        internal DbSet<ProjectDB> Projects { get; set; }

        internal DbSet<ProjectTaskDB> ProjectTasks { get; set; }

        internal DbSet<ShipToAddressDB> ShipToAddresses { get; set; }

        // Mrp Order
        internal DbSet<MrpOrderDB> MrpOrders { get; set; }

        internal DbSet<PurchaseOrderLineDB> PurchaseOrderLines { get; set; }

        /// <summary>
        /// SAP-side units. UomCode is declared an alternate key, which lets relationships target
        /// the code rather than the primary key.
        /// </summary>
        internal DbSet<UnitOfMeasureSapDB> UnitsOfMeasure { get; set; }

        /// <summary>
        /// Beas-side units. Their UomCode is the principal key of the one-to-one link from
        /// UnitsOfMeasure, so it must be unique and non-null here.
        /// </summary>
        internal DbSet<UnitOfMeasureBeasDB> UnitsOfMeasureBeas { get; set; }

        internal DbSet<LengthUnitDB> LengthUnits { get; set; }
        internal DbSet<WeightUnitDB> WeightUnits { get; set; }
        internal DbSet<UomGroupDB> UomGroups { get; set; }
        /// <summary>
        /// Each group line reaches its unit through UomEntry, which targets the unit's primary key,
        /// and the unit lists its lines in Groups.
        /// </summary>
        internal DbSet<UomGroupLineDB> UomGroupLines { get; set; }
        /// <summary>
        /// Only the source unit of a conversion is configured here, joined by FromUomCode to the
        /// unit's UomCode.
        /// </summary>
        internal DbSet<UomConversionDB> UomConversions { get; set; }
        // Raw Material
        internal DbSet<RawMaterialDB> RawMaterials { get; set; }
        // Operation Type
        internal DbSet<OperationTypeDB> OperationTypes { get; set; }
        // Currency
        internal DbSet<CurrencyDB> Currencies { get; set; }
        // Operation
        internal DbSet<OperationDB> Operations { get; set; }

        /// <summary>
        /// Tool lines of an operation; ToolCode is joined to a resource's Code, so each tool is
        /// resolved as a resource row.
        /// </summary>
        internal DbSet<OperationTUPADB> OperationTools { get; set; }
        // Document
        internal DbSet<DocumentDB> Documents { get; set; }

        // Material Group
        internal DbSet<MaterialGroupDB> MaterialGroups { get; set; }

        internal DbSet<MaterialGroupSurchargeDB> MaterialGroupSurcharges { get; set; }

        // Work Order Planning
        internal DbSet<WorkOrderPoolDB> WorkOrderPools { get; set; }
        internal DbSet<WorkOrderPlanningDB> WorkOrderPlannings { get; set; }
        internal DbSet<WorkOrderPlanningLinkDB> WorkOrderPlanningLinks { get; set; }
        internal DbSet<WorkOrderAllocationDB> WorkOrderAllocations { get; set; }
        internal DbSet<WorkOrderConfigVarEntryDB> WorkOrderConfigVarEntries { get; set; }
        internal DbSet<WorkOrderPositionReservationDB> WorkOrderPositionReservations { get; set; }

        // Configurator
        internal DbSet<ConfiguratorFormulaDB> ConfiguratorFormulas { get; set; }
        internal DbSet<ConfiguratorFormulaVariableDB> ConfiguratorFormulaVariables { get; set; }
        internal DbSet<ConfiguratorVariableDB> ConfiguratorVariables { get; set; }
        internal DbSet<ConfiguratorVariableOriginDB> ConfiguratorVariableOrigins { get; set; }
        internal DbSet<ConfiguratorVariantParameterDB> ConfiguratorVariantParameters { get; set; }

        // Purchase Invoice
        internal DbSet<PurchaseInvoiceLineDB> PurchaseInvoiceLines { get; set; }

        // Warehouse
        internal DbSet<WarehouseDB> Warehouses { get; set; }
        internal DbSet<BeasWarehouseDB> BeasWarehouses { get; set; }
        internal DbSet<BeasWarehouseAreaDB> BeasWarehouseAreas { get; set; }

        /// <summary>
        /// Code is an alternate key so items can reference a rule by code through
        /// WareHouseRuleCode.
        /// </summary>
        internal DbSet<WarehouseRuleDB> WarehouseRules { get; set; }
        internal DbSet<ItemWarehouseDB> ItemWarehouses { get; set; }

        // Batch Calculation
        internal DbSet<CalculationSchemaDB> CalculationSchemas { get; set; }
        internal DbSet<BatchCalculationDB> BatchCalculations { get; set; }
        /// <summary>
        /// A header reaches its BatchCalculation through the header's own Id property, which serves
        /// as the foreign key.
        /// </summary>
        internal DbSet<BatchCalculationHeaderDB> BatchCalculationHeaders { get; set; }
        /// <summary>
        /// Prices join their header by HeaderId on both sides, so HeaderId on the header must be
        /// unique.
        /// </summary>
        internal DbSet<CalculationPriceDB> CalculationPrices { get; set; }
        internal DbSet<CalculationPriceSchemaDB> CalculationPriceSchemas { get; set; }

        // Price List
        internal DbSet<PriceListDB> PriceLists { get; set; }

        // Item Specific Price
        internal DbSet<ItemPriceListDB> ItemPriceLists { get; set; }

        // Overhead Cost
        internal DbSet<OverheadCostDB> OverheadCosts { get; set; }
        // Scrap Table
        internal DbSet<ScrapTableDB> ScrapTables { get; set; }
        internal DbSet<ScrapTableValueDB> ScrapTableValues { get; set; }

        // Reservation
        internal DbSet<ReservationDB> Reservations { get; set; }

        // OAuth
        internal DbSet<OAuthUsersDB> OAuthUsers { get; set; }

        // Resource Group
        internal DbSet<ResourceGroupDB> ResourceGroups { get; set; }
        internal DbSet<ResourceAllocationDB> ResourceAllocations { get; set; }
        internal DbSet<ResourceCalendarDB> ResourceCalendars { get; set; }

        // Journal
        internal DbSet<BeasJournalDB> BeasJournals { get; set; }

        internal DbSet<PostCalcSchemaHeaderDB> PostCalcSchemaHeaders { get; set; }

        // UDF Configuration
        internal DbSet<UdfConfigDB> UdfConfigs { get; set; }
        internal DbSet<CustomFieldDB> CustomFields { get; set; }
        /// <summary>
        /// Keyless read of the database catalog, mapped per provider in ConfigureSchemaInspection;
        /// it lists columns and stores no data of its own.
        /// </summary>
        internal DbSet<DbColumnInfoDB> DbColumns { get; set; }

        internal DbSet<WebhookSubscriptionDB> WebhookSubscriptions { get; set; }
        internal DbSet<WebhookEventDB> WebhookEvents { get; set; }
        internal DbSet<WebhookDeliveryDB> WebhookDeliveries { get; set; }

        // User Grid State
        internal DbSet<UserGridStateDB> UserGridStates { get; set; }
        internal DbSet<GridViewDB> GridViews { get; set; }
        internal DbSet<UserHomeConfigDB> UserHomeConfigs { get; set; }
        internal DbSet<UserStateDB> UserStates { get; set; }
        internal DbSet<MenuPresetDB> MenuPresets { get; set; }
        internal DbSet<MenuAssignmentDB> MenuAssignments { get; set; }
        internal DbSet<MenuUserPrefDB> MenuUserPrefs { get; set; }

        // Beas Kalender
        internal DbSet<BeasKalenderDB> BeasKalenders { get; set; }

        // QC Order
        internal DbSet<QcOrderDB> QcOrders { get; set; }
        internal DbSet<QcOrderLineDB> QcOrderLines { get; set; }
        internal DbSet<QcOrderAttachmentDB> QcOrderAttachments { get; set; }

        // Interruption
        internal DbSet<InterruptionReasonDB> InterruptionReasons { get; set; }
        /// <summary>
        /// Each interruption is tied one-to-one to a ResourceDowntimes row by the pair AplatzId and
        /// IntNr, as set up in ConfigureSharedTables.
        /// </summary>
        internal DbSet<InterruptionDB> Interruptions { get; set; }

        // Reason for Scrap
        internal DbSet<ReasonForScrapDB> ReasonForScraps { get; set; }

        // Bill of Material (BOM) 
        internal DbSet<BillOfMaterialHeaderDB> BillOfMaterialHeaders { get; set; }

        // Routing 
        internal DbSet<RoutingHeaderDB> RoutingHeaders { get; set; }

        // ItemRoutingTool
        internal DbSet<ItemRoutingTUPADB> ItemRoutingTools { get; set; }

        // Tool 
        internal DbSet<ToolDB> Tools { get; set; }

        // Resource 
        internal DbSet<ResourceDB> Resources { get; set; }
        internal DbSet<ResourceConsumableDB> ResourceConsumables { get; set; }

        internal DbSet<ResourceCostRateDB> ResourceCostRates { get; set; }
        internal DbSet<ResourceCostRateHeadDB> ResourceCostRateHeads { get; set; }
        /// <summary>
        /// Code is the principal key that ProductionTimeDB.Typ points to.
        /// </summary>
        internal DbSet<TimeOperatorDB> TimeOperators { get; set; }
        /// <summary>
        /// WorkOrderRoutingDB has four separate optional links into this set, one for each of its
        /// time-type columns.
        /// </summary>
        internal DbSet<TimeTypeDB> TimeTypes { get; set; }
        internal DbSet<ProductionTypeDB> ProductionTypes { get; set; }
        internal DbSet<StatementCycleDB> StatementCycles { get; set; }
        internal DbSet<StationSetupDB> StationSetups { get; set; }
        internal DbSet<GoodsReceiptDB> GoodsReceipts { get; set; }
        internal DbSet<GoodsReceiptLineDB> GoodsReceiptLines { get; set; }

        internal DbSet<QcTemplateDB> QcTemplates { get; set; }
        internal DbSet<QcGroupDB> QcGroups { get; set; }
        internal DbSet<QcBlockageReasonDB> QcBlockageReasons { get; set; }
        internal DbSet<QcOrderMeasurementDB> QcOrderMeasurements { get; set; }
        /// <summary>
        /// Three flags are stored as J/N text, and each row links optionally to its work order,
        /// position, operation, personnel, resource and time operator.
        /// </summary>
        internal DbSet<ProductionTimeDB> ProductionTimes { get; set; }
        internal DbSet<TimeReceiptScrapDB> TimeReceiptScraps { get; set; }
        internal DbSet<QcValuationDB> QcValuations { get; set; }
        internal DbSet<QcInspectionPlanDB> QcInspectionPlans { get; set; }
        internal DbSet<QcInspectionPlanParallelPlanDB> QcInspectionPlanParallelPlans { get; set; }
        internal DbSet<QcInspectionPlanPositionDB> QcInspectionPlanPositions { get; set; }
        internal DbSet<QcInspectionPlanSamplingDB> QcInspectionPlanSamplings { get; set; }
        internal DbSet<QcReferenceDB> QcReferences { get; set; }
        /// <summary>
        /// Id is never generated by the database (see ConfigureManualKeys), so callers assign it
        /// before saving.
        /// </summary>
        internal DbSet<SessionDB> Sessions { get; set; }
        internal DbSet<PriorityDB> Priorities { get; set; }
        internal DbSet<MilestoneDB> Milestones { get; set; }
        /// <summary>
        /// Code is not generated; the caller supplies it before the row is inserted.
        /// </summary>
        internal DbSet<ManufacturerDB> Manufacturers { get; set; }

        /// <summary>
        /// The four analytics sets get database-generated Ids on insert, unlike Sessions and
        /// AuditLogs.
        /// </summary>
        internal DbSet<PageViewDB> AnalyticsPageViews { get; set; }
        internal DbSet<ApiCallDB> AnalyticsApiCalls { get; set; }
        internal DbSet<DailyAnalyticsDB> AnalyticsDaily { get; set; }
        internal DbSet<AnalyticsSyncDB> AnalyticsSyncs { get; set; }

        // Business Partner
        internal DbSet<BusinessPartnerDB> BusinessPartners { get; set; }
        internal DbSet<ContactPersonDB> ContactPersons { get; set; }
        internal DbSet<CountryDB> Countries { get; set; }
        internal DbSet<NumberingSeriesDB> NumberingSeries { get; set; }
        internal DbSet<ShippingTypeDB> ShippingTypes { get; set; }
        internal DbSet<CardGroupDB> CardGroups { get; set; }
        /// <summary>
        /// Id is generated by the database on insert, as for the analytics sets.
        /// </summary>
        internal DbSet<ErrorLogDB> ErrorLogs { get; set; }
        internal DbSet<SchemaVersionDB> SchemaVersions { get; set; }

        /// <summary>
        /// The only public entity set in this context; every other set is internal to the assembly.
        /// Its Id is generated by the database on insert.
        /// </summary>
        public DbSet<LegacyApiConnectionDB> LegacyApiConnections { get; set; }

        // Sales Order
        internal DbSet<SalesOrderDB> SalesOrders { get; set; }
        internal DbSet<SalesOrderLineDB> SalesOrderLines { get; set; }

        // Views
        internal DbSet<WorkOrderRoutingStatusDB> WorkOrderRoutingStatus { get; set; }

        // Sales Invoice
        internal DbSet<InvoiceDB> Invoices { get; set; }
        internal DbSet<InvoiceLineDB> InvoiceLines { get; set; }

        // Sales Credit Memo
        internal DbSet<SalesCreditMemoDB> SalesCreditMemos { get; set; }

        // Delivery Note
        internal DbSet<DeliveryDB> Deliveries { get; set; }

        // Sales Return
        internal DbSet<SalesReturnDB> SalesReturns { get; set; }

        // Purchase Invoice
        internal DbSet<PurchaseInvoiceDB> PurchaseInvoices { get; set; }

        // Purchase Credit Memo
        internal DbSet<PurchaseCreditMemoDB> PurchaseCreditMemos { get; set; }

        // Goods Receipt PO
        internal DbSet<GoodsReceiptPODB> GoodsReceiptPOs { get; set; }

        // Purchase Return
        internal DbSet<PurchaseReturnDB> PurchaseReturns { get; set; }
        internal DbSet<PurchaseReturnLineDB> PurchaseReturnLines { get; set; }

        // Warehouse Rule
        internal DbSet<WarehouseRuleLineDB> WarehouseRuleLines { get; set; }

        // Goods Issue
        internal DbSet<GoodsIssueDB> GoodsIssues { get; set; }
        internal DbSet<GoodsIssueLineDB> GoodsIssueLines { get; set; }

        // Stock Transfer
        internal DbSet<StockTransferDB> StockTransfers { get; set; }
        internal DbSet<StockTransferLineDB> StockTransferLines { get; set; }

        // Production Order
        internal DbSet<ProductionOrderDB> ProductionOrders { get; set; }

        // Inventory Revaluation
        internal DbSet<InventoryRevaluationDB> InventoryRevaluations { get; set; }

        // Inventory Transaction Log
        internal DbSet<InventoryTransactionLogDB> InventoryTransactionLogs { get; set; }
        internal DbSet<InventoryTransactionLogLineDB> InventoryTransactionLogLines { get; set; }

        // Batch Numbers
        internal DbSet<BatchNumberDB> BatchNumbers { get; set; }
        internal DbSet<BatchNumberWarehouseDB> BatchNumberWarehouses { get; set; }
        internal DbSet<BatchNumberBinDB> BatchNumberBins { get; set; }

        // Activities
        internal DbSet<ActivityDB> Activities { get; set; }
        internal DbSet<ActivityTypeDB> ActivityTypes { get; set; }

        // Serial Numbers
        internal DbSet<SerialNumberDB> SerialNumbers { get; set; }
        internal DbSet<SerialNumberWarehouseDB> SerialNumberWarehouses { get; set; }
        internal DbSet<SerialNumberBinDB> SerialNumberBins { get; set; }

        // SAP Users
        internal DbSet<SapUserDB> SapUsers { get; set; }
        internal DbSet<SapUserGroupDB> SapUserGroups { get; set; }
        internal DbSet<SapUserGroupMembershipDB> SapUserGroupMemberships { get; set; }

        // Permissions
        internal DbSet<PermissionDB> Permissions { get; set; }
        internal DbSet<GroupPermissionDB> GroupPermissions { get; set; }
        internal DbSet<UserPermissionDB> UserPermissions { get; set; }

        // Company Info
        internal DbSet<CompanyInfoDB> CompanyInfo { get; set; }

        // Inventory Movements (Lagerbewegungsdaten)
        internal DbSet<SapInventoryMovementDB> SapInventoryMovements { get; set; }
        internal DbSet<BeasInventoryMovementDB> BeasInventoryMovements { get; set; }

        // Purchase Order
        internal DbSet<PurchaseOrderDB> PurchaseOrders { get; set; }

        // Transfer Requests
        internal DbSet<TransferRequestDB> TransferRequests { get; set; }
        internal DbSet<TransferRequestLineDB> TransferRequestLines { get; set; }

        // WorkOrder Time Receipt (Fertigmeldung)
        internal DbSet<WorkOrderTimeReceiptDB> WorkOrderTimeReceipts { get; set; }

        // MRP
        internal DbSet<MaterialRequirementsHeaderDB> MaterialRequirementsHeaders { get; set; }
        internal DbSet<MaterialRequirementsLineDB> MaterialRequirementsLines { get; set; }

        internal DbSet<MrpScenarioDB> MrpScenarios { get; set; }
        internal DbSet<MrpDetailDB> MrpDetails { get; set; }
        internal DbSet<MrpResultDB> MrpResults { get; set; }
        internal DbSet<ItemSpecialPriceDB> ItemSpecialPrices { get; set; }
        internal DbSet<ItemSpecialPricePeriodDB> ItemSpecialPricePeriods { get; set; }
        internal DbSet<ItemSpecialPriceQuantityDB> ItemSpecialPriceQuantities { get; set; }
        internal DbSet<ItemAlternativeDB> ItemAlternatives { get; set; }

        internal DbSet<BeasSysSetupDB> BeasSysSetup { get; set; }
        internal DbSet<BeasWebSysSetupDB> BeasWebSysSetup { get; set; }

        internal DbSet<ItemGroupDB> ItemGroups { get; set; }

        /// <summary>
        /// Keyless BEASV_WORKORDER_POS view: rows are read-only and untracked, and no other entity
        /// can point to them.
        /// </summary>
        internal DbSet<WorkOrderPositionViewDB> WorkOrderPositionsView { get; set; }

        internal DbSet<BatchInWarehouseDB> BatchesInWarehouse { get; set; }
        internal DbSet<SerialInWarehouseDB> SerialsInWarehouse { get; set; }

        internal DbSet<BinLocationDB> BinLocations { get; set; }
        internal DbSet<BeasBinLocationDB> BeasBinLocations { get; set; }
        internal DbSet<BinLocationItemDB> BinLocationItems { get; set; }
        internal DbSet<BeasBinLocationItemDB> BeasBinLocationItems { get; set; }

        // Personnel
        internal DbSet<PersonnelDB> Personnel { get; set; }
        internal DbSet<PersonnelEditRightDB> PersonnelEditRights { get; set; }
        internal DbSet<PersonnelAccountPlanDB> PersonnelAccountPlans { get; set; }
        internal DbSet<BeasUserDB> BeasUsers { get; set; }
        internal DbSet<BeasWebProgramDB> BeasWebPrograms { get; set; }
        internal DbSet<BeasMenuGroupDB> BeasMenuGroups { get; set; }
        internal DbSet<BeasMenuEntryDB> BeasMenuEntries { get; set; }
        internal DbSet<BeasMenuPersDB> BeasMenuPers { get; set; }
        /// <summary>
        /// Stamps join optionally to their person by PersId, and Personnel.AttendanceStamps lists
        /// them. They also join a presence type by its Code.
        /// </summary>
        internal DbSet<AttendanceStampDB> AttendanceStamps { get; set; }
        internal DbSet<PresenceTypeDB> PresenceTypes { get; set; }

        internal DbSet<WageTypeDB> WageTypes { get; set; }

        internal DbSet<PersonnelGroupDB> PersonnelGroups { get; set; }

        internal DbSet<CostCarrierDB> CostCarriers { get; set; }

        internal DbSet<AbsenceTypeDB> AbsenceTypes { get; set; }

        internal DbSet<AbsenceTimeDB> AbsenceTimes { get; set; }

        internal DbSet<PeriodRuleDB> PeriodRules { get; set; }

        internal DbSet<PersonnelRuleWorkingTimeDB> PersonnelRuleWorkingTimes { get; set; }

        internal DbSet<PersonnelSpecialShiftDB> PersonnelSpecialShifts { get; set; }

        internal DbSet<MonthlyFiguresDB> MonthlyFigures { get; set; }

        internal DbSet<ShiftDefinitionDB> ShiftDefinitions { get; set; }
        internal DbSet<ShiftWorkHourDB> ShiftWorkHours { get; set; }
        internal DbSet<DayTemplateDB> DayTemplates { get; set; }

        internal DbSet<AttendanceReportDB> AttendanceReports { get; set; }
        internal DbSet<AttendanceReportLineDB> AttendanceReportLines { get; set; }

        internal DbSet<AttendanceTimeDB> AttendanceTimes { get; set; }
        internal DbSet<PersonnelDayTimeDB> PersonnelDayTimes { get; set; }

        // Audit
        internal DbSet<AuditLogDB> AuditLogs { get; set; }
        internal DbSet<AuditConfigDB> AuditConfigs { get; set; }

        // Resource Downtimes (SAP Gerätestillstände)
        internal DbSet<ResourceDowntimeDB> ResourceDowntimes { get; set; }
        internal DbSet<MaintenanceObjectDB> MaintenanceObjects { get; set; }
        internal DbSet<MaintenanceOrderDB> MaintenanceOrders { get; set; }
        internal DbSet<MaintenancePlanDB> MaintenancePlans { get; set; }
        internal DbSet<MaintenanceComponentDB> MaintenanceComponents { get; set; }
        internal DbSet<MaintenanceHistoryDB> MaintenanceHistories { get; set; }
        /// <summary>
        /// Number is never generated by the database; the caller assigns it before saving.
        /// </summary>
        internal DbSet<ChangeLogDB> ChangeLogs { get; set; }
        internal DbSet<ResourcePlanningDB> ResourcePlannings { get; set; }

        internal DbSet<ResourceTypeDB> ResourceTypes { get; set; }

        /// <summary>
        /// Principal of the one-to-one link from BeasKalenders on DateId, so each DateId value must
        /// be unique here.
        /// </summary>
        internal DbSet<FactoryCalendarDB> FactoryCalendars { get; set; }
        internal DbSet<ResourceLayerPlanDB> ResourceLayerPlans { get; set; }
        internal DbSet<ResourceLayerPlanPosDB> ResourceLayerPlanPositions { get; set; }

        internal DbSet<LocationDB> Locations { get; set; }

        internal DbSet<CostCenterDB> CostCenters { get; set; }

        /// <summary>
        /// TakeoverFlag is stored in the integer TAKEOVER column, and BookingId links each stamp
        /// one-to-one to a WorkOrderTimeReceipts row by ReceiptId.
        /// </summary>
        internal DbSet<WorkOrderTimeStampDB> WorkOrderTimeStamps { get; set; }
        /// <summary>
        /// Third tool table, using the same ToolCode-to-resource Code link as OperationTools and
        /// ItemRoutingTools.
        /// </summary>
        internal DbSet<WorkOrderRoutingTUPADB> WorkOrderRoutingTools { get; set; }

        internal DbSet<TransitTimeDB> TransitTimes { get; set; }

        #endregion Tables

        /// <summary>
        /// EF runs this once per model cache key, not once per context instance, so the provider
        /// and tenant columns read here are frozen into the cached model. The steps run in a fixed
        /// order because later ones override column names set earlier.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Decides which keys the caller supplies and which the database generates for ten
            // entities; no later step reconfigures those properties.
            ConfigureManualKeys(modelBuilder);
            ConfigureUomRelationships(modelBuilder);
            ConfigureItemRelationships(modelBuilder);
            ConfigureReservationRelationships(modelBuilder);
            ConfigureOperationRelationships(modelBuilder);
            ConfigureDalrorelRelationships(modelBuilder);
            ConfigurePersonnelRelationships(modelBuilder);
            // Defines one-to-one links without navigation properties, so a query that needs the
            // other side must join explicitly.
            ConfigureSharedTables(modelBuilder);
            // All J/N converters live in this step; the Y/N converters for GlAccount and the
            // integer TAKEOVER flag are configured inline below.
            ConfigureValueConversions(modelBuilder);
            // Maps four entities to views. The two marked keyless can only be queried and are
            // never tracked.
            ConfigureViewMappings(modelBuilder);
            ConfigureWorkOrderRelationships(modelBuilder);
            ConfigureBatchCalculationRelationships(modelBuilder);

            // HANA stores WorkOrderTimeStamp.TAKEOVER as INTEGER instead of bool
            modelBuilder.Entity<WorkOrderTimeStampDB>()
                .Property(x => x.TakeoverFlag)
                .HasColumnName("TAKEOVER")
                .HasConversion(v => v == true ? 1 : 0, v => v == 1);

            // GlAccount: MSSQL uses CHAR(1) 'Y'/'N', HANA uses VARCHAR(1) 'Y'/'N'
            modelBuilder.Entity<GlAccountDB>().Property(x => x.Postable).HasColumnName("Postable")
                .HasConversion(v => v == true ? "Y" : "N", v => v == "Y")
                .HasMaxLength(1);
            // Like Postable, the bool is written as "Y" or "N". On read it is compared with "Y"
            // exactly, without trimming, so a stored "y" or "Y " loads as false. The TAKEOVER
            // converter above follows the same rule: it writes 1 for true, and on read only 1
            // gives true.
            modelBuilder.Entity<GlAccountDB>().Property(x => x.IsWipAccount).HasColumnName("U_beas_wip")
                .HasConversion(v => v == true ? "Y" : "N", v => v == "Y")
                .HasMaxLength(1);

            // Runs after every regular mapping because a later HasColumnName call replaces an
            // earlier one. On HANA, the U_beas_ names set there replace the names the item and
            // document line entities had before.
            ConfigureHanaColumnMappings(modelBuilder);

            // Custom field shadow properties must be configured AFTER all regular
            // entities.
            ConfigureCustomFieldShadowProperties(modelBuilder);

            // Schema inspection entities (SYS.COLUMNS / INFORMATION_SCHEMA.COLUMNS)
            ConfigureSchemaInspection(modelBuilder);
        }

        /// <summary>
        /// Maps the DbColumnInfoDB schema-inspection entity to the system catalog view
        /// matching the current provider. HANA exposes SYS.TABLE_COLUMNS with uppercase
        /// column names; MSSQL exposes INFORMATION_SCHEMA.COLUMNS with lowercase names.
        /// </summary>
        private void ConfigureSchemaInspection(ModelBuilder modelBuilder)
        {
            // The entity has no key, so EF neither tracks nor saves these rows and they can only
            // be queried. It is configured last, so no earlier step can change its view mapping.
            modelBuilder.Entity<DbColumnInfoDB>(entity =>
            {
                entity.HasNoKey();

                // Every Provider value other than "HANA", not just "MSSQL", falls through to the
                // INFORMATION_SCHEMA mapping.
                if (beasDbOptions.Provider == "HANA")
                {
                    entity.ToView("TABLE_COLUMNS", "SYS");
                    // HANA calls the schema column SCHEMA_NAME and SQL Server calls it
                    // TABLE_SCHEMA; both feed SchemaName, so callers filter by schema the same way
                    // on either provider.
                    entity.Property(e => e.SchemaName).HasColumnName("SCHEMA_NAME");
                    entity.Property(e => e.TableName).HasColumnName("TABLE_NAME");
                    entity.Property(e => e.ColumnName).HasColumnName("COLUMN_NAME");
                    entity.Property(e => e.DataType).HasColumnName("DATA_TYPE_NAME");
                    entity.Property(e => e.MaxLength).HasColumnName("LENGTH");
                    entity.Property(e => e.IsNullable).HasColumnName("IS_NULLABLE");
                }
                else
                {
                    entity.ToView("COLUMNS", "INFORMATION_SCHEMA");
                    entity.Property(e => e.SchemaName).HasColumnName("TABLE_SCHEMA");
                    entity.Property(e => e.TableName).HasColumnName("TABLE_NAME");
                    entity.Property(e => e.ColumnName).HasColumnName("COLUMN_NAME");
                    entity.Property(e => e.DataType).HasColumnName("DATA_TYPE");
                    // On SQL Server, CHARACTER_MAXIMUM_LENGTH is null for non-character columns
                    // and -1 for max-length types, so code reading MaxLength has to allow for
                    // both.
                    entity.Property(e => e.MaxLength).HasColumnName("CHARACTER_MAXIMUM_LENGTH");
                    // Both catalogs report nullability as text but spell it differently, so
                    // comparing IsNullable against one provider's value works only on that
                    // provider.
                    entity.Property(e => e.IsNullable).HasColumnName("IS_NULLABLE");
                }
            });
        }

        /// <summary>
        /// Configures custom field columns as EF shadow properties on their entities.
        /// Must run AFTER all regular entity configurations to avoid breaking other entities.
        /// </summary>
        private void ConfigureCustomFieldShadowProperties(ModelBuilder modelBuilder)
        {
            // Without the model state service no tenant columns are looked up, and the model
            // carries only CLR-backed properties.
            if (customFieldModelState == null) return;

            // The set of columns depends on the tenant id, so the model built here is specific to
            // the tenant that was current when EF first built it for its cache key.
            foreach (var (entityType, columns) in customFieldModelState.GetTenantShadowColumns(GetTenantKeyForModelCache()))
            {
                // Entries for types not already in the model are skipped; calling Entity on them
                // would add them to the model as new entity types.
                if (modelBuilder.Model.FindEntityType(entityType) == null) continue;
                // Each column becomes a property of the given CLR type mapped to the column name
                // exactly as given. When no CLR member has that name it is a shadow property,
                // reachable only through EF.Property or the change tracker.
                foreach (var col in columns)
                    modelBuilder.Entity(entityType).Property(col.ClrType, col.PropertyName).HasColumnName(col.ColumnName);
            }
        }

        /// <summary>
        /// Configures three one-to-one links that have no navigation properties on either side.
        /// Each principal key named here must hold unique values.
        /// </summary>
        private static void ConfigureSharedTables(ModelBuilder modelBuilder)
        {
            // Interruption shares the Gerätestillstände table 1:1 —
            // same row, composite key (APlatzId + IntNr).
            modelBuilder.Entity<InterruptionDB>()
                .HasOne<ResourceDowntimeDB>()
                .WithOne()
                .HasForeignKey<InterruptionDB>(i => new { i.AplatzId, i.IntNr })
                .HasPrincipalKey<ResourceDowntimeDB>(r => new { r.ResourceCode, r.InternalNumber });

            // A time stamp's BookingId points at its time receipt's ReceiptId; because the link is
            // one-to-one, at most one stamp can reference each receipt.
            modelBuilder.Entity<WorkOrderTimeStampDB>()
                .HasOne<WorkOrderTimeReceiptDB>()
                .WithOne()
                .HasForeignKey<WorkOrderTimeStampDB>(s => s.BookingId)
                .HasPrincipalKey<WorkOrderTimeReceiptDB>(r => r.ReceiptId);

            // Both sides use DateId, so a Beas calendar day is matched to the factory calendar day
            // that has the same DateId value.
            modelBuilder.Entity<BeasKalenderDB>()
                .HasOne<FactoryCalendarDB>()
                .WithOne()
                .HasForeignKey<BeasKalenderDB>(b => b.DateId)
                .HasPrincipalKey<FactoryCalendarDB>(f => f.DateId);
        }

        /// <summary>
        /// After this method, the SAP unit's UomCode is both an alternate key and the foreign key
        /// of its one-to-one link, so it must be non-null and unique.
        /// </summary>
        private static void ConfigureUomRelationships(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<UnitOfMeasureSapDB>()
                .HasAlternateKey(u => u.UomCode);

            // The foreign key sits on the SAP unit and points to the Beas unit's UomCode, so
            // each code pairs with at most one row on either side.
            modelBuilder.Entity<UnitOfMeasureSapDB>()
                .HasOne(o => o.UnitOfMeasureBeas)
                .WithOne(o => o.UnitOfMeasureSap)
                .HasForeignKey<UnitOfMeasureSapDB>(b => b.UomCode)
                .HasPrincipalKey<UnitOfMeasureBeasDB>(o => o.UomCode);

            // No principal key is given, so UomEntry joins the unit's primary key, and Groups on
            // the unit is the inverse collection.
            modelBuilder.Entity<UomGroupLineDB>()
                .HasOne(o => o.UnitOfMeasure)
                .WithMany(o => o.Groups)
                .HasForeignKey(o => o.UomEntry);

            // WithMany has no argument, so a unit has no collection of its conversions.
            // FromUomCode joins UomCode, which therefore must be unique.
            modelBuilder.Entity<UomConversionDB>()
                .HasOne(c => c.FromUom)
                .WithMany()
                .HasForeignKey(c => c.FromUomCode)
                .HasPrincipalKey(u => u.UomCode);
        }

        /// <summary>
        /// Wires ItemDB to its version, units, dimension units and warehouse rule, and wires
        /// material lines to their unit, version and BOM header. Several links join on codes rather
        /// than primary keys, and every such principal key must be unique and non-null.
        /// </summary>
        private static void ConfigureItemRelationships(ModelBuilder modelBuilder)
        {
            // Properties pair by position: ItemCode with ItemCode and IVersionCode with Version.
            // An item with ItemCode A100 and IVersionCode 2 loads the version row with ItemCode
            // A100 and Version 2.
            modelBuilder.Entity<ItemDB>()
                .HasOne(d => d.IVersion)
                .WithOne(p => p.Item)
                .HasForeignKey<ItemDB>(d => new { d.ItemCode, d.IVersionCode })
                .HasPrincipalKey<ItemVersionDB>(p => new { p.ItemCode, p.Version });

            // InventoryUoMCode joins a unit's UomCode, with no inverse collection on the unit.
            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.InventoryUoM)
                .WithMany()
                .HasForeignKey(i => i.InventoryUoMCode)
                .HasPrincipalKey(u => u.UomCode);

            // Unlike InventoryUoM, which joins by UomCode, the counting unit joins by UomEntry, so
            // these two fields hold different identifiers of a unit.
            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.CountingUoMRef)
                .WithMany()
                .HasForeignKey(i => i.CountingUoMEntry)
                .HasPrincipalKey(u => u.UomEntry);

            // The five weight and dimension unit links name no principal key, so each joins the
            // unit's primary key; none has an inverse collection.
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

            // Declaring Code an alternate key up front makes it unique and non-null, which the
            // link from ItemDB below relies on.
            modelBuilder.Entity<WarehouseRuleDB>()
                .HasAlternateKey(w => w.Code);

            modelBuilder.Entity<ItemDB>()
                .HasOne(i => i.WareHouseRule)
                .WithMany()
                .HasForeignKey(i => i.WareHouseRuleCode)
                .HasPrincipalKey(w => w.Code);

            // The material's input unit joins by UomCode, like the item's inventory unit.
            modelBuilder.Entity<ItemMaterialDB>()
                .HasOne(i => i.InputUnit)
                .WithMany()
                .HasForeignKey(i => i.InputUnitCode)
                .HasPrincipalKey(u => u.UomCode);

            // Optional, so Include uses a left join and a material line whose pair matches no
            // version still loads. MaterialCode A200 with Version 1 joins the version row with
            // ItemCode A200 and Version 1.
            modelBuilder.Entity<ItemMaterialDB>()
                .HasOne(i => i.MaterialVersion)
                .WithMany()
                .HasForeignKey(i => new { i.MaterialCode, i.Version })
                .HasPrincipalKey(m => new { m.ItemCode, m.Version })
                .IsRequired(false);

            // Joins the line's ItemCode to the header's ItemCode, so all material lines of one
            // item share one header. The link is optional, so lines without a header still load.
            modelBuilder.Entity<ItemMaterialDB>()
                .HasOne(i => i.BomHeader)
                .WithMany()
                .HasForeignKey(i => i.ItemCode)
                .HasPrincipalKey(h => h.ItemCode)
                .IsRequired(false);

            // WhsCode joins the warehouse's primary key, with no inverse collection on the
            // warehouse.
            modelBuilder.Entity<ItemWarehouseDB>()
                .HasOne(iw => iw.Warehouse)
                .WithMany()
                .HasForeignKey(iw => iw.WhsCode);
        }

        private static void ConfigureReservationRelationships(ModelBuilder modelBuilder)
        {
            // Optional link from ItemCode to the item's primary key. Including Item therefore uses
            // a left join, and a reservation whose code matches no item is still returned.
            modelBuilder.Entity<ReservationDB>()
                .HasOne(r => r.Item)
                .WithMany()
                .HasForeignKey(r => r.ItemCode)
                .IsRequired(false);
        }

        private static void ConfigureOperationRelationships(ModelBuilder modelBuilder)
        {
            // Both links are optional and join codes: ResourceId joins the resource's Code, and
            // OperationType joins the type's Code. OperationType holds the code, while
            // OperationTypeEntity holds the loaded type.
            modelBuilder.Entity<OperationDB>()
                .HasOne(o => o.Resource)
                .WithMany()
                .HasForeignKey(o => o.ResourceId)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);

            modelBuilder.Entity<OperationDB>()
                .HasOne(o => o.OperationTypeEntity)
                .WithMany()
                .HasForeignKey(o => o.OperationType)
                .HasPrincipalKey(t => t.Code)
                .IsRequired(false);
        }

        private static void ConfigureDalrorelRelationships(ModelBuilder modelBuilder)
        {
            // The tool tables of item routing, operation and work order routing share one optional
            // link from ToolCode to a resource's Code, so a tool is resolved the same way in all
            // three.
            modelBuilder.Entity<ItemRoutingTUPADB>()
                .HasOne(t => t.Resource)
                .WithMany()
                .HasForeignKey(t => t.ToolCode)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);

            modelBuilder.Entity<OperationTUPADB>()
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
            // PersId is supplied by the caller: EF sends it on insert as set and does not expect
            // the database to generate it, the same rule WorkOrderDB.DocEntry follows.
            modelBuilder.Entity<PersonnelDB>()
                .Property(e => e.PersId)
                .ValueGeneratedNever();

            // The stamp's PersId joins the personnel primary key, and Personnel.AttendanceStamps
            // is the inverse. The link is optional, so a stamp without a matching person still
            // loads.
            modelBuilder.Entity<AttendanceStampDB>()
                .HasOne(s => s.Personnel)
                .WithMany(p => p.AttendanceStamps)
                .HasForeignKey(s => s.PersId)
                .IsRequired(false);

            // PresenceTypeCode joins the presence type's Code, not its primary key.
            modelBuilder.Entity<AttendanceStampDB>()
                .HasOne(s => s.PresenceTypeNav)
                .WithMany()
                .HasForeignKey(s => s.PresenceTypeCode)
                .HasPrincipalKey(pt => pt.Code)
                .IsRequired(false);
        }

        private static void ConfigureValueConversions(ModelBuilder modelBuilder)
        {
            // Each converter writes "J" for true and "N" for false. On read it trims spaces and
            // then compares with "J", so "J " loads as true while "Y" loads as false.
            modelBuilder.Entity<WorkOrderDB>()
                .Property(e => e.Closed)
                .HasConversion(v => v ? "J" : "N", v => v.Trim() == "J");

            modelBuilder.Entity<WorkOrderPositionDB>()
                .Property(e => e.Closed)
                .HasConversion(v => v ? "J" : "N", v => v.Trim() == "J");

            modelBuilder.Entity<WorkOrderDB>()
                .Property(e => e.Locked)
                .HasConversion(v => v ? "J" : "N", v => v.Trim() == "J");

            // Same J/N mapping built from an explicit ValueConverter object; it behaves like the
            // lambda form above.
            modelBuilder.Entity<WorkOrderMaterialDB>()
                .Property(e => e.Closed)
                .HasConversion(new ValueConverter<bool, string>(v => v ? "J" : "N", s => s.Trim() == "J"));

            modelBuilder.Entity<WorkOrderRoutingDB>()
                .Property(e => e.Closed)
                .HasConversion(new ValueConverter<bool, string>(v => v ? "J" : "N", s => s.Trim() == "J"));

            // The nullable flags follow the same J/N rule: true writes "J" and false writes "N".
            modelBuilder.Entity<ProductionTimeDB>()
                .Property(e => e.Abgkz)
                .HasConversion(new ValueConverter<bool?, string>(v => v == true ? "J" : "N", v => v.Trim() == "J"));

            // The only converter that also accepts "Y" on read. A stored "Y" loads as true, and if
            // the property is saved again it is written as "J".
            modelBuilder.Entity<ProductionTimeDB>()
                .Property(e => e.Auswaertsbearbeitung)
                .HasConversion(new ValueConverter<bool?, string>(v => v == true ? "J" : "N", v => v.Trim() == "J" || v.Trim() == "Y"));

            modelBuilder.Entity<ProductionTimeDB>()
                .Property(e => e.JournalEntry)
                .HasConversion(new ValueConverter<bool?, string>(v => v == true ? "J" : "N", v => v.Trim() == "J"));
        }

        private static void ConfigureWorkOrderRelationships(ModelBuilder modelBuilder)
        {
            // DocEntry is assigned by the caller, and EF includes it in the INSERT as set.
            modelBuilder.Entity<WorkOrderDB>()
                .Property(e => e.DocEntry)
                .ValueGeneratedNever();

            // WorkOrderStatusDB, MaintenanceStatusDB and ProjectStatusDB share BeasStatusDB's
            // table and are told apart by Type. WorkOrderStatuses reads rows with W,
            // MaintenanceStatuses rows with M and ProjectStatuses rows with H, and adding a status
            // writes the matching letter.
            modelBuilder.Entity<BeasStatusDB>()
                .HasDiscriminator(x => x.Type)
                .HasValue<WorkOrderStatusDB>("W")
                .HasValue<MaintenanceStatusDB>("M")
                .HasValue<ProjectStatusDB>("H");

            // StatusId on the work order joins the status's StatusId rather than its primary key.
            // The link is optional, so a work order with no status or an unknown one still loads.
            modelBuilder.Entity<WorkOrderDB>()
                .HasOne(w => w.StatusInfo)
                .WithMany()
                .HasForeignKey(w => w.StatusId)
                .HasPrincipalKey(s => s.StatusId)
                .IsRequired(false);

            // Operations of a position join on (DocEntry, LineNumber) against the position's
            // primary key, in the order of that key's properties.
            modelBuilder.Entity<WorkOrderPositionDB>()
                .HasMany(p => p.Operations)
                .WithOne(o => o.Position)
                .HasForeignKey(o => new { o.DocEntry, o.LineNumber })
                .IsRequired(false);

            // Three-part join by position: BelnrId with DocEntry, BelposId with LineNumber, and
            // PosId with PosId. A time row holding 500, 10 and 2 loads the operation with DocEntry
            // 500, LineNumber 10 and PosId 2.
            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.Operation)
                .WithMany()
                .HasForeignKey(p => new { p.BelnrId, p.BelposId, p.PosId })
                .HasPrincipalKey(o => new { o.DocEntry, o.LineNumber, o.PosId })
                .IsRequired(false);

            // Joins personnel by PersId on both sides; the link is optional.
            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.Personnel)
                .WithMany()
                .HasForeignKey(p => p.PersId)
                .HasPrincipalKey(p => p.PersId)
                .IsRequired(false);

            // APlatzId holds a resource's Code.
            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.Resource)
                .WithMany()
                .HasForeignKey(p => p.APlatzId)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);

            // BelnrId also feeds the Operation and Position links, and BelposId feeds both of
            // those. The three navigations share these columns and cannot point to different work
            // orders at once.
            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.WorkOrder)
                .WithMany()
                .HasForeignKey(p => p.BelnrId)
                .HasPrincipalKey(w => w.DocEntry)
                .IsRequired(false);

            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.Position)
                .WithMany()
                .HasForeignKey(p => new { p.BelnrId, p.BelposId })
                .HasPrincipalKey(o => new { o.DocEntry, o.LineNumber })
                .IsRequired(false);

            // Typ holds a time operator's Code.
            modelBuilder.Entity<ProductionTimeDB>()
                .HasOne(p => p.TimeOperator)
                .WithMany()
                .HasForeignKey(p => p.Typ)
                .HasPrincipalKey(t => t.Code)
                .IsRequired(false);

            // ResourceId joins a resource's Code, as in OperationDB.
            modelBuilder.Entity<WorkOrderRoutingDB>()
                .HasOne(o => o.Resource)
                .WithMany()
                .HasForeignKey(o => o.ResourceId)
                .HasPrincipalKey(r => r.Code)
                .IsRequired(false);

            // Each of the four time-type links below has its own foreign-key column but the same
            // principal Code, so one routing can point to up to four different time types.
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
        }

        private static void ConfigureViewMappings(ModelBuilder modelBuilder)
        {
            // Mapped to a view but not marked keyless, so it keeps a key and can take part in the
            // Position relationship below.
            modelBuilder.Entity<WorkOrderRoutingStatusDB>().ToView("BEASV_WORKORDER_ROUTING");

            modelBuilder.Entity<WorkOrderPositionViewDB>()
                .ToView("BEASV_WORKORDER_POS")
                .HasNoKey();

            // Read from the B1_OinmWithBinTransfer view instead of a table; as with every view
            // mapping, migrations do not create it.
            modelBuilder.Entity<SapInventoryMovementDB>().ToView("B1_OinmWithBinTransfer");

            modelBuilder.Entity<WorkOrderCalculationHeaderDB>()
                .ToView("BEAS_FTPOS_SCHEMA_HEADER")
                .HasNoKey();

            // Links each routing status to its position by (DocEntry, LineNumber), and
            // RoutingStatuses is the position's collection. The link is optional, so statuses
            // without a position still load.
            modelBuilder.Entity<WorkOrderRoutingStatusDB>()
                .HasOne(r => r.Position)
                .WithMany(p => p.RoutingStatuses)
                .HasForeignKey(r => new { r.DocEntry, r.LineNumber })
                .IsRequired(false);
        }

        private static void ConfigureBatchCalculationRelationships(ModelBuilder modelBuilder)
        {
            // HeaderId on the price joins HeaderId on the header, which must therefore be unique
            // on the header side.
            modelBuilder.Entity<CalculationPriceDB>()
                .HasOne(p => p.Header)
                .WithMany()
                .HasForeignKey(p => p.HeaderId)
                .HasPrincipalKey(h => h.HeaderId)
                .IsRequired(false);

            // The header's Id property serves as the foreign key to BatchCalculation, so a header
            // matches the calculation whose key equals its Id.
            modelBuilder.Entity<BatchCalculationHeaderDB>()
                .HasOne(h => h.BatchCalculation)
                .WithMany()
                .HasForeignKey(h => h.Id)
                .IsRequired(false);
        }

        private static void ConfigureManualKeys(ModelBuilder modelBuilder)
        {
            // HANA columns have no DB-level AUTO_INCREMENT → EF generates native INSERT
            // without the column, causing NOT NULL violations. Treat these as client-generated.
            modelBuilder.Entity<SessionDB>().Property(e => e.Id).ValueGeneratedNever();
            // Like the session Id, these keys must be set before SaveChanges. EF sends an unset
            // key as its type's default value, so a second unset row would repeat it.
            modelBuilder.Entity<ManufacturerDB>().Property(e => e.Code).ValueGeneratedNever();
            modelBuilder.Entity<AuditLogDB>().Property(e => e.Id).ValueGeneratedNever();
            modelBuilder.Entity<ChangeLogDB>().Property(e => e.Number).ValueGeneratedNever();
            // The remaining six are store-generated: while the key still holds its default value,
            // EF leaves it out of the INSERT and reads the generated value back.
            modelBuilder.Entity<PageViewDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<ApiCallDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<DailyAnalyticsDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<AnalyticsSyncDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<ErrorLogDB>().Property(e => e.Id).ValueGeneratedOnAdd();
            modelBuilder.Entity<LegacyApiConnectionDB>().Property(e => e.Id).ValueGeneratedOnAdd();
        }

        private void ConfigureHanaColumnMappings(ModelBuilder modelBuilder)
        {
            // Applies only to HANA; on other providers these properties keep the column names
            // configured before this step.
            if (beasDbOptions.Provider != "HANA") return;

            // Item properties are renamed to U_beas_ user-defined columns; each line replaces the
            // column name of one property outright.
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
            modelBuilder.Entity<ItemDB>().Property(i => i.CalculationPrice).HasColumnName("U_beas_kalk_pr");
            modelBuilder.Entity<ItemDB>().Property(i => i.ProductionUoM).HasColumnName("U_beas_me_verbr");
            modelBuilder.Entity<ItemDB>().Property(i => i.MatchCode).HasColumnName("U_beas_match");
            modelBuilder.Entity<ItemDB>().Property(i => i.SA).HasColumnName("U_beas_sa");

            // GoodsReceiptLine
            modelBuilder.Entity<GoodsReceiptLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            // WoId, WoPosId and WoOperationId map to the same three column names on each document
            // line type here, so all six line types store work order, position and operation ids
            // in identically named columns.
            modelBuilder.Entity<GoodsReceiptLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<GoodsReceiptLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");

            // PurchaseOrderLine
            modelBuilder.Entity<PurchaseOrderLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<PurchaseOrderLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<PurchaseOrderLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");
            // Only the purchase order line also maps a pack count column.
            modelBuilder.Entity<PurchaseOrderLineDB>().Property(x => x.UnitsPerQuantity).HasColumnName("U_beas_anz_pack");

            // PurchaseReturnLine
            modelBuilder.Entity<PurchaseReturnLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<PurchaseReturnLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<PurchaseReturnLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");

            // PurchaseInvoiceLine
            modelBuilder.Entity<PurchaseInvoiceLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<PurchaseInvoiceLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<PurchaseInvoiceLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");

            // TransferRequestLine
            modelBuilder.Entity<TransferRequestLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<TransferRequestLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<TransferRequestLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");

            // StockTransferLine
            modelBuilder.Entity<StockTransferLineDB>().Property(x => x.WoId).HasColumnName("U_beas_belnrid");
            modelBuilder.Entity<StockTransferLineDB>().Property(x => x.WoPosId).HasColumnName("U_beas_belposid");
            modelBuilder.Entity<StockTransferLineDB>().Property(x => x.WoOperationId).HasColumnName("U_beas_posid");

            // SalesOrderLine
            modelBuilder.Entity<SalesOrderLineDB>().Property(x => x.UVonLag).HasColumnName("U_beas_von_lag");

            // InvoiceLine
            modelBuilder.Entity<InvoiceLineDB>().Property(x => x.UVonLag).HasColumnName("U_beas_von_lag");

            // CANCELED: MSSQL is CHAR(1) 'Y'/'N', HANA is VARCHAR(1) 'Y'/'N'
            modelBuilder.Entity<GoodsReceiptDB>().Property(x => x.Canceled).HasColumnName("CANCELED");
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            base.ConfigureConventions(configurationBuilder);
            // Every decimal property gets precision 19 and scale 6 unless it sets its own. That
            // allows 13 digits before the decimal point and 6 after, so 1234567890123.123456 fits
            // but a seventh decimal place does not.
            configurationBuilder.Properties<decimal>()
                .HavePrecision(19, 6);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // When options already configure a provider, everything below is skipped, including
            // the interceptors, the replaced model cache key factory and the warning settings.
            if (optionsBuilder.IsConfigured) return;

            var provider = beasDbOptions.Provider;
            // Rebuilt on every configure from the provider, the options and the current tenant id,
            // so each context instance connects to the database of the tenant that is current at
            // that moment.
            var connectionString = Formatters.BuildConnectionString(provider, beasDbOptions, tenantProvider.GetTenantId());

            // Provider names are compared exactly, so "mssql" or a null Provider reaches the throw
            // below.
            if (provider == "MSSQL")
            {
                optionsBuilder.UseSqlServer(connectionString, o =>
                {
                    // Level 120 makes EF emit SQL that a level-120 database accepts, leaving out
                    // translations that need newer levels, such as OPENJSON.
                    o.UseCompatibilityLevel(120);
                });
            }
            else if (provider == "HANA")
            {
                optionsBuilder.UseHana(connectionString, o =>
                {
                    // Zero or a negative value leaves the provider's default command timeout in
                    // place.
                    if (beasDbOptions.HanaCommandTimeoutSeconds > 0)
                        o.CommandTimeout(beasDbOptions.HanaCommandTimeoutSeconds);
                });

                // The two HANA interceptors are static, so one instance of each serves every
                // context and tenant; any state they keep is shared across all of them.
                optionsBuilder.AddInterceptors(SharedHanaCommandInterceptor, SharedHanaQueryExpressionInterceptor);
            }
            else
            {
                // Reached for any other Provider value, before any connection or interceptor is
                // set up.
                throw new NotSupportedException($"Unsupported database provider: {provider}");
            }

            // Use custom model cache key to support tenant-specific shadow property caching
            optionsBuilder.ReplaceService<IModelCacheKeyFactory, CustomFieldModelCacheKeyFactory>();

            // Registered after the HANA interceptors, and only when one was injected.
            if (auditInterceptor != null)
                optionsBuilder.AddInterceptors(auditInterceptor);

            if (webhookEventInterceptor != null)
                optionsBuilder.AddInterceptors(webhookEventInterceptor);

            optionsBuilder.ConfigureWarnings(w =>
            {
                // Connection and command failures are logged at Debug instead of EF's default
                // level; the exceptions still reach the caller.
                w.Log((RelationalEventId.ConnectionError, LogLevel.Debug),
                      (RelationalEventId.CommandError, LogLevel.Debug));

                // Suppresses EF's warning about optional dependents that have no required
                // non-shared property to show whether they exist.
                w.Ignore(RelationalEventId.OptionalDependentWithoutIdentifyingPropertyWarning);
                // Suppresses the warning EF raises once it has built more than twenty internal
                // service providers.
                w.Ignore(CoreEventId.ManyServiceProvidersCreatedWarning);
                // Silences the SQL Server provider's warning about decimal properties used in
                // keys.
                w.Ignore(SqlServerEventId.DecimalTypeKeyWarning);
            });
        }

        /// <summary>
        /// Created once, when the class is first used, and reused by every HANA-configured context
        /// through OnConfiguring.
        /// </summary>
        private static readonly HanaCommandInterceptor SharedHanaCommandInterceptor = new HanaCommandInterceptor();
        private static readonly HanaQueryExpressionInterceptor SharedHanaQueryExpressionInterceptor = new HanaQueryExpressionInterceptor();
    }
}
