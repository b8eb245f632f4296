/*
 * Builds two OData EDM models: a business model and a system model. The business model holds the
 * manufacturing, quality, maintenance and personnel entity sets plus one unit-of-measure action.
 * The system model holds the configuration, audit, permission, user and webhook sets. Each public
 * method creates its own ODataConventionModelBuilder, passes it to private helpers that register
 * entity sets and then declare keys (and, for the business model, the action), and finally calls
 * GetEdmModel. The class has no fields, so the helpers change only the builder they receive, the
 * two models share nothing, and every call returns an independent model.
 */
using BeasBusiness.Models.Account;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.ContactPerson;
using BeasBusiness.Models.Country;
using BeasBusiness.Models.CostCarrier;
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.InterruptionReason;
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
using BeasBusiness.Models.Location;
using BeasBusiness.Models.Maintenance;
using BeasBusiness.Models.Maintenance.ExternalMaintenance;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Models.MonthlyFigures;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.Milestone;
using BeasBusiness.Models.NumberingSeries;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.PersonnelGroup;
using BeasBusiness.Models.PersonnelOrders;
using BeasBusiness.Models.Priority;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.ProductConfiguration;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.QcBatchToVerify;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcSample;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Models.Resource.ResourceType;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Models.Resource.TransitTime;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.ShipToAddress;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.ShippingType;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Models.UdfConfig;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;
using BeasBusiness.Models.UserGridState;
using BeasBusiness.Models.Views.ActiveWorkOrderTime;
using BeasBusiness.Models.WageType;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionList;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Models.WorkOrder.ProjectStatus;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Models.Views.WoReservationDemand;
using BeasBusiness.Models.Views.WoReservationStock;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;

namespace BeasBusiness.Data;

/// <summary>
/// Builds OData EDM model for all controllers.
/// </summary>
public static class ODataEdmModel
{
    /// <summary>
    /// Builds the model for the business routes. Every type that gets an entity set here needs a
    /// key: either one set explicitly in ConfigureRenrizaKeys or one the convention builder can find on
    /// its own. If a type ends up with no key, GetEdmModel throws when the model is built, so a
    /// missing key shows up at startup rather than on a request.
    /// </summary>
    public static IEdmModel GetRenrizaEdmModel()
    {
        // The convention builder reads public properties from each DTO by reflection. Any property
        // added to a DTO therefore shows up in the metadata and in responses unless it is ignored
        // in ConfigureRenrizaKeys.
        var builder = new ODataConventionModelBuilder();

        // --- Entity-Sets registrieren ---
        RegisterRenrizaEntitySets(builder);

        // --- Explizite Keys konfigurieren ---
        ConfigureRenrizaKeys(builder);

        // --- UoM Actions konfigurieren ---
        ConfigureRenrizaActions(builder);

        // GetEdmModel builds the IEdmModel from everything configured on this builder so far, so
        // it has to stay the last step. A change made to the builder after this call would not
        // appear in the returned model.
        return builder.GetEdmModel();
    }

    /// <summary>
    /// Configures the collection-bound OData action for UoM quantity conversion.
    /// Called as POST /odata/UnitsOfMeasure/QtyConversion
    /// </summary>
    private static void ConfigureRenrizaActions(ODataConventionModelBuilder modelBuilder)
    {
        // Collection.Action binds the action to the whole collection of UnitOfMeasureDto instead
        // of to one entity, so the call names the entity set but no key. The binding parameter is
        // implicit, and the parameters declared below travel in the JSON request body.
        var action = modelBuilder.EntityType<UnitOfMeasureDto>().Collection.Action("QtyConversion");
        // Returns<T> is used rather than ReturnsFromEntitySet, so the result is a structured value
        // that belongs to no entity set and carries no entity key.
        action.Returns<QtyConversionResult>();
        // These strings are the parameter names in the request body and in the metadata. Whatever
        // reads the action parameters must use exactly the same names, so renaming one here
        // changes the public contract.
        action.Parameter<string>("FromUom");
        action.Parameter<string>("ToUom");
        // Length, Width, Height and Density are declared as decimal?, so the metadata allows null
        // for each of them. Any conversion that depends on them has to cope with a null value.
        action.Parameter<decimal?>("Length");
        action.Parameter<decimal?>("Width");
        action.Parameter<decimal?>("Height");
        action.Parameter<decimal?>("Density");
        // UgpEntry is the same property name that ConfigureRenrizaKeys uses as the key of
        // UomGroupDto. It is declared as int?, so the metadata allows null for it.
        action.Parameter<int?>("UgpEntry");
        // Quantity is the only value-type parameter here without a ?, so the metadata marks it
        // non-nullable and a request that sends null for it does not match the declared signature.
        action.Parameter<decimal>("Quantity");
    }

    /// <summary>
    /// Each call pairs a DTO type with an entity set name. The name becomes the URL segment and the
    /// entry in the service document, so renaming a set changes its public route. A type registered
    /// twice under different names would produce two sets over one entity type.
    /// </summary>
    private static void RegisterRenrizaEntitySets(ODataConventionModelBuilder modelBuilder)
    {
        // Registering an entity set also registers its CLR type as an entity type.
        // ConfigureRenrizaKeys then refers to that same type through EntityType<T>().
        modelBuilder.EntitySet<ItemDto>("Items");
        // ItemVersions are keyed by ItemCode together with Version. One ItemCode can therefore
        // have several versions, and each is addressed by naming both values.
        modelBuilder.EntitySet<ItemVersionDto>("ItemVersions");
        modelBuilder.EntitySet<ItemMaterialDto>("ItemMaterials");
        modelBuilder.EntitySet<ItemRoutingDto>("ItemRoutings");
        modelBuilder.EntitySet<RawMaterialDto>("RawMaterials");
        // MrpScenarioDto is the only set here with no HasKey call in ConfigureRenrizaKeys. Its key
        // must come from whatever the convention builder detects on the type itself, such as a
        // [Key] attribute or an Id-style property.
        modelBuilder.EntitySet<MrpScenarioDto>("MrpScenarios");
        modelBuilder.EntitySet<MrpResultDto>("MrpResults");
        modelBuilder.EntitySet<MrpDetailDto>("MrpDetails");
        modelBuilder.EntitySet<ItemPriceDto>("ItemPrices");
        modelBuilder.EntitySet<MrpOrderDto>("MrpOrders");
        // ItemAlternatives are keyed by ScenarioId, OrigItem and AltItem. The same pair of items
        // can appear once per scenario, and a request must name all three values.
        modelBuilder.EntitySet<ItemAlternativeDto>("ItemAlternatives");

        // Stammdaten
        modelBuilder.EntitySet<OperationDto>("Operations");
        modelBuilder.EntitySet<OperationTypeDto>("OperationTypes");
        modelBuilder.EntitySet<CurrencyDto>("Currencies");
        modelBuilder.EntitySet<MaterialGroupDto>("MaterialGroups");
        // MaterialGroupSurcharges use a three-part key (MaterialGroupCode, SchemaId, EntryNumber).
        // Two surcharges that differ only in EntryNumber are separate entities.
        modelBuilder.EntitySet<MaterialGroupSurchargeDto>("MaterialGroupSurcharges");
        modelBuilder.EntitySet<ScrapTableDto>("ScrapTables");
        // ScrapTableValues are keyed by ScrapTableCode plus From, while ScrapTables use Code
        // alone. Each From value can occur only once for a given ScrapTableCode.
        modelBuilder.EntitySet<ScrapTableValueDto>("ScrapTableValues");
        modelBuilder.EntitySet<CalculationSchemaDto>("CalculationSchemas");
        modelBuilder.EntitySet<GlAccountDto>("GlAccounts");
        modelBuilder.EntitySet<BatchCalculationDto>("BatchCalculations");
        // BatchCalculationHeaders are keyed by Id plus HeaderId, whereas BatchCalculations use Id
        // alone. Several headers can therefore share one Id value.
        modelBuilder.EntitySet<BatchCalculationHeaderDto>("BatchCalculationHeaders");
        modelBuilder.EntitySet<CalculationPriceDto>("CalculationPrices");
        // CalculationPriceSchemas extend the single Nr key of CalculationPrices with SortOrder.
        // Rows with the same Nr are told apart only by SortOrder.
        modelBuilder.EntitySet<CalculationPriceSchemaDto>("CalculationPriceSchemas");

        modelBuilder.EntitySet<PriceListDto>("PriceLists");
        // ItemPriceLists are keyed by ItemCode plus PriceListNum. An item has at most one entity
        // per price list number.
        modelBuilder.EntitySet<ItemPriceListDto>("ItemPriceLists");
        modelBuilder.EntitySet<OverheadCostDto>("OverheadCosts");

        // Mengeneinheiten
        modelBuilder.EntitySet<UnitOfMeasureDto>("UnitsOfMeasure");
        // UnitsOfMeasure is the set the QtyConversion action is bound to, so its entity type has
        // to be present in the model for that binding to resolve.
        modelBuilder.EntitySet<UomGroupDto>("UomGroups");

        // Warehouse & BinLocation
        modelBuilder.EntitySet<WarehouseDto>("Warehouses");
        modelBuilder.EntitySet<BinLocationDto>("BinLocations");
        // WarehouseRules are keyed by Code together with Type. The same Code can exist once for
        // each Type.
        modelBuilder.EntitySet<WarehouseRuleDto>("WarehouseRules");
        // ItemWarehouses are keyed by ItemCode plus WhsCode. Two records with the same ItemCode
        // but different WhsCode are distinct entities, and a request has to name both parts.
        modelBuilder.EntitySet<ItemWarehouseDto>("ItemWarehouses");

        // WorkOrders are keyed by DocEntry alone. The position, material, routing and calculation
        // sets below all start their composite keys with DocEntry and LineNumber.
        modelBuilder.EntitySet<WorkOrderDto>("WorkOrders");
        modelBuilder.EntitySet<WorkOrderPositionDto>("WorkOrderPositions");
        modelBuilder.EntitySet<WorkOrderPositionParameterDto>("WorkOrderPositionParameters");
        // The set name WorkOrderPositionList is singular, unlike WorkOrderPositions. Its key is
        // the same DocEntry plus LineNumber pair used by WorkOrderPositionDto, but it is a
        // separate type in a separate set.
        modelBuilder.EntitySet<WorkOrderPositionListDto>("WorkOrderPositionList");
        modelBuilder.EntitySet<WorkOrderRoutingDto>("WorkOrderRoutings");
        // The four WorkOrderRouting sub-sets use singular set names such as WorkOrderRoutingTool.
        // Clients must use these exact names in URLs.
        modelBuilder.EntitySet<WorkOrderRoutingToolDto>("WorkOrderRoutingTool");
        modelBuilder.EntitySet<WorkOrderRoutingUtilityDto>("WorkOrderRoutingUtility");
        modelBuilder.EntitySet<WorkOrderRoutingParallelDto>("WorkOrderRoutingParallel");
        modelBuilder.EntitySet<WorkOrderRoutingAlternativeDto>("WorkOrderRoutingAlternative");


        // WorkOrderMaterials are keyed by DocEntry, LineNumber and BomLineId. Several material
        // lines can share one position and are told apart by BomLineId.
        modelBuilder.EntitySet<WorkOrderMaterialDto>("WorkOrderMaterials");
        // WorkOrderStatuses and ProjectStatuses are both keyed by StatusId. They are separate
        // types in separate sets, so equal StatusId values in the two sets do not collide.
        modelBuilder.EntitySet<WorkOrderStatusDto>("WorkOrderStatuses");
        modelBuilder.EntitySet<ProjectStatusDto>("ProjectStatuses");

        modelBuilder.EntitySet<PrecalculationDto>("Precalculations");
        // PrecalculationStructures are keyed by PrecalculationId together with BuchnrId. The same
        // BuchnrId can repeat under different PrecalculationId values.
        modelBuilder.EntitySet<PrecalculationStructureDto>("PrecalculationStructures");

        modelBuilder.EntitySet<ShortVariantDto>("ShortVariants");
        // ProductConfigurations are keyed by Variant, not by a Code property as ShortVariants are.
        modelBuilder.EntitySet<ProductConfigurationDto>("ProductConfigurations");
        modelBuilder.EntitySet<MaintenanceStatusDto>("MaintenanceStatuses");

        // WorkOrderCalculationSchemas and WorkOrderCalculationHeaders share the same four-part key
        // shape (DocEntry, LineNumber, CalcNrId, CalcHeaderId). Each is still its own set.
        modelBuilder.EntitySet<WorkOrderCalculationSchemaDto>("WorkOrderCalculationSchemas");
        modelBuilder.EntitySet<WorkOrderCalculationHeaderDto>("WorkOrderCalculationHeaders");
        modelBuilder.EntitySet<ContactPersonDto>("ContactPersons");
        modelBuilder.EntitySet<CountryDto>("Countries");
        modelBuilder.EntitySet<ItemGroupDto>("ItemGroups");
        // The set name NumberingSeries matches the type stem, and its key is the Series property.
        modelBuilder.EntitySet<NumberingSeriesDto>("NumberingSeries");
        modelBuilder.EntitySet<ShippingTypeDto>("ShippingTypes");
        modelBuilder.EntitySet<ReservationDto>("Reservations");
        modelBuilder.EntitySet<ResourceDto>("Resources");
        modelBuilder.EntitySet<ResourceGroupDto>("ResourceGroups");
        // ResourceAllocations are keyed by InternalNumber alone, so that value must be unique
        // across all allocations and not just within one resource.
        modelBuilder.EntitySet<ResourceAllocationDto>("ResourceAllocations");
        // ResourceCalendars are keyed by ResourceType, Resource and Date. A resource has at most
        // one entity per date for each resource type.
        modelBuilder.EntitySet<ResourceCalendarDto>("ResourceCalendars");

        // BeasJournals are keyed by DocEntry. ConfigureRenrizaKeys also removes ProtokollLines and
        // Sections from this type, so those members never reach clients.
        modelBuilder.EntitySet<BeasJournalDto>("BeasJournals");
        modelBuilder.EntitySet<QcOrderDto>("QcOrders");
        // QcOrderLines reuse the three-part QcOrder key and add PositionId. Addressing a single
        // line therefore needs four values.
        modelBuilder.EntitySet<QcOrderLineDto>("QcOrderLines");
        modelBuilder.EntitySet<InterruptionReasonDto>("InterruptionReasons");
        // Interruptions are keyed by AplatzId plus IntNr. The same IntNr can occur under different
        // AplatzId values.
        modelBuilder.EntitySet<InterruptionDto>("Interruptions");
        modelBuilder.EntitySet<ReasonForScrapDto>("ReasonForScraps");
        // BillOfMaterialHeaders and RoutingHeaders are both keyed by ItemCode alone, so each set
        // holds at most one header per ItemCode.
        modelBuilder.EntitySet<BillOfMaterialHeaderDto>("BillOfMaterialHeaders");
        modelBuilder.EntitySet<RoutingHeaderDto>("RoutingHeaders");
        // The ItemRouting sub-sets extend the ItemRouting key (ItemCode, PositionId) with their
        // own position column. Each row is unique within one routing position.
        modelBuilder.EntitySet<ItemRoutingToolDto>("ItemRoutingTool");
        modelBuilder.EntitySet<ItemRoutingUtilityDto>("ItemRoutingUtility");
        modelBuilder.EntitySet<ItemRoutingParallelDto>("ItemRoutingParallel");
        modelBuilder.EntitySet<ItemRoutingAlternativeDto>("ItemRoutingAlternative");
        modelBuilder.EntitySet<ToolDto>("Tools");
        modelBuilder.EntitySet<TimeOperatorDto>("TimeOperators");
        modelBuilder.EntitySet<TimeTypeDto>("TimeTypes");
        modelBuilder.EntitySet<ProductionTypeDto>("ProductionTypes");
        modelBuilder.EntitySet<StatementCycleDto>("StatementCycles");
        // The Operation sub-sets extend OperationCode with a type-specific position id. The same
        // position id can repeat across different operation codes.
        modelBuilder.EntitySet<OperationToolDto>("OperationTool");
        modelBuilder.EntitySet<OperationUtilityDto>("OperationUtility");
        modelBuilder.EntitySet<OperationParallelDto>("OperationParallel");
        modelBuilder.EntitySet<OperationAlternativeDto>("OperationAlternative");
        modelBuilder.EntitySet<QcTemplateDto>("QcTemplates");
        modelBuilder.EntitySet<QcGroupDto>("QcGroups");
        modelBuilder.EntitySet<QcBlockageReasonDto>("QcBlockageReasons");
        modelBuilder.EntitySet<QcValuationDto>("QcValuations");
        modelBuilder.EntitySet<QcInspectionPlanDto>("QcInspectionPlans");
        // QcInspectionPlanPositions add PositionId to the plan's ItemCode and CustomerId key.
        modelBuilder.EntitySet<QcInspectionPlanPositionDto>("QcInspectionPlanPositions");
        // QcInspectionPlanSamplings are keyed by ItemCode and FromQuantity only. Unlike the other
        // inspection plan sets, CustomerId is not part of this key.
        modelBuilder.EntitySet<QcInspectionPlanSamplingDto>("QcInspectionPlanSamplings");
        // QcInspectionPlanParallelPlans use a four-part key that pairs one ItemCode and CustomerId
        // with a SubItemCode and SubCustomerId.
        modelBuilder.EntitySet<QcInspectionPlanParallelPlanDto>("QcInspectionPlanParallelPlans");
        // QcSamples have the same three-part key as QcOrders (ChargeId, DocumentNumber, NodeId),
        // so one sample exists per combination of those values.
        modelBuilder.EntitySet<QcSampleDto>("QcSamples");
        // The set name QcBatchesToVerify is pluralised on its first word. Its key is ItemCode,
        // DistNumber and WhsCode.
        modelBuilder.EntitySet<QcBatchToVerifyDto>("QcBatchesToVerify");
        modelBuilder.EntitySet<PriorityDto>("Priorities");
        modelBuilder.EntitySet<MilestoneDto>("Milestones");
        // UomConversions are keyed by FromUomCode, ToUomCode and ConversionType. The same pair of
        // units can have one entry for each conversion type.
        modelBuilder.EntitySet<UomConversionDto>("UomConversions");
        modelBuilder.EntitySet<ManufacturerDto>("Manufacturers");
        modelBuilder.EntitySet<WeightUnitDto>("WeightUnits");
        modelBuilder.EntitySet<ResourceDowntimeDto>("ResourceDowntimes");
        // ResourceCostRateHeads are keyed by the CostRate property.
        modelBuilder.EntitySet<ResourceCostRateHeadDto>("ResourceCostRateHeads");
        modelBuilder.EntitySet<MaintenanceObjectDto>("MaintenanceObjects");
        modelBuilder.EntitySet<InternalMaintenanceDto>("InternalMaintenances");
        modelBuilder.EntitySet<ExternalMaintenanceDto>("ExternalMaintenances");
        // MaintenanceOrders extend the MaintenancePlans key (MaintenanceNumber, PlanId) with
        // DocEntry, so several orders can exist for one plan.
        modelBuilder.EntitySet<MaintenanceOrderDto>("MaintenanceOrders");
        modelBuilder.EntitySet<MaintenancePlanDto>("MaintenancePlans");
        // ResourcePlannings are keyed by Resource together with DateFrom, so a resource can have
        // one planning entry for each start date.
        modelBuilder.EntitySet<ResourcePlanningDto>("ResourcePlannings");
        modelBuilder.EntitySet<ResourceTypeDto>("ResourceTypes");
        modelBuilder.EntitySet<ResourceLayerPlanDto>("ResourceLayerPlans");
        // TransitTimes are keyed by the source and destination resource ids. A reversed pair is a
        // different entity.
        modelBuilder.EntitySet<TransitTimeDto>("TransitTimes");
        modelBuilder.EntitySet<LocationDto>("Locations");
        modelBuilder.EntitySet<BusinessPlaceDto>("BusinessPlaces");
        modelBuilder.EntitySet<ProjectDto>("Projects");
        // ProjectTasks are keyed by Prjuid alone, not by a combination that includes the project
        // Code.
        modelBuilder.EntitySet<ProjectTaskDto>("ProjectTasks");
        // ShipToAddresses need CardCode, ShipToCode and AddressType. The same ShipToCode can exist
        // once for each address type of a partner.
        modelBuilder.EntitySet<ShipToAddressDto>("ShipToAddresses");
        modelBuilder.EntitySet<CostCenterDto>("CostCenters");
        modelBuilder.EntitySet<SalesOrderDto>("SalesOrders");
        modelBuilder.EntitySet<BusinessPartnerDto>("BusinessPartners");
        modelBuilder.EntitySet<ProductionTimeDto>("ProductionTimes");
        // The set name Personnel is not pluralised. Its key is PersId, which also leads the keys
        // of PersonnelShiftModels, PersonnelSpecialShifts and MonthlyFigures.
        modelBuilder.EntitySet<PersonnelDto>("Personnel");
        // The three sets below come from the Views namespaces, so their keys are composed in
        // ConfigureRenrizaKeys and are not read from a table primary key.
        modelBuilder.EntitySet<ActiveWorkOrderTimeDto>("ActiveWorkOrderTimes");
        // WoReservationDemands need WorkOrderId, WorkOrderPositionId and BomLineId to address a
        // single row.
        modelBuilder.EntitySet<WoReservationDemandDto>("WoReservationDemands");
        // WoReservationStocks use a five-part key, and a request has to supply all five values.
        // Two rows that differ only in Rfid are separate entities.
        modelBuilder.EntitySet<WoReservationStockDto>("WoReservationStocks");
        modelBuilder.EntitySet<WageTypeDto>("WageTypes");
        modelBuilder.EntitySet<PersonnelGroupDto>("PersonnelGroups");
        modelBuilder.EntitySet<CostCarrierDto>("CostCarriers");
        modelBuilder.EntitySet<AbsenceTypeDto>("AbsenceTypes");
        modelBuilder.EntitySet<PeriodRuleDto>("PeriodRules");
        modelBuilder.EntitySet<ShiftDefinitionDto>("ShiftDefinitions");
        // DayTemplates are keyed by TagmusterId and ShiftDefinitions by SchichtId. Both keys are
        // set explicitly in ConfigureRenrizaKeys.
        modelBuilder.EntitySet<DayTemplateDto>("DayTemplates");
        modelBuilder.EntitySet<AttendanceReportDto>("AttendanceReports");
        // PersonnelShiftModels are keyed by PersId plus VonDatum, so one person can hold several
        // shift models, each with its own VonDatum.
        modelBuilder.EntitySet<PersonnelShiftModelDto>("PersonnelShiftModels");
        // PersonnelSpecialShifts are keyed by PersId plus DatumId, which allows at most one
        // special shift per person for each DatumId.
        modelBuilder.EntitySet<PersonnelSpecialShiftDto>("PersonnelSpecialShifts");
        // MonthlyFigures are keyed by PersId, Jahr and Monat. Two records for the same PersId and
        // Jahr differ only by Monat, which gives one row per person per month.
        modelBuilder.EntitySet<MonthlyFiguresDto>("MonthlyFigures");
        // PersonnelOrders are keyed by BuchNrId, the same property name that ProductionTimes and
        // OverheadCosts use as their keys.
        modelBuilder.EntitySet<PersonnelOrderDto>("PersonnelOrders");

        // ComplexType<T> adds ShiftWorkHourDto as a structured type with no key and no entity set.
        // It can only appear as a value inside other types, never at its own URL.
        modelBuilder.ComplexType<ShiftWorkHourDto>();
    }

    /// <summary>
    /// Each HasKey call fixes the key of one entity type. A lambda that returns an anonymous object
    /// declares a composite key made of the listed properties, and a request must supply every part
    /// by name. EntityType&lt;T&gt;() only resolves to the configuration created in
    /// RegisterRenrizaEntitySets when T is exactly the same CLR type. Ignore calls in this method
    /// remove a property from both the metadata and the payload.
    /// </summary>
    private static void ConfigureRenrizaKeys(ODataConventionModelBuilder modelBuilder)
    {
        // Keys für alle Entity-Sets ohne [Key] Property oder mit [Key] auf falscher Property

        // Item - Key: ItemCode
        modelBuilder.EntityType<ItemDto>().HasKey(e => e.ItemCode);

        // UnitOfMeasure
        modelBuilder.EntityType<UnitOfMeasureDto>().HasKey(e => e.UomCode);

        // UomGroup
        modelBuilder.EntityType<UomGroupDto>().HasKey(e => e.UgpEntry);

        // ScrapTable
        modelBuilder.EntityType<ScrapTableDto>().HasKey(e => e.Code);
        // From is the second key part, so a single scrap table value is addressed by naming both
        // ScrapTableCode and From.
        modelBuilder.EntityType<ScrapTableValueDto>().HasKey(e => new { e.ScrapTableCode, e.From });

        // RawMaterial
        modelBuilder.EntityType<RawMaterialDto>().HasKey(e => e.Code);

        // GlAccount
        modelBuilder.EntityType<GlAccountDto>().HasKey(e => e.AcctCode);

        // MrpResult
        modelBuilder.EntityType<MrpResultDto>().HasKey(e => new { e.ScenarioId, e.ItemCode, e.ItemVersion });

        // MrpDetail
        modelBuilder.EntityType<MrpDetailDto>().HasKey(e =>
            new { e.ScenarioId, e.ItemCode, e.Version, e.Position });

        // ItemPrice
        modelBuilder.EntityType<ItemPriceDto>().HasKey(e =>
            new { e.CardCode, e.ItemCode, e.LineNum, e.QuantityLineNum });

        // MrpOrder
        modelBuilder.EntityType<MrpOrderDto>().HasKey(e => e.Id);

        // ItemAlternative
        modelBuilder.EntityType<ItemAlternativeDto>().HasKey(e =>
            new { e.ScenarioId, e.OrigItem, e.AltItem });

        // --- WorkOrder EntitySet Keys ---
        modelBuilder.EntityType<BeasBusiness.Models.Views.ActiveWorkOrderTime.ActiveWorkOrderTimeDto>().HasKey(e => e.BookingId);
        // The fully qualified type names here and below refer to the same types that the using
        // directives import, so these calls configure the types registered as entity sets.
        modelBuilder.EntityType<BeasBusiness.Models.Views.WoReservationDemand.WoReservationDemandDto>().HasKey(e =>
            new { e.WorkOrderId, e.WorkOrderPositionId, e.BomLineId });
        // Every one of the five properties is part of the identity. Leaving any of them out of a
        // request does not address a single entity.
        modelBuilder.EntityType<BeasBusiness.Models.Views.WoReservationStock.WoReservationStockDto>().HasKey(e =>
            new { e.ItemCode, e.WarehouseCode, e.SysNumber, e.BinCode, e.Rfid });

        // Operation
        modelBuilder.EntityType<OperationDto>().HasKey(e => e.Code);
        // OperationTypeDto, CurrencyDto and MaterialGroupDto each use a single Code property as
        // their key, so requests address them with a one-part key.
        modelBuilder.EntityType<OperationTypeDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<CurrencyDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<MaterialGroupDto>().HasKey(e => e.Code);

        // MaterialGroupSurcharge
        modelBuilder.EntityType<MaterialGroupSurchargeDto>().HasKey(e =>
            new { e.MaterialGroupCode, e.SchemaId, e.EntryNumber });

        // Schema & Batch
        modelBuilder.EntityType<CalculationSchemaDto>().HasKey(e => e.Code);
        // BatchCalculationDto has a single Id key, while BatchCalculationHeaderDto below combines
        // Id with HeaderId.
        modelBuilder.EntityType<BatchCalculationDto>().HasKey(e => e.Id);

        // BatchCalculationHeader
        modelBuilder.EntityType<BatchCalculationHeaderDto>().HasKey(e =>
            new { e.Id, e.HeaderId });

        // CalculationPrice
        modelBuilder.EntityType<CalculationPriceDto>().HasKey(e => e.Nr);

        // CalculationPriceSchema
        modelBuilder.EntityType<CalculationPriceSchemaDto>().HasKey(e => new { e.Nr, e.SortOrder });

        // PriceList / ItemPriceList
        modelBuilder.EntityType<PriceListDto>().HasKey(e => e.ListNum);
        // ItemPriceListDto is keyed by both ItemCode and PriceListNum, so addressing an entry
        // needs both values.
        modelBuilder.EntityType<ItemPriceListDto>().HasKey(e =>
            new { e.ItemCode, e.PriceListNum });

        // OverheadCost
        modelBuilder.EntityType<OverheadCostDto>().HasKey(e => e.BuchNrId);

        // Resource & WorkOrder
        modelBuilder.EntityType<ResourceDto>().HasKey(e => e.Code);
        // ResourceCostRateHeadDto is keyed by CostRate, not by a Code property like ResourceDto
        // and ResourceGroupDto.
        modelBuilder.EntityType<ResourceCostRateHeadDto>().HasKey(e => e.CostRate);
        modelBuilder.EntityType<ResourceGroupDto>().HasKey(e => e.Code);
        // ResourceAllocationDto is keyed by InternalNumber only, without the resource code.
        modelBuilder.EntityType<ResourceAllocationDto>().HasKey(e => e.InternalNumber);
        // WorkOrderDto is keyed by DocEntry, the first part of every WorkOrder child key
        // configured below.
        modelBuilder.EntityType<WorkOrderDto>().HasKey(e => e.DocEntry);

        // Warehouse & BinLocation keys
        modelBuilder.EntityType<WarehouseDto>().HasKey(e => e.WhsCode);
        // BinCode alone is not the key. It is unique only together with WhsCode.
        modelBuilder.EntityType<BinLocationDto>().HasKey(e =>
            new { e.WhsCode, e.BinCode });

        // ItemMaterial
        modelBuilder.EntityType<ItemMaterialDto>().HasKey(e =>
            new { e.ItemCode, e.PositionId });

        // ItemMaterial VariantsRaw must be ignored (use typed Variants instead)
        modelBuilder.EntityType<ItemMaterialDto>().Ignore(e => e.VariantsRaw);

        // ItemRouting
        modelBuilder.EntityType<ItemRoutingDto>().HasKey(e =>
            new { e.ItemCode, e.PositionId });

        // ItemVersion
        modelBuilder.EntityType<ItemVersionDto>().HasKey(e =>
            new { e.ItemCode, e.Version });

        // WarehouseRule
        modelBuilder.EntityType<WarehouseRuleDto>().HasKey(e =>
            new { e.Code, e.Type });

        // ItemWarehouse
        modelBuilder.EntityType<ItemWarehouseDto>().HasKey(e =>
            new { e.ItemCode, e.WhsCode });

        // Reservation
        modelBuilder.EntityType<ReservationDto>().HasKey(e =>
            new { e.DocEntry, e.LineNumber });

        // UomGroupLine
        modelBuilder.EntityType<UomGroupLineDto>().HasKey(e =>
            new { e.UgpEntry, e.LineNumber });

        // --- WorkOrderPosition (Composite Key) ---
        modelBuilder.EntityType<BeasBusiness.Models.WorkOrder.WorkOrderPosition.WorkOrderPositionDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber });

        // --- WorkOrderPositionParameter (Composite Key) ---
        modelBuilder.EntityType<BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter.WorkOrderPositionParameterDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.Parameter });

        // --- WorkOrderPositionList (View) ---
        modelBuilder.EntityType<BeasBusiness.Models.WorkOrder.WorkOrderPositionList.WorkOrderPositionListDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber });

        // --- WorkOrderRouting (Composite Key) ---
        modelBuilder.EntityType<BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber, e.PosId });

        // --- WorkOrderRouting DALROREL (Composite Keys) ---
        modelBuilder.EntityType<BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingToolDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber, e.PosId, e.ToolPositionId });
        // Each WorkOrderRouting sub-table shares the three-part prefix DocEntry, LineNumber, PosId
        // and adds its own position id, giving four-part keys.
        modelBuilder.EntityType<BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingUtilityDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber, e.PosId, e.UtilityPositionId });
        modelBuilder.EntityType<BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingParallelDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber, e.PosId, e.ParallelPositionId });
        modelBuilder.EntityType<BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL.WorkOrderRoutingAlternativeDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber, e.PosId, e.AlternativePositionId });

        // --- WorkOrderMaterial (Composite Key) ---
        modelBuilder.EntityType<BeasBusiness.Models.WorkOrder.WorkOrderMaterial.WorkOrderMaterialDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber, e.BomLineId });

        // --- WorkOrderStatus (String PK) ---
        modelBuilder.EntityType<WorkOrderStatusDto>().HasKey(
            e => e.StatusId);
        // ProjectStatusDto repeats the StatusId key shape of WorkOrderStatusDto as a separate
        // type.
        modelBuilder.EntityType<ProjectStatusDto>().HasKey(
            e => e.StatusId);

        // --- Precalculation (Composite Key) ---
        modelBuilder.EntityType<PrecalculationDto>().HasKey(
            e => e.Id);
        // PrecalculationDto uses a single Id, while the structure rows need both PrecalculationId
        // and BuchnrId.
        modelBuilder.EntityType<PrecalculationStructureDto>().HasKey(
            e => new { e.PrecalculationId, e.BuchnrId });

        // --- ShortVariant & ProductConfiguration (String PK / Int PK) ---
        modelBuilder.EntityType<ShortVariantDto>().HasKey(
            e => e.Code);
        // ProductConfigurationDto takes Variant as its key property.
        modelBuilder.EntityType<ProductConfigurationDto>().HasKey(
            e => e.Variant);

        // --- MaintenanceStatus (String PK) ---
        modelBuilder.EntityType<MaintenanceStatusDto>().HasKey(
            e => e.StatusId);

        // --- WorkOrderCalculationSchema & Header (Composite Keys) ---
        modelBuilder.EntityType<WorkOrderCalculationSchemaDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber, e.CalcNrId, e.CalcHeaderId });
        // The header uses the same four properties as WorkOrderCalculationSchemaDto, so both types
        // are addressed with the same set of key values.
        modelBuilder.EntityType<WorkOrderCalculationHeaderDto>().HasKey(
            e => new { e.DocEntry, e.LineNumber, e.CalcNrId, e.CalcHeaderId });

        // --- ContactPerson ---
        modelBuilder.EntityType<ContactPersonDto>().HasKey(e => e.Code);

        // --- Country ---
        modelBuilder.EntityType<CountryDto>().HasKey(e => e.Code);

        // --- ItemGroup ---
        modelBuilder.EntityType<ItemGroupDto>().HasKey(e => e.Code);

        // --- NumberingSeries ---
        modelBuilder.EntityType<NumberingSeriesDto>().HasKey(e => e.Series);

        // --- ShippingType ---
        modelBuilder.EntityType<ShippingTypeDto>().HasKey(e => e.Code);

        // --- ResourceCalendar ---
        modelBuilder.EntityType<ResourceCalendarDto>().HasKey(e =>
            new { e.ResourceType, e.Resource, e.Date });

        // --- BeasJournal ---
        modelBuilder.EntityType<BeasJournalDto>().HasKey(e => e.DocEntry);
        // Ignore drops ProtokollLines from the model, so it is neither in the metadata nor in
        // responses, and a query option that names it refers to a property the model does not
        // have.
        modelBuilder.EntityType<BeasJournalDto>().Ignore(e => e.ProtokollLines);
        // Sections is removed from the BeasJournal entity type in the same way as ProtokollLines.
        modelBuilder.EntityType<BeasJournalDto>().Ignore(e => e.Sections);

        // --- QcOrder & Line (Composite Key per Template) ---
        modelBuilder.EntityType<QcOrderDto>().HasKey(
            e => new { e.ChargeId, e.DocumentNumber, e.NodeId });

        // QcOrderLineDto repeats the three QcOrderDto key parts and adds PositionId.
        modelBuilder.EntityType<QcOrderLineDto>().HasKey(
            e => new { e.ChargeId, e.DocumentNumber, e.NodeId, e.PositionId });

        // --- InterruptionReason ---
        modelBuilder.EntityType<InterruptionReasonDto>().HasKey(e => e.ReasonId);

        // --- Interruption (Composite Key per Template) ---
        modelBuilder.EntityType<InterruptionDto>().HasKey(
            e => new { e.AplatzId, e.IntNr });

        // --- ReasonForScrap ---
        modelBuilder.EntityType<ReasonForScrapDto>().HasKey(e => e.ScrapId);

        // --- BOM & Routing Headers ---
        modelBuilder.EntityType<BillOfMaterialHeaderDto>().HasKey(e => e.ItemCode);
        // RoutingHeaderDto, like BillOfMaterialHeaderDto, is keyed by ItemCode alone, so each
        // allows one header per ItemCode.
        modelBuilder.EntityType<RoutingHeaderDto>().HasKey(e => e.ItemCode);
        // The ItemRouting tool, utility, parallel and alternative keys all start with ItemCode and
        // PositionId and add one type-specific position id.
        modelBuilder.EntityType<ItemRoutingToolDto>().HasKey(e =>
            new { e.ItemCode, e.PositionId, e.ToolPositionId });
        modelBuilder.EntityType<ItemRoutingUtilityDto>().HasKey(e =>
            new { e.ItemCode, e.PositionId, e.UtilityPositionId });
        modelBuilder.EntityType<ItemRoutingParallelDto>().HasKey(e =>
            new { e.ItemCode, e.PositionId, e.ParallelPositionId });
        modelBuilder.EntityType<ItemRoutingAlternativeDto>().HasKey(e =>
            new { e.ItemCode, e.PositionId, e.AlternativePositionId });

        // --- Tool & Operator & TimeType ---
        modelBuilder.EntityType<ToolDto>().HasKey(e => e.Code);
        // TimeOperatorDto, TimeTypeDto, ProductionTypeDto and StatementCycleDto all use Code as a
        // single-part key.
        modelBuilder.EntityType<TimeOperatorDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<TimeTypeDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<ProductionTypeDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<StatementCycleDto>().HasKey(e => e.Code);

        // --- Operation DALROREL ---
        modelBuilder.EntityType<OperationToolDto>().HasKey(
            e => new { e.OperationCode, e.ToolPositionId });
        // The Operation utility, parallel and alternative keys pair OperationCode with their own
        // position id, matching the tool key above.
        modelBuilder.EntityType<OperationUtilityDto>().HasKey(
            e => new { e.OperationCode, e.UtilityPositionId });
        modelBuilder.EntityType<OperationParallelDto>().HasKey(
            e => new { e.OperationCode, e.ParallelPositionId });
        modelBuilder.EntityType<OperationAlternativeDto>().HasKey(
            e => new { e.OperationCode, e.AlternativePositionId });

        // --- QC Templates & Configurations ---
        modelBuilder.EntityType<QcTemplateDto>().HasKey(e => e.Code);
        // QcGroupDto and QcBlockageReasonDto use Code, while QcValuationDto below uses
        // ValuationId.
        modelBuilder.EntityType<QcGroupDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<QcBlockageReasonDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<QcValuationDto>().HasKey(e => e.ValuationId);
        // The inspection plan key is ItemCode plus CustomerId, so one item can have a separate
        // plan for each CustomerId.
        modelBuilder.EntityType<QcInspectionPlanDto>().HasKey(e =>
            new { e.ItemCode, e.CustomerId });
        modelBuilder.EntityType<QcInspectionPlanPositionDto>().HasKey(e =>
            new { e.ItemCode, e.CustomerId, e.PositionId });
        // FromQuantity is part of the sampling key, so several sampling rows per ItemCode are told
        // apart by their FromQuantity.
        modelBuilder.EntityType<QcInspectionPlanSamplingDto>().HasKey(e =>
            new { e.ItemCode, e.FromQuantity });
        modelBuilder.EntityType<QcInspectionPlanParallelPlanDto>().HasKey(e =>
            new { e.ItemCode, e.CustomerId, e.SubItemCode, e.SubCustomerId });
        // QcSampleDto uses exactly the QcOrderDto key shape.
        modelBuilder.EntityType<QcSampleDto>().HasKey(e =>
            new { e.ChargeId, e.DocumentNumber, e.NodeId });

        // --- QC Verifications ---
        modelBuilder.EntityType<QcBatchToVerifyDto>().HasKey(e =>
            new { e.ItemCode, e.DistNumber, e.WhsCode });



        // Priority, Milestone
        modelBuilder.EntityType<PriorityDto>().HasKey(e => e.PriorityId);
        // MilestoneDto is keyed by Code and PriorityDto by PriorityId.
        modelBuilder.EntityType<MilestoneDto>().HasKey(e => e.Code);

        // UomConversion
        modelBuilder.EntityType<UomConversionDto>().HasKey(e => new { e.FromUomCode, e.ToUomCode, e.ConversionType });

        // Manufacturer, WeightUnit, ResourceDowntime
        modelBuilder.EntityType<ManufacturerDto>().HasKey(e => e.Code);
        // WeightUnitDto and ManufacturerDto both use Code as a single key.
        modelBuilder.EntityType<WeightUnitDto>().HasKey(e => e.Code);
        // ResourceDowntimeDto is keyed by ResourceCode together with InternalNumber, so
        // InternalNumber only has to be unique within one resource.
        modelBuilder.EntityType<ResourceDowntimeDto>().HasKey(e => new { e.ResourceCode, e.InternalNumber });

        // MaintenanceObject, InternalMaintenance, ExternalMaintenance
        modelBuilder.EntityType<MaintenanceObjectDto>().HasKey(e => e.MaintenanceNumber);
        // InternalMaintenanceDto and ExternalMaintenanceDto share the MaintenanceNumber key of
        // MaintenanceObjectDto but stay separate types and sets.
        modelBuilder.EntityType<InternalMaintenanceDto>().HasKey(e => e.MaintenanceNumber);
        modelBuilder.EntityType<ExternalMaintenanceDto>().HasKey(e => e.MaintenanceNumber);

        // MaintenanceOrder & Plan
        modelBuilder.EntityType<MaintenanceOrderDto>().HasKey(e => new { e.MaintenanceNumber, e.PlanId, e.DocEntry });
        // MaintenancePlanDto combines MaintenanceNumber and PlanId, so plan ids can repeat across
        // maintenance numbers.
        modelBuilder.EntityType<MaintenancePlanDto>().HasKey(e => new { e.MaintenanceNumber, e.PlanId });

        // ResourcePlanning & ResourceType & ResourceLayerPlan
        modelBuilder.EntityType<ResourcePlanningDto>().HasKey(e => new { e.Resource, e.DateFrom });
        // ResourceTypeDto and ResourceLayerPlanDto each use Code as their key.
        modelBuilder.EntityType<ResourceTypeDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<ResourceLayerPlanDto>().HasKey(e => e.Code);

        // TransitTime
        modelBuilder.EntityType<TransitTimeDto>().HasKey(e => new { e.SourceResourceId, e.DestinationResourceId });

        // Location & BusinessPlace & Project & ProjectTask & ShipToAddress & CostCenter & SalesOrder & BusinessPartner
        modelBuilder.EntityType<LocationDto>().HasKey(e => e.Code);
        // BusinessPlaceDto is keyed by BranchId, not by a Code property.
        modelBuilder.EntityType<BusinessPlaceDto>().HasKey(e => e.BranchId);
        modelBuilder.EntityType<ProjectDto>().HasKey(e => e.Code);
        // ProjectTaskDto uses Prjuid as a single-part key.
        modelBuilder.EntityType<ProjectTaskDto>().HasKey(e => e.Prjuid);
        // ShipToAddressDto needs CardCode, ShipToCode and AddressType to address a single address.
        modelBuilder.EntityType<ShipToAddressDto>().HasKey(e => new { e.CardCode, e.ShipToCode, e.AddressType });
        modelBuilder.EntityType<CostCenterDto>().HasKey(e => e.Code);
        // SalesOrderDto is keyed by DocEntry, like WorkOrderDto, but the two are separate sets.
        modelBuilder.EntityType<SalesOrderDto>().HasKey(e => e.DocEntry);
        // BusinessPartnerDto is keyed by CardCode, the same property that leads the
        // ShipToAddressDto key.
        modelBuilder.EntityType<BusinessPartnerDto>().HasKey(e => e.CardCode);

        // ProductionTime, Personnel, WageType, PersonnelGroup, CostCarrier & AbsenceType & PeriodRule & ShiftDefinition & DayTemplate & AttendanceReport
        modelBuilder.EntityType<ProductionTimeDto>().HasKey(e => e.BuchNrId);
        // PersonnelDto is keyed by PersId.
        modelBuilder.EntityType<PersonnelDto>().HasKey(e => e.PersId);
        // WageTypeDto uses a property with the same name as its stem, WageType, as its key.
        modelBuilder.EntityType<WageTypeDto>().HasKey(e => e.WageType);
        // PersonnelGroupDto is keyed by its PersonnelGroup property.
        modelBuilder.EntityType<PersonnelGroupDto>().HasKey(e => e.PersonnelGroup);
        modelBuilder.EntityType<CostCarrierDto>().HasKey(e => e.Code);
        // AbsenceTypeDto is keyed by AbsenceReasonId.
        modelBuilder.EntityType<AbsenceTypeDto>().HasKey(e => e.AbsenceReasonId);
        // PeriodRuleDto is keyed by StdRglId.
        modelBuilder.EntityType<PeriodRuleDto>().HasKey(e => e.StdRglId);
        modelBuilder.EntityType<ShiftDefinitionDto>().HasKey(e => e.SchichtId);
        modelBuilder.EntityType<DayTemplateDto>().HasKey(e => e.TagmusterId);
        // AttendanceReportDto is keyed by ReportName, so each report name identifies exactly one
        // entity.
        modelBuilder.EntityType<AttendanceReportDto>().HasKey(e => e.ReportName);
        // VonDatum is part of the key, so one PersId can have several shift model entries.
        modelBuilder.EntityType<PersonnelShiftModelDto>().HasKey(e => new { e.PersId, e.VonDatum });
        modelBuilder.EntityType<PersonnelSpecialShiftDto>().HasKey(e => new { e.PersId, e.DatumId });
        // Jahr and Monat together with PersId form the key, giving one MonthlyFigures entity per
        // person per month.
        modelBuilder.EntityType<MonthlyFiguresDto>().HasKey(e => new { e.PersId, e.Jahr, e.Monat });
        // PersonnelOrderDto is keyed by BuchNrId only, without PersId.
        modelBuilder.EntityType<PersonnelOrderDto>().HasKey(e => e.BuchNrId);
    }

    // -------------------------------------------------
    // System-Modell
    // -------------------------------------------------
    public static IEdmModel GetSystemEdmModel()
    {
        // A separate builder keeps the system types out of the business model, and the business
        // types out of this one.
        var builder = new ODataConventionModelBuilder();

        // --- Entity-Sets registrieren ---
        RegisterSystemEntitySets(builder);

        // --- Explizite Keys für alle Entity-Sets konfigurieren ---
        ConfigureSystemKeys(builder);

        // The system model gets no actions and no complex types, only the entity sets and keys
        // configured above.
        return builder.GetEdmModel();
    }

    // -------------------------------------------------
    // Entity-Set Registrierung
    // -------------------------------------------------
    private static void RegisterSystemEntitySets(ODataConventionModelBuilder modelBuilder)
    {
        // The system sets follow the same pattern as the business sets: each name here is the URL
        // segment clients use.
        modelBuilder.EntitySet<UdfConfigDto>("UdfConfigs");
        modelBuilder.EntitySet<CustomFieldDto>("CustomFields");
        modelBuilder.EntitySet<UserGridStateDto>("UserGridStates");
        // AuditLogs and AuditConfigs are keyed differently, by Id and by EntityName.
        modelBuilder.EntitySet<AuditLogDto>("AuditLogs");
        modelBuilder.EntitySet<AuditConfigDto>("AuditConfigs");
        modelBuilder.EntitySet<PermissionDto>("Permissions");
        // GroupPermissions and UserPermissions both pair an owner id with PermissionCode. A group
        // or a user can hold each permission code at most once.
        modelBuilder.EntitySet<GroupPermissionDto>("GroupPermissions");
        modelBuilder.EntitySet<UserPermissionDto>("UserPermissions");
        // SapUserListDto and SapUserLookupDto are exposed as two separate sets, SapUsers and
        // Users. They are keyed by UserId and by UserCode.
        modelBuilder.EntitySet<SapUserListDto>("SapUsers");
        modelBuilder.EntitySet<SapUserLookupDto>("Users");
        modelBuilder.EntitySet<SapUserGroupDto>("SapUserGroups");
        // WebhookSubscriptions and WebhookEvents are both keyed by Id, but the values only have to
        // be unique within their own set.
        modelBuilder.EntitySet<WebhookSubscriptionDto>("WebhookSubscriptions");
        modelBuilder.EntitySet<WebhookEventDto>("WebhookEvents");
    }

    // -------------------------------------------------
    // Key-Konfiguration
    // -------------------------------------------------
    private static void ConfigureSystemKeys(ODataConventionModelBuilder modelBuilder)
    {
        // UdfConfig - Key: Code
        modelBuilder.EntityType<UdfConfigDto>()
            .HasKey(e => e.Code);

        // CustomField - Key: Code
        modelBuilder.EntityType<CustomFieldDto>()
            .HasKey(e => e.Code);

        // UserGridState - Key: Code
        modelBuilder.EntityType<UserGridStateDto>()
            .HasKey(e => e.Code);

        // AuditLog - Key: Id
        modelBuilder.EntityType<AuditLogDto>()
            .HasKey(e => e.Id);

        // AuditConfig - Key: EntityName
        modelBuilder.EntityType<AuditConfigDto>()
            .HasKey(e => e.EntityName);

        // BeasPermission - Key: Code
        modelBuilder.EntityType<PermissionDto>()
            .HasKey(e => e.Code);

        // BeasGroupPermission - Composite Key
        modelBuilder.EntityType<GroupPermissionDto>()
            .HasKey(e => new { e.GroupId, e.PermissionCode });

        // BeasUserPermission - Composite Key
        modelBuilder.EntityType<UserPermissionDto>()
            .HasKey(e => new { e.UserId, e.PermissionCode });

        // SapUserList - UserId
        modelBuilder.EntityType<SapUserListDto>().HasKey(e => e.UserId);

        // SapUserLookupDto - UserCode
        modelBuilder.EntityType<SapUserLookupDto>().HasKey(e => e.UserCode);

        // SapUserGroup - GroupId
        modelBuilder.EntityType<SapUserGroupDto>().HasKey(e => e.GroupId);

        // Webhook - Keys
        modelBuilder.EntityType<WebhookSubscriptionDto>().HasKey(e => e.Id);
        // WebhookEventDto's Id key completes the system keys. Every set registered in
        // RegisterSystemEntitySets gets an explicit key in this method.
        modelBuilder.EntityType<WebhookEventDto>().HasKey(e => e.Id);
    }
}
