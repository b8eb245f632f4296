/*
 * Builds the OData model's catalogue of addressable collections by registering DTO classes, each
 * under a public entity-set name, on an ODataConventionModelBuilder. The single method receives a
 * builder from its caller and only changes that builder's configuration. Each EntitySet call adds
 * a named collection and also an entity type for the DTO, whose properties and key the convention
 * builder infers when the model is generated. Two HasKey calls set keys explicitly, and three
 * ComplexType calls add keyless structured types. The using directives are there so the DTO names
 * below resolve, and one can be dropped only when none of its DTOs is registered.
 */
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.AccessGroup;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.ApsScenario;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Models.Batch;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.CalculationScript;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.Complaint.ComplaintAttachment;
using BeasBusiness.Models.Complaint.ComplaintOriginLine;
using BeasBusiness.Models.Complaint.ComplaintPersonnelLine;
using BeasBusiness.Models.Complaint.ComplaintTypeLine;
using BeasBusiness.Models.ComplaintOrigin;
using BeasBusiness.Models.ComplaintType;
using BeasBusiness.Models.ContactPerson;
using BeasBusiness.Models.Country;
using BeasBusiness.Models.CostCarrier;
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Models.CustomerEquipmentCard;
using BeasBusiness.Models.ExpirationDefinition;
using BeasBusiness.Models.Forecast;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.Currency;
using BeasBusiness.Models.Item.ItemGroup;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemPriceList;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.ItemAlternative;
using BeasBusiness.Models.ItemPrice;
using BeasBusiness.Models.ItemProperty;
using BeasBusiness.Models.Location;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Language;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using BeasBusiness.Models.Maintenance.ExternalMaintenance;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Models.Milestone;
using BeasBusiness.Models.MonthlyFigures;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.NumberingSeries;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.PersonnelGroup;
using BeasBusiness.Models.PersonnelOrders;
using BeasBusiness.Models.PostCalculation;
using BeasBusiness.Models.PostCalculation.PostCalculationResult;
using BeasBusiness.Models.PostCalculation.PostCalculationResultLine;
using BeasBusiness.Models.PostCalculation.PostCalculationRun;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.Priority;
using BeasBusiness.Models.ProductConfiguration;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.PurchaseRequest;
using BeasBusiness.Models.QcBatchToVerify;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Models.QcSample;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Models.RepairType;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Models.Resource.ResourceType;
using BeasBusiness.Models.Resource.TransitTime;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.Serial;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.ShippingType;
using BeasBusiness.Models.ShipToAddress;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Models.TimeTypeGroup;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
using BeasBusiness.Models.Views.ActiveWorkOrderTime;
using BeasBusiness.Models.Views.ItemSupplier;
using BeasBusiness.Models.Views.MrpCurrentIncome;
using BeasBusiness.Models.Views.MrpItemWarehouse;
using BeasBusiness.Models.Views.MrpResourceUtilization;
using BeasBusiness.Models.Views.WoReservationDemand;
using BeasBusiness.Models.Views.WoReservationStock;
using BeasBusiness.Models.WageType;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.ProjectStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionList;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;

namespace BeasBusiness.Data;

public static partial class ODataEdmModel
{
    /// <summary>
    /// Adds configuration and returns nothing, so it has effect only on models produced from this
    /// builder after it runs; an IEdmModel built earlier from the same builder will not contain
    /// these sets. A null builder fails with a NullReferenceException on the first call, before
    /// anything is registered. The calls are independent registrations: apart from the two
    /// EntityType calls, which must follow their own EntitySet, moving a line changes no behaviour.
    /// </summary>
    private static void RegisterRenrizaEntitySets(ODataConventionModelBuilder modelBuilder)
    {
        // The string is the entity-set name that clients put after the service root, for example a
        // GET on .../Items, and it is also the name shown in the $metadata document, so renaming
        // it changes the public URL. No key is set for most DTOs here, so the convention builder
        // must find one on the class, from a [Key] attribute or a property named Id or named as
        // the type followed by Id. A DTO with no key found makes model generation fail for its
        // set.
        modelBuilder.EntitySet<ItemDto>("Items");
        modelBuilder.EntitySet<ItemVersionDto>("ItemVersions");
        modelBuilder.EntitySet<ItemVersionStatusDto>("ItemVersionStatuses");
        modelBuilder.EntitySet<ItemMaterialDto>("ItemMaterials");
        modelBuilder.EntitySet<ItemRoutingDto>("ItemRoutings");
        modelBuilder.EntitySet<RawMaterialDto>("RawMaterials");
        modelBuilder.EntitySet<MrpScenarioDto>("MrpScenarios");
        modelBuilder.EntitySet<ForecastDto>("Forecasts");
        modelBuilder.EntitySet<ItemPropertyDto>("ItemProperties");
        modelBuilder.EntitySet<ApsScenarioDto>("ApsScenarios");
        modelBuilder.EntitySet<MrpResultDto>("MrpResults");
        // Several DTOs here come from the Views namespaces, yet they are registered exactly like
        // the rest. Nothing in this model marks any set as read-only, so any limit on writes has
        // to be enforced by whatever serves the set.
        modelBuilder.EntitySet<MrpResourceUtilizationDto>("MrpResourceUtilizations");
        modelBuilder.EntitySet<MrpDetailDto>("MrpDetails");
        modelBuilder.EntitySet<ItemPriceDto>("ItemPrices");
        modelBuilder.EntitySet<MrpOrderDto>("MrpOrders");
        // MrpOrderDto is registered a second time, under ProductionRequests. Both sets share one
        // entity type, and so one property list and one key, but they are separate collections
        // with separate URLs. Serving one name does not serve the other. Any change to MrpOrderDto
        // reaches both sets, so giving only ProductionRequests a different shape would need a
        // distinct DTO type.
        modelBuilder.EntitySet<MrpOrderDto>("ProductionRequests");
        modelBuilder.EntitySet<PurchaseRequestDto>("PurchaseRequests");
        // This name is singular, unlike most others, and clients must address it exactly as
        // written. Changing it to MrpCurrentIncomes would change the URL and the metadata name.
        modelBuilder.EntitySet<MrpCurrentIncomeDto>("MrpCurrentIncome");
        modelBuilder.EntitySet<MrpItemWarehouseDto>("MrpItemWarehouses");
        modelBuilder.EntitySet<ItemSupplierDto>("ItemSuppliers");
        modelBuilder.EntitySet<ItemAlternativeDto>("ItemAlternatives");
        modelBuilder.EntitySet<OperationDto>("Operations");
        modelBuilder.EntitySet<OperationTypeDto>("OperationTypes");
        modelBuilder.EntitySet<CurrencyDto>("Currencies");
        modelBuilder.EntitySet<MaterialGroupDto>("MaterialGroups");
        modelBuilder.EntitySet<MaterialGroupSurchargeDto>("MaterialGroupSurcharges");
        modelBuilder.EntitySet<ScrapTableDto>("ScrapTables");
        modelBuilder.EntitySet<ScrapTableValueDto>("ScrapTableValues");
        // Declares ScrapTableRangeDto as a complex type rather than an entity. Its values appear
        // inside the payload of whatever property holds them, and it has no entity set, no key and
        // no URL of its own. Registering it explicitly keeps it keyless even if the class had a
        // property that key conventions would pick up.
        modelBuilder.ComplexType<ScrapTableRangeDto>();
        modelBuilder.EntitySet<CalculationSchemaDto>("CalculationSchemas");
        modelBuilder.EntitySet<ExpirationDefinitionDto>("ExpirationDefinitions");
        modelBuilder.EntitySet<GlAccountDto>("GlAccounts");
        modelBuilder.EntitySet<BatchCalculationDto>("BatchCalculations");
        modelBuilder.EntitySet<BatchCalculationHeaderDto>("BatchCalculationHeaders");
        modelBuilder.EntitySet<CalculationPriceDto>("CalculationPrices");
        modelBuilder.EntitySet<CalculationPriceSchemaDto>("CalculationPriceSchemas");
        modelBuilder.EntitySet<PriceListDto>("PriceLists");
        modelBuilder.EntitySet<ItemPriceListDto>("ItemPriceLists");
        modelBuilder.EntitySet<OverheadCostDto>("OverheadCosts");
        modelBuilder.EntitySet<CalculationScriptDto>("CalculationScripts");
        modelBuilder.EntitySet<UnitOfMeasureDto>("UnitsOfMeasure");
        modelBuilder.EntitySet<UomGroupDto>("UomGroups");
        modelBuilder.EntitySet<WarehouseDto>("Warehouses");
        modelBuilder.EntitySet<BinLocationDto>("BinLocations");
        modelBuilder.EntitySet<WarehouseRuleDto>("WarehouseRules");
        modelBuilder.EntitySet<WarehouseRuleLineDto>("WarehouseRuleLines");
        modelBuilder.EntitySet<ItemWarehouseDto>("ItemWarehouses");
        modelBuilder.EntitySet<WorkOrderDto>("WorkOrders");
        modelBuilder.EntitySet<WorkOrderPositionDto>("WorkOrderPositions");
        modelBuilder.EntitySet<WorkOrderPositionParameterDto>("WorkOrderPositionParameters");
        // WorkOrderPositionList is singular although its DTO sits beside plural sets. Clients
        // depend on the exact string, so it is kept as written.
        modelBuilder.EntitySet<WorkOrderPositionListDto>("WorkOrderPositionList");
        modelBuilder.EntitySet<WorkOrderRoutingDto>("WorkOrderRoutings");
        // These four work-order routing sub-sets use singular names with no trailing s, and the
        // matching item-routing and operation groups further down follow the same pattern. Each
        // set has its own DTO type, so the three groups share no entity type and a change to one
        // DTO affects only its own set.
        modelBuilder.EntitySet<WorkOrderRoutingToolDto>("WorkOrderRoutingTool");
        modelBuilder.EntitySet<WorkOrderRoutingUtilityDto>("WorkOrderRoutingUtility");
        modelBuilder.EntitySet<WorkOrderRoutingParallelDto>("WorkOrderRoutingParallel");
        modelBuilder.EntitySet<WorkOrderRoutingAlternativeDto>("WorkOrderRoutingAlternative");
        modelBuilder.EntitySet<WorkOrderMaterialDto>("WorkOrderMaterials");
        modelBuilder.EntitySet<WorkOrderStatusDto>("WorkOrderStatuses");
        modelBuilder.EntitySet<ProjectStatusDto>("ProjectStatuses");
        modelBuilder.EntitySet<PrecalculationDto>("Precalculations");
        modelBuilder.EntitySet<PrecalculationStructureDto>("PrecalculationStructures");
        modelBuilder.EntitySet<ShortVariantDto>("ShortVariants");
        modelBuilder.EntitySet<ProductConfigurationDto>("ProductConfigurations");
        modelBuilder.EntitySet<MaintenanceStatusDto>("MaintenanceStatuses");
        modelBuilder.EntitySet<WorkOrderCalculationSchemaDto>("WorkOrderCalculationSchemas");
        modelBuilder.EntitySet<WorkOrderCalculationHeaderDto>("WorkOrderCalculationHeaders");
        modelBuilder.EntitySet<PostCalculationDto>("PostCalculations");
        modelBuilder.EntitySet<PostCalculationRunDto>("PostCalculationRuns");
        modelBuilder.EntitySet<PostCalculationResultDto>("PostCalculationResults");
        modelBuilder.EntitySet<PostCalculationResultLineDto>("PostCalculationResultLines");
        modelBuilder.EntitySet<ContactPersonDto>("ContactPersons");
        modelBuilder.EntitySet<CountryDto>("Countries");
        modelBuilder.EntitySet<ItemGroupDto>("ItemGroups");
        modelBuilder.EntitySet<NumberingSeriesDto>("NumberingSeries");
        modelBuilder.EntitySet<ShippingTypeDto>("ShippingTypes");
        modelBuilder.EntitySet<ReservationDto>("Reservations");
        modelBuilder.EntitySet<ResourceDto>("Resources");
        modelBuilder.EntitySet<ResourceGroupDto>("ResourceGroups");
        modelBuilder.EntitySet<ResourceAllocationDto>("ResourceAllocations");
        modelBuilder.EntitySet<ResourceCalendarDto>("ResourceCalendars");
        modelBuilder.EntitySet<BeasJournalDto>("BeasJournals");
        modelBuilder.EntitySet<QcOrderDto>("QcOrders");
        modelBuilder.EntitySet<QcOrderLineDto>("QcOrderLines");
        modelBuilder.EntitySet<InterruptionReasonDto>("InterruptionReasons");
        modelBuilder.EntitySet<InterruptionDto>("Interruptions");
        modelBuilder.EntitySet<ReasonForScrapDto>("ReasonForScraps");
        modelBuilder.EntitySet<BillOfMaterialHeaderDto>("BillOfMaterialHeaders");
        modelBuilder.EntitySet<RoutingHeaderDto>("RoutingHeaders");
        // Same four-way split as the work-order routing sets, here for item routings. The DTOs
        // come from their own namespace, so their shapes and keys are inferred separately from the
        // work-order versions.
        modelBuilder.EntitySet<ItemRoutingToolDto>("ItemRoutingTool");
        modelBuilder.EntitySet<ItemRoutingUtilityDto>("ItemRoutingUtility");
        modelBuilder.EntitySet<ItemRoutingParallelDto>("ItemRoutingParallel");
        modelBuilder.EntitySet<ItemRoutingAlternativeDto>("ItemRoutingAlternative");
        modelBuilder.EntitySet<ToolDto>("Tools");
        modelBuilder.EntitySet<TimeOperatorDto>("TimeOperators");
        modelBuilder.EntitySet<TimeTypeDto>("TimeTypes");
        modelBuilder.EntitySet<TimeTypeGroupDto>("TimeTypeGroups");
        modelBuilder.EntitySet<ProductionTypeDto>("ProductionTypes");
        modelBuilder.EntitySet<StatementCycleDto>("StatementCycles");
        // Third instance of the tool, utility, parallel and alternative split, this time for
        // operations. Names are singular here as well.
        modelBuilder.EntitySet<OperationToolDto>("OperationTool");
        modelBuilder.EntitySet<OperationUtilityDto>("OperationUtility");
        modelBuilder.EntitySet<OperationParallelDto>("OperationParallel");
        modelBuilder.EntitySet<OperationAlternativeDto>("OperationAlternative");
        modelBuilder.EntitySet<QcTemplateDto>("QcTemplates");
        modelBuilder.EntitySet<QcGroupDto>("QcGroups");
        modelBuilder.EntitySet<QcBlockageReasonDto>("QcBlockageReasons");
        modelBuilder.EntitySet<RepairTypeDto>("RepairTypes");
        modelBuilder.EntitySet<ComplaintOriginDto>("ComplaintOrigins");
        modelBuilder.EntitySet<ComplaintTypeDto>("ComplaintTypes");
        modelBuilder.EntitySet<ComplaintDto>("Complaints");
        modelBuilder.EntitySet<ComplaintTypeLineDto>("ComplaintTypeLines");
        modelBuilder.EntitySet<ComplaintOriginLineDto>("ComplaintOriginLines");
        modelBuilder.EntitySet<ComplaintPersonnelLineDto>("ComplaintPersonnelLines");
        modelBuilder.EntitySet<ComplaintAttachmentDto>("ComplaintAttachments");
        modelBuilder.EntitySet<QcValuationDto>("QcValuations");
        modelBuilder.EntitySet<QcInspectionPlanDto>("QcInspectionPlans");
        modelBuilder.EntitySet<QcInspectionPlanPositionDto>("QcInspectionPlanPositions");
        modelBuilder.EntitySet<QcInspectionPlanSamplingDto>("QcInspectionPlanSamplings");
        modelBuilder.EntitySet<QcInspectionPlanParallelPlanDto>("QcInspectionPlanParallelPlans");
        modelBuilder.EntitySet<QcReferenceDto>("QcReferences");
        modelBuilder.EntitySet<QcSampleDto>("QcSamples");
        modelBuilder.EntitySet<QcBatchToVerifyDto>("QcBatchesToVerify");
        // Stock-style sets are registered as ordinary entity sets, so they too need a key the
        // convention builder can find on each DTO.
        modelBuilder.EntitySet<BatchStockDto>("BatchStocks");
        modelBuilder.EntitySet<BatchWarehouseStockDto>("BatchWarehouseStocks");
        modelBuilder.EntitySet<SerialStockDto>("SerialStocks");
        modelBuilder.EntitySet<PriorityDto>("Priorities");
        modelBuilder.EntitySet<MilestoneDto>("Milestones");
        modelBuilder.EntitySet<UomConversionDto>("UomConversions");
        modelBuilder.EntitySet<ManufacturerDto>("Manufacturers");
        modelBuilder.EntitySet<WeightUnitDto>("WeightUnits");
        modelBuilder.EntitySet<ResourceDowntimeDto>("ResourceDowntimes");
        modelBuilder.EntitySet<ResourceCostRateHeadDto>("ResourceCostRateHeads");
        modelBuilder.EntitySet<MaintenanceObjectDto>("MaintenanceObjects");
        modelBuilder.EntitySet<InternalMaintenanceDto>("InternalMaintenances");
        modelBuilder.EntitySet<ExternalMaintenanceDto>("ExternalMaintenances");
        modelBuilder.EntitySet<MaintenanceOrderDto>("MaintenanceOrders");
        modelBuilder.EntitySet<MaintenancePlanDto>("MaintenancePlans");
        modelBuilder.EntitySet<MaintenanceHistoryDto>("MaintenanceHistories");
        modelBuilder.EntitySet<SerialNumberDto>("SerialNumbers");
        modelBuilder.EntitySet<BatchNumberDto>("BatchNumbers");
        // Names AbsEntry as the key of BatchNumberDto, so the convention builder does not have to
        // find one on the class. EntityType<BatchNumberDto>() returns the same type configuration
        // the previous line created, so the key applies to the type behind BatchNumbers. If
        // AbsEntry is an integer, one batch number is addressed as BatchNumbers(7).
        modelBuilder.EntityType<BatchNumberDto>().HasKey(e => e.AbsEntry);
        modelBuilder.EntitySet<CustomerEquipmentCardDto>("CustomerEquipmentCards");
        modelBuilder.EntitySet<ResourcePlanningDto>("ResourcePlannings");
        modelBuilder.EntitySet<ResourceTypeDto>("ResourceTypes");
        modelBuilder.EntitySet<ResourceLayerPlanDto>("ResourceLayerPlans");
        modelBuilder.EntitySet<TransitTimeDto>("TransitTimes");
        modelBuilder.EntitySet<LocationDto>("Locations");
        modelBuilder.EntitySet<LanguageLookupDto>("Languages");
        modelBuilder.EntitySet<BusinessPlaceDto>("BusinessPlaces");
        modelBuilder.EntitySet<ProjectDto>("Projects");
        modelBuilder.EntitySet<ProjectTaskDto>("ProjectTasks");
        modelBuilder.EntitySet<ShipToAddressDto>("ShipToAddresses");
        modelBuilder.EntitySet<CostCenterDto>("CostCenters");
        modelBuilder.EntitySet<AccessGroupDto>("AccessGroups");
        modelBuilder.EntitySet<SalesOrderDto>("SalesOrders");
        modelBuilder.EntitySet<InvoiceDto>("Invoices");
        modelBuilder.EntitySet<BusinessPartnerDto>("BusinessPartners");
        modelBuilder.EntitySet<ProductionTimeDto>("ProductionTimes");
        // The set name is the bare noun Personnel, with no plural form. Clients use it exactly as
        // it stands.
        modelBuilder.EntitySet<PersonnelDto>("Personnel");
        modelBuilder.EntitySet<ActiveWorkOrderTimeDto>("ActiveWorkOrderTimes");
        modelBuilder.EntitySet<WoReservationDemandDto>("WoReservationDemands");
        modelBuilder.EntitySet<WoReservationStockDto>("WoReservationStocks");
        modelBuilder.EntitySet<UnreservedStockDto>("UnreservedStocks");
        modelBuilder.EntitySet<InventoryTransactionProjectDto>("InventoryTransactionProjects");
        modelBuilder.EntitySet<OpenPurchaseOrderLineDto>("OpenPurchaseOrderLines");
        // Sets a composite key of DocEntry and LineNum for OpenPurchaseOrderLineDto. Neither
        // property alone identifies a line, so both must appear in a key lookup. With integer
        // values the lookup reads OpenPurchaseOrderLines(DocEntry=10,LineNum=0). Because the parts
        // are named in the URL, their order there does not matter. The anonymous type's member
        // order only sets the order in which the key properties are listed in the metadata.
        modelBuilder.EntityType<OpenPurchaseOrderLineDto>().HasKey(e => new { e.DocEntry, e.LineNum });
        // CostCenterDto, already behind CostCenters, is registered again under
        // InventoryTransactionCostCenters. Both sets share one entity type and key, so a change to
        // CostCenterDto alters the shape of both collections.
        modelBuilder.EntitySet<CostCenterDto>("InventoryTransactionCostCenters");
        modelBuilder.EntitySet<WageTypeDto>("WageTypes");
        modelBuilder.EntitySet<PersonnelGroupDto>("PersonnelGroups");
        modelBuilder.EntitySet<CostCarrierDto>("CostCarriers");
        modelBuilder.EntitySet<AbsenceTypeDto>("AbsenceTypes");
        modelBuilder.EntitySet<PeriodRuleDto>("PeriodRules");
        modelBuilder.EntitySet<ShiftDefinitionDto>("ShiftDefinitions");
        modelBuilder.EntitySet<DayTemplateDto>("DayTemplates");
        // FactoryCalendar is registered with a singular set name, and clients address the
        // collection by that exact string.
        modelBuilder.EntitySet<FactoryCalendarDto>("FactoryCalendar");
        modelBuilder.EntitySet<AttendanceReportDto>("AttendanceReports");
        modelBuilder.EntitySet<PersonnelShiftModelDto>("PersonnelShiftModels");
        modelBuilder.EntitySet<PersonnelSpecialShiftDto>("PersonnelSpecialShifts");
        modelBuilder.EntitySet<MonthlyFiguresDto>("MonthlyFigures");
        modelBuilder.EntitySet<PersonnelOrderDto>("PersonnelOrders");
        // ShiftWorkHourDto is added as a complex type with no set, key or URL of its own. Its
        // values are only ever carried inside another entity's payload.
        modelBuilder.ComplexType<ShiftWorkHourDto>();
        modelBuilder.EntitySet<TimeReceiptDto>("TimeReceipts");
        modelBuilder.EntitySet<TimeReceiptOperationDto>("TimeReceiptOperations");
        // TimeReceiptScrapDto is also registered as keyless structured data, and it is the last
        // registration. Any new set or type can go anywhere in the method, as long as its
        // EntityType key call comes after its own EntitySet.
        modelBuilder.ComplexType<TimeReceiptScrapDto>();
    }
}
