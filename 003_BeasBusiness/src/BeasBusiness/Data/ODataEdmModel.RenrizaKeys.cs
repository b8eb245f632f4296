/*
 * Declares which property or properties identify each DTO type in the OData entity data model, and
 * removes a few properties from that model. The single method receives the application's
 * ODataConventionModelBuilder and changes it in place. For each DTO it calls EntityType<T>() to
 * get or create that type's configuration, then calls HasKey. HasKey takes either one property or
 * an anonymous object whose members together form a composite key. Keys are read when the builder
 * produces the EDM model, so this method has to run on the builder before that happens. The using
 * aliases let three types be registered below under other names: QcBlockageReasonDto, LanguageDto
 * and HrProductionTimeDto.
 */
using BeasBusiness.Models.Account;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.CalculationScript;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.ExpirationDefinition;
using BeasBusiness.Models.Forecast;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.Currency;
using BeasBusiness.Models.Item.MaterialGroup;
using Microsoft.OData.ModelBuilder;
using BeasBusiness.Models.ItemAlternative;
using BeasBusiness.Models.ItemPrice;
using BeasBusiness.Models.ItemProperty;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Models.PostCalculation.PostCalculationResultLine;
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.ProductConfiguration;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Models.QcSample;
using BeasBusiness.Models.QcBatchToVerify;
using BeasBusiness.Models.Item.RawMaterial;
using QcBlockageReasonDto = BeasBusiness.Models.QcBlockageReason.QcBlockageReasonDto;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Models.RepairType;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.ComplaintOrigin;
using BeasBusiness.Models.ComplaintType;
using BeasBusiness.Models.ContactPerson;
using BeasBusiness.Models.NumberingSeries;
using BeasBusiness.Models.Views.ActiveWorkOrderTime;
using BeasBusiness.Models.Views.ItemSupplier;
using BeasBusiness.Models.Views.MrpCurrentIncome;
using BeasBusiness.Models.Views.MrpItemWarehouse;
using BeasBusiness.Models.Views.MrpResourceUtilization;
using BeasBusiness.Models.Views.WoReservationDemand;
using BeasBusiness.Models.Views.WoReservationStock;
using BeasBusiness.Models.Warehouse;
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
using LanguageDto = BeasBusiness.Models.Language.LanguageLookupDto;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Models.Milestone;
using BeasBusiness.Models.Priority;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using BeasBusiness.Models.Maintenance.ExternalMaintenance;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.CustomerEquipmentCard;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Models.Resource.ResourceType;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Models.Resource.TransitTime;
using BeasBusiness.Models.Location;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.ShipToAddress;
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Models.AccessGroup;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.BusinessPartner;
using HrProductionTimeDto = BeasBusiness.Models.ProductionTime.ProductionTimeDto;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.PersonnelOrders;
using BeasBusiness.Models.WageType;
using BeasBusiness.Models.PersonnelGroup;
using BeasBusiness.Models.CostCarrier;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Models.MonthlyFigures;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.Country;
using BeasBusiness.Models.ShippingType;

namespace BeasBusiness.Data;

public static partial class ODataEdmModel
{
    /// <summary>
    /// Sets explicit keys for the DTO types. Without them, the convention builder looks for a
    /// property named Id or &lt;TypeName&gt;Id. Most types here are keyed by names such as Code,
    /// ItemCode or DocEntry, which that convention would not pick. A composite key means a client
    /// must supply every listed part in the key segment to address one entity. Rows that share some
    /// parts but differ in any one part are separate entities.
    /// </summary>
    private static void ConfigureRenrizaKeys(ODataConventionModelBuilder modelBuilder)
    {
        // RENRIZA master data
        modelBuilder.EntityType<ItemDto>()
            .HasKey(e => e.ItemCode);
        // UnitOfMeasureDto and UomGroupDto get single keys. UomGroupLineDto, registered further
        // down, reuses UgpEntry and adds LineNumber, so one group can have several lines.
        modelBuilder.EntityType<UnitOfMeasureDto>()
            .HasKey(e => e.UomCode);
        modelBuilder.EntityType<UomGroupDto>()
            .HasKey(e => e.UgpEntry);
        modelBuilder.EntityType<BeasBusiness.Models.Item.ScrapTable.ScrapTableDto>()
            .HasKey(e => e.Code);
        // Composite key (ScrapTableCode, From): one scrap table holds many value rows, one per
        // From value. Two rows with the same ScrapTableCode and the same From would map to the
        // same entity key.
        modelBuilder.EntityType<BeasBusiness.Models.Item.ScrapTable.ScrapTableValueDto>()
            .HasKey(e => new { e.ScrapTableCode, e.From });
        // RawMaterialDto and ScrapTable types are written with full namespaces. The RawMaterial
        // namespace is also imported above, so both spellings resolve to the same type.
        modelBuilder.EntityType<BeasBusiness.Models.Item.RawMaterial.RawMaterialDto>()
            .HasKey(e => e.Code);

        // The general ledger account DTO is keyed by its AcctCode property.
        modelBuilder.EntityType<GlAccountDto>()
            .HasKey(e => e.AcctCode);

        // Composite primary keys
        modelBuilder.EntityType<MrpResultDto>()
            .HasKey(e => new { e.ScenarioId, e.ItemCode, e.ItemVersion });

        // MRP resource utilization — keyed per (ScenarioId, ResourceCode)
        modelBuilder.EntityType<MrpResourceUtilizationDto>()
            .HasKey(e => new { e.ScenarioId, e.ResourceCode });

        // MrpDetailDto extends the (ScenarioId, ItemCode) prefix used by MrpResultDto with Version
        // and Position. Its property is named Version, whereas MrpResultDto uses ItemVersion.
        // HasKey binds to the compiled property, so each name must match its own DTO.
        modelBuilder.EntityType<MrpDetailDto>()
            .HasKey(e => new { e.ScenarioId, e.ItemCode, e.Version, e.Position });
        // A four-part key: two price rows for the same CardCode, ItemCode and LineNum are distinct
        // only if their QuantityLineNum differs. For example, QuantityLineNum 0 and 1 give two
        // entities.
        modelBuilder.EntityType<ItemPriceDto>()
            .HasKey(e => new { e.CardCode, e.ItemCode, e.LineNum, e.QuantityLineNum });

        // Single key
        modelBuilder.EntityType<MrpOrderDto>()
            .HasKey(e => e.Id);
        // The forecast is keyed by a single Code property, in the same way as most master-data
        // types below.
        modelBuilder.EntityType<ForecastDto>()
            .HasKey(e => e.Code);

        // ItemProperty.Number is a `short`, so the EDM key type is Int16
        modelBuilder.EntityType<ItemPropertyDto>()
            .HasKey(e => e.Number);

        // MRP report views
        modelBuilder.EntityType<MrpCurrentIncomeDto>()
            .HasKey(e => e.Key);
        // Keyed per scenario, item and warehouse. The same item in two warehouses of one scenario
        // yields two entities.
        modelBuilder.EntityType<MrpItemWarehouseDto>()
            .HasKey(e => new { e.ScenarioId, e.ItemCode, e.WhsCode });

        // ItemSupplier view — composite key
        modelBuilder.EntityType<ItemSupplierDto>()
            .HasKey(e => new { e.ItemCode, e.Kind, e.CardCode, e.CatalogNumber });

        // ItemAlternativeDto is scoped by ScenarioId as well. The same OrigItem/AltItem pair may
        // therefore appear once per scenario.
        modelBuilder.EntityType<ItemAlternativeDto>()
            .HasKey(e => new { e.ScenarioId, e.OrigItem, e.AltItem });

        // Active work order time view — single key BookingId
        modelBuilder.EntityType<ActiveWorkOrderTimeDto>()
            .HasKey(e => e.BookingId);

        // WO reservation views — composite keys
        modelBuilder.EntityType<WoReservationDemandDto>()
            .HasKey(e => new { e.WorkOrderId, e.WorkOrderPositionId, e.BomLineId });
        // Five-part key. Stock rows that match on item, warehouse, SysNumber and BinCode still
        // count as separate entities when their Rfid differs.
        modelBuilder.EntityType<WoReservationStockDto>()
            .HasKey(e => new { e.ItemCode, e.WarehouseCode, e.SysNumber, e.BinCode, e.Rfid });
        // UnreservedStockDto uses four parts with no Rfid, and lists SysNumber after BinCode. Rows
        // that differ only by Rfid share one key here, and the listed order fixes the key order
        // shown in $metadata.
        modelBuilder.EntityType<UnreservedStockDto>()
            .HasKey(e => new { e.ItemCode, e.WarehouseCode, e.BinCode, e.SysNumber });

        // Inventory transactions report DTO — Code as key
        modelBuilder.EntityType<InventoryTransactionProjectDto>()
            .HasKey(e => e.Code);

        // Other entity primary keys
        modelBuilder.EntityType<OperationDto>()
            .HasKey(e => e.Code);
        // This namespace is not imported above, so the type is written fully qualified. The same
        // is done for the other fully named DTOs in this method.
        modelBuilder.EntityType<BeasBusiness.Models.Item.OperationType.OperationTypeDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<CurrencyDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<MaterialGroupDto>()
            .HasKey(e => e.Code);
        // A material group can carry several surcharge rows: one per SchemaId and EntryNumber
        // within a MaterialGroupCode.
        modelBuilder.EntityType<MaterialGroupSurchargeDto>()
            .HasKey(e => new { e.MaterialGroupCode, e.SchemaId, e.EntryNumber });
        modelBuilder.EntityType<CalculationSchemaDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<ExpirationDefinitionDto>()
            .HasKey(e => e.Code);

        // Batch Calculation — header with composite key, price and schema report tables
        modelBuilder.EntityType<BatchCalculationDto>()
            .HasKey(e => e.Id);
        // BatchCalculationDto is keyed by Id alone, while BatchCalculationHeaderDto pairs Id with
        // HeaderId. One batch calculation can therefore have many header rows.
        modelBuilder.EntityType<BatchCalculationHeaderDto>()
            .HasKey(e => new { e.Id, e.HeaderId });
        // CalculationPriceDto uses Nr alone. CalculationPriceSchemaDto adds SortOrder, giving one
        // schema row per position under the same Nr.
        modelBuilder.EntityType<CalculationPriceDto>()
            .HasKey(e => e.Nr);
        modelBuilder.EntityType<CalculationPriceSchemaDto>()
            .HasKey(e => new { e.Nr, e.SortOrder });

        // Price lists are keyed by ListNum. The item price list below pairs ItemCode with
        // PriceListNum, so an item gets one entity per price list.
        modelBuilder.EntityType<PriceListDto>()
            .HasKey(e => e.ListNum);

        // ItemPriceList — composite PK (ItemCode, PriceListNum)
        modelBuilder.EntityType<BeasBusiness.Models.Item.ItemPriceList.ItemPriceListDto>()
            .HasKey(e => new { e.ItemCode, e.PriceListNum });

        // OverheadCostDto and CalculationScriptDto each use a single property key, BuchNrId and
        // ScriptId.
        modelBuilder.EntityType<OverheadCostDto>()
            .HasKey(e => e.BuchNrId);
        modelBuilder.EntityType<CalculationScriptDto>()
            .HasKey(e => e.ScriptId);
        // Resource — single string key (Code)
        modelBuilder.EntityType<ResourceDto>()
            .HasKey(e => e.Code);
        // CostRate — single key (CostRate)
        modelBuilder.EntityType<ResourceCostRateHeadDto>()
            .HasKey(e => e.CostRate);
        // Resource groups follow the single Code key used for ResourceDto.
        modelBuilder.EntityType<ResourceGroupDto>()
            .HasKey(e => e.Code);
        // ResourceAllocationDto uses InternalNumber alone. ResourceDowntimeDto, further down,
        // pairs ResourceCode with InternalNumber, so that value is unique per resource there
        // rather than on its own.
        modelBuilder.EntityType<ResourceAllocationDto>()
            .HasKey(e => e.InternalNumber);
        // Every WorkOrder… type registered further down starts its key with DocEntry, followed by
        // LineNumber and further parts.
        modelBuilder.EntityType<WorkOrderDto>()
            .HasKey(e => e.DocEntry);
        // Warehouses use WhsCode, which BinLocationDto, ItemWarehouseDto and several stock types
        // reuse as one part of their keys.
        modelBuilder.EntityType<WarehouseDto>()
            .HasKey(e => e.WhsCode);

        // BinLocation — composite key (WhsCode + BinCode)
        modelBuilder.EntityType<BinLocationDto>()
            .HasKey(e => new { e.WhsCode, e.BinCode });

        // The chained Ignore acts on the same configuration that HasKey returns. VariantsRaw is
        // left out of the EDM type, so it is absent from $metadata and response payloads, and
        // query options naming it are rejected.
        modelBuilder.EntityType<BeasBusiness.Models.Item.ItemMaterial.ItemMaterialDto>()
            .HasKey(e => new { e.ItemCode, e.PositionId })
            .Ignore(e => e.VariantsRaw);

        // ItemRouting — PK = (ItemCode, PositionId)
        modelBuilder.EntityType<ItemRoutingDto>()
            .HasKey(e => new { e.ItemCode, e.PositionId });
        // ItemVersion — composite PK (ItemCode, Version)
        modelBuilder.EntityType<ItemVersionDto>()
            .HasKey(e => new { e.ItemCode, e.Version });
        // ItemVersionStatus — PK = Status (string)
        modelBuilder.EntityType<ItemVersionStatusDto>()
            .HasKey(e => e.Status);

        // WarehouseRule — composite PK (Code, Type)
        modelBuilder.EntityType<WarehouseRuleDto>()
            .HasKey(e => new { e.Code, e.Type });
        // Each rule line adds LineId to its rule's (Code, Type) key, so one rule has many lines.
        modelBuilder.EntityType<WarehouseRuleLineDto>()
            .HasKey(e => new { e.Code, e.Type, e.LineId });

        // ItemWarehouse — composite PK (ItemCode, WhsCode)
        modelBuilder.EntityType<ItemWarehouseDto>()
            .HasKey(e => new { e.ItemCode, e.WhsCode });
        // Reservations, UoM group lines and work order positions all use a two-part key: a header
        // value plus LineNumber.
        modelBuilder.EntityType<ReservationDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber });
        modelBuilder.EntityType<UomGroupLineDto>()
            .HasKey(e => new { e.UgpEntry, e.LineNumber });
        modelBuilder.EntityType<WorkOrderPositionDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber });
        // Adding Parameter lets one work order position (DocEntry, LineNumber) carry several
        // parameter rows.
        modelBuilder.EntityType<WorkOrderPositionParameterDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.Parameter });
        // WorkOrderPositionListDto has exactly the WorkOrderPositionDto key. Only one list entity
        // can be addressed per position.
        modelBuilder.EntityType<WorkOrderPositionListDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber });
        // Routing rows add PosId beneath a position. The four DALROREL types that follow each add
        // one more position id on top of these three parts.
        modelBuilder.EntityType<WorkOrderRoutingDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.PosId });

        // WorkOrderRoutingDALROREL — Tool/Utility/Parallel/Alternative positions: composite PK (DocEntry, LineNumber, PosId, Tool/Utility/Parallel/AlternativePositionId)
        modelBuilder.EntityType<WorkOrderRoutingToolDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.PosId, e.ToolPositionId });
        // Same prefix as the tool entry, ending in UtilityPositionId.
        modelBuilder.EntityType<WorkOrderRoutingUtilityDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.PosId, e.UtilityPositionId });
        // Same prefix, ending in ParallelPositionId.
        modelBuilder.EntityType<WorkOrderRoutingParallelDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.PosId, e.ParallelPositionId });
        // Same prefix, ending in AlternativePositionId.
        modelBuilder.EntityType<WorkOrderRoutingAlternativeDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.PosId, e.AlternativePositionId });
        // Work order material rows are identified by BomLineId within a position.
        modelBuilder.EntityType<WorkOrderMaterialDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.BomLineId });
        // Work order statuses and project statuses each use a StatusId key.
        modelBuilder.EntityType<WorkOrderStatusDto>()
            .HasKey(e => e.StatusId);
        modelBuilder.EntityType<ProjectStatusDto>()
            .HasKey(e => e.StatusId);
        // PrecalculationDto is keyed by Id. PrecalculationStructureDto pairs PrecalculationId with
        // BuchnrId, so one precalculation holds several structure rows.
        modelBuilder.EntityType<BeasBusiness.Models.Precalculation.PrecalculationDto>()
            .HasKey(e => e.Id);
        modelBuilder.EntityType<BeasBusiness.Models.Precalculation.PrecalculationStructureDto>()
            .HasKey(e => new { e.PrecalculationId, e.BuchnrId });
        // Short variants are keyed by Code, while the product configuration header below uses
        // Variant.
        modelBuilder.EntityType<ShortVariantDto>()
            .HasKey(e => e.Code);

        // ProductConfiguration — header table keyed by Variant
        modelBuilder.EntityType<ProductConfigurationDto>()
            .HasKey(e => e.Variant);

        // MaintenanceStatus — PK = StatusId (string)
        modelBuilder.EntityType<MaintenanceStatusDto>()
            .HasKey(e => e.StatusId);

        // WorkOrderCalculationSchemaDto and WorkOrderCalculationHeaderDto share the identical
        // four-part key (DocEntry, LineNumber, CalcNrId, CalcHeaderId).
        modelBuilder.EntityType<WorkOrderCalculationSchemaDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.CalcNrId, e.CalcHeaderId });
        modelBuilder.EntityType<WorkOrderCalculationHeaderDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.CalcNrId, e.CalcHeaderId });

        // PostCalculationDto uses a plain Id.
        modelBuilder.EntityType<BeasBusiness.Models.PostCalculation.PostCalculationDto>()
            .HasKey(e => e.Id);
        // The run key lists CalcHeaderId before CalcNrId, the reverse of the work order
        // calculation types. Key order shapes $metadata and generated links. Clients that name
        // each key part are unaffected.
        modelBuilder.EntityType<BeasBusiness.Models.PostCalculation.PostCalculationRun.PostCalculationRunDto>()
            .HasKey(e => new { e.CalcHeaderId, e.CalcNrId });
        // The result and result line DTOs share one four-part key. A key addresses at most one
        // result line per work order position and calculation run.
        modelBuilder.EntityType<BeasBusiness.Models.PostCalculation.PostCalculationResult.PostCalculationResultDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.CalcHeaderId, e.CalcNrId });
        modelBuilder.EntityType<BeasBusiness.Models.PostCalculation.PostCalculationResultLine.PostCalculationResultLineDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.CalcHeaderId, e.CalcNrId });
        modelBuilder.EntityType<ContactPersonDto>()
            .HasKey(e => e.Code);
        // Contact persons and countries are keyed by Code.
        modelBuilder.EntityType<CountryDto>()
            .HasKey(e => e.Code);

        // ItemGroup — smallint key (Code)
        modelBuilder.EntityType<BeasBusiness.Models.Item.ItemGroup.ItemGroupDto>()
            .HasKey(e => e.Code);

        // Numbering series are keyed by Series. The next entry is fully qualified even though its
        // namespace is also imported.
        modelBuilder.EntityType<NumberingSeriesDto>()
            .HasKey(e => e.Series);
        modelBuilder.EntityType<BeasBusiness.Models.ShippingType.ShippingTypeDto>()
            .HasKey(e => e.Code);

        // Specific DTOs with a composite key (or key type differing from int)
        modelBuilder.EntityType<ResourceCalendarDto>()
            .HasKey(e => new { e.ResourceType, e.Resource, e.Date });
        // The configuration is kept in a variable so the key and both exclusions apply to the same
        // BeasJournalDto entry without calling EntityType again.
        var journal = modelBuilder.EntityType<BeasJournalDto>();
        journal.HasKey(e => e.DocEntry);
        // ProtokollLines and Sections are kept out of the EDM type, so they appear neither in
        // $metadata nor in serialized journal entities.
        journal.Ignore(e => e.ProtokollLines);
        journal.Ignore(e => e.Sections);
        // QcOrderDto uses (ChargeId, DocumentNumber, NodeId). QcOrderLineDto adds PositionId, and
        // QcSampleDto, further down, reuses the same three parts as the order.
        modelBuilder.EntityType<QcOrderDto>()
            .HasKey(e => new { e.ChargeId, e.DocumentNumber, e.NodeId });
        modelBuilder.EntityType<QcOrderLineDto>()
            .HasKey(e => new { e.ChargeId, e.DocumentNumber, e.NodeId, e.PositionId });
        modelBuilder.EntityType<InterruptionReasonDto>()
            .HasKey(e => e.ReasonId);
        // Interruptions are keyed by AplatzId together with IntNr, so IntNr alone need not be
        // unique.
        modelBuilder.EntityType<InterruptionDto>()
            .HasKey(e => new { e.AplatzId, e.IntNr });

        // ReasonForScrap — single string key (ScrapId)
        modelBuilder.EntityType<ReasonForScrapDto>()
            .HasKey(e => e.ScrapId);

        // BillOfMaterial — header keyed by ItemCode
        modelBuilder.EntityType<BillOfMaterialHeaderDto>()
            .HasKey(e => e.ItemCode);

        // Routing — header keyed by ItemCode
        modelBuilder.EntityType<RoutingHeaderDto>()
            .HasKey(e => e.ItemCode);

        // ItemRoutingDALROREL — composite primary key (ItemCode, PositionId, Tool/Utility/Parallel/AlternativePositionId)
        modelBuilder.EntityType<BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingToolDto>()
            .HasKey(e => new { e.ItemCode, e.PositionId, e.ToolPositionId });
        // The item routing DALROREL entries mirror the work order ones, but without DocEntry and
        // LineNumber. Each is (ItemCode, PositionId) plus its own position id.
        modelBuilder.EntityType<BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingUtilityDto>()
            .HasKey(e => new { e.ItemCode, e.PositionId, e.UtilityPositionId });
        modelBuilder.EntityType<BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingParallelDto>()
            .HasKey(e => new { e.ItemCode, e.PositionId, e.ParallelPositionId });
        modelBuilder.EntityType<BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL.ItemRoutingAlternativeDto>()
            .HasKey(e => new { e.ItemCode, e.PositionId, e.AlternativePositionId });

        // Tools, time operators, time types, time type groups, production types and statement
        // cycles all use a single Code key.
        modelBuilder.EntityType<ToolDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<TimeOperatorDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<TimeTypeDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<BeasBusiness.Models.TimeTypeGroup.TimeTypeGroupDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<ProductionTypeDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<BeasBusiness.Models.StatementCycle.StatementCycleDto>()
            .HasKey(e => e.Code);
        // The operation DALROREL entries follow the same pattern, keyed by OperationCode instead
        // of ItemCode plus PositionId.
        modelBuilder.EntityType<BeasBusiness.Models.Operation.OperationDALROREL.OperationToolDto>()
            .HasKey(e => new { e.OperationCode, e.ToolPositionId });
        modelBuilder.EntityType<BeasBusiness.Models.Operation.OperationDALROREL.OperationUtilityDto>()
            .HasKey(e => new { e.OperationCode, e.UtilityPositionId });
        modelBuilder.EntityType<BeasBusiness.Models.Operation.OperationDALROREL.OperationParallelDto>()
            .HasKey(e => new { e.OperationCode, e.ParallelPositionId });
        modelBuilder.EntityType<BeasBusiness.Models.Operation.OperationDALROREL.OperationAlternativeDto>()
            .HasKey(e => new { e.OperationCode, e.AlternativePositionId });
        // QC templates, groups, blockage reasons (through the alias), repair types and complaint
        // origin/type lookups are keyed by Code.
        modelBuilder.EntityType<QcTemplateDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<QcGroupDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<QcBlockageReasonDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<RepairTypeDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<ComplaintOriginDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<ComplaintTypeDto>()
            .HasKey(e => e.Code);
        // Complaints use Id. The four complaint sub-tables that follow key each row by ComplaintId
        // and PositionId.
        modelBuilder.EntityType<ComplaintDto>()
            .HasKey(e => e.Id);
        modelBuilder.EntityType<BeasBusiness.Models.Complaint.ComplaintTypeLine.ComplaintTypeLineDto>()
            .HasKey(e => new { e.ComplaintId, e.PositionId });
        modelBuilder.EntityType<BeasBusiness.Models.Complaint.ComplaintOriginLine.ComplaintOriginLineDto>()
            .HasKey(e => new { e.ComplaintId, e.PositionId });
        modelBuilder.EntityType<BeasBusiness.Models.Complaint.ComplaintPersonnelLine.ComplaintPersonnelLineDto>()
            .HasKey(e => new { e.ComplaintId, e.PositionId });
        modelBuilder.EntityType<BeasBusiness.Models.Complaint.ComplaintAttachment.ComplaintAttachmentDto>()
            .HasKey(e => new { e.ComplaintId, e.PositionId });
        modelBuilder.EntityType<QcValuationDto>()
            .HasKey(e => e.ValuationId);
        // An inspection plan is identified per item and customer. Plan positions add PositionId.
        modelBuilder.EntityType<QcInspectionPlanDto>()
            .HasKey(e => new { e.ItemCode, e.CustomerId });
        modelBuilder.EntityType<QcInspectionPlanPositionDto>()
            .HasKey(e => new { e.ItemCode, e.CustomerId, e.PositionId });
        // Sampling rows omit CustomerId and are keyed by ItemCode and FromQuantity. Two rows for
        // the same item and FromQuantity collide regardless of customer.
        modelBuilder.EntityType<QcInspectionPlanSamplingDto>()
            .HasKey(e => new { e.ItemCode, e.FromQuantity });
        // Parallel plans pair the parent (ItemCode, CustomerId) with a sub (SubItemCode,
        // SubCustomerId).
        modelBuilder.EntityType<QcInspectionPlanParallelPlanDto>()
            .HasKey(e => new { e.ItemCode, e.CustomerId, e.SubItemCode, e.SubCustomerId });
        modelBuilder.EntityType<BeasBusiness.Models.QcReference.QcReferenceDto>()
            .HasKey(e => e.Number);
        modelBuilder.EntityType<QcSampleDto>()
            .HasKey(e => new { e.ChargeId, e.DocumentNumber, e.NodeId });
        // Six-part key: a batch row is distinct per item, DistNumber and warehouse, and per QC
        // order key, generation and node.
        modelBuilder.EntityType<QcBatchToVerifyDto>()
            .HasKey(e => new { e.ItemCode, e.DistNumber, e.WhsCode, e.QcOrderKey, e.QcOrderGeneration, e.QcOrderNodeId });

        // Batch stock is split down to BinCode and Rfid. The warehouse-level batch stock and
        // serial stock types stop at (AbsEntry, WhsCode).
        modelBuilder.EntityType<BeasBusiness.Models.Batch.BatchStockDto>()
            .HasKey(e => new { e.AbsEntry, e.WhsCode, e.BinCode, e.Rfid });
        modelBuilder.EntityType<BeasBusiness.Models.Batch.BatchWarehouseStockDto>()
            .HasKey(e => new { e.AbsEntry, e.WhsCode });
        // Serial — composite PK (AbsEntry, WhsCode)
        modelBuilder.EntityType<BeasBusiness.Models.Serial.SerialStockDto>()
            .HasKey(e => new { e.AbsEntry, e.WhsCode });
        modelBuilder.EntityType<PriorityDto>()
            .HasKey(e => e.PriorityId);
        modelBuilder.EntityType<MilestoneDto>()
            .HasKey(e => e.Code);
        // One unit pair can hold several conversions. For example, FromUomCode 'A' to ToUomCode
        // 'B' with two ConversionType values gives two entities.
        modelBuilder.EntityType<UomConversionDto>()
            .HasKey(e => new { e.FromUomCode, e.ToUomCode, e.ConversionType });
        modelBuilder.EntityType<ManufacturerDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<WeightUnitDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<ResourceDowntimeDto>()
            .HasKey(e => new { e.ResourceCode, e.InternalNumber });
        // MaintenanceObjectDto, InternalMaintenanceDto and ExternalMaintenanceDto each use
        // MaintenanceNumber alone.
        modelBuilder.EntityType<MaintenanceObjectDto>()
            .HasKey(e => e.MaintenanceNumber);
        modelBuilder.EntityType<InternalMaintenanceDto>()
            .HasKey(e => e.MaintenanceNumber);
        modelBuilder.EntityType<ExternalMaintenanceDto>()
            .HasKey(e => e.MaintenanceNumber);
        // Plans add PlanId to MaintenanceNumber. Orders add DocEntry on top of that, and history
        // rows use HistoryCounter instead.
        modelBuilder.EntityType<MaintenanceOrderDto>()
            .HasKey(e => new { e.MaintenanceNumber, e.PlanId, e.DocEntry });
        modelBuilder.EntityType<MaintenancePlanDto>()
            .HasKey(e => new { e.MaintenanceNumber, e.PlanId });
        modelBuilder.EntityType<MaintenanceHistoryDto>()
            .HasKey(e => new { e.MaintenanceNumber, e.HistoryCounter });
        modelBuilder.EntityType<SerialNumberDto>()
            .HasKey(e => e.AbsEntry);
        modelBuilder.EntityType<CustomerEquipmentCardDto>()
            .HasKey(e => e.EquipmentId);
        // Resource planning rows are distinct per Resource and DateFrom. ResourceCalendarDto,
        // earlier, also adds ResourceType.
        modelBuilder.EntityType<ResourcePlanningDto>()
            .HasKey(e => new { e.Resource, e.DateFrom });
        modelBuilder.EntityType<ResourceTypeDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<ResourceLayerPlanDto>()
            .HasKey(e => e.Code);
        // The key is directional: (SourceResourceId A, DestinationResourceId B) and (B, A) are two
        // separate transit time entities.
        modelBuilder.EntityType<TransitTimeDto>()
            .HasKey(e => new { e.SourceResourceId, e.DestinationResourceId });
        modelBuilder.EntityType<LocationDto>()
            .HasKey(e => e.Code);
        // LanguageDto is the alias for LanguageLookupDto, so that type is the one registered with
        // SprId as key.
        modelBuilder.EntityType<LanguageDto>()
            .HasKey(e => e.SprId);
        modelBuilder.EntityType<BusinessPlaceDto>()
            .HasKey(e => e.BranchId);
        // Projects use Code, and project tasks use Prjuid.
        modelBuilder.EntityType<ProjectDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<ProjectTaskDto>().HasKey(e => e.Prjuid);
        // One business partner's ShipToCode can appear once per AddressType.
        modelBuilder.EntityType<ShipToAddressDto>()
            .HasKey(e => new { e.CardCode, e.ShipToCode, e.AddressType });
        modelBuilder.EntityType<CostCenterDto>()
            .HasKey(e => e.Code);
        modelBuilder.EntityType<AccessGroupDto>()
            .HasKey(e => e.Code);
        // Sales orders and invoices are keyed by DocEntry.
        modelBuilder.EntityType<SalesOrderDto>()
            .HasKey(e => e.DocEntry);
        modelBuilder.EntityType<InvoiceDto>()
            .HasKey(e => e.DocEntry);
        // CardCode here is also part of the ItemPriceDto and ShipToAddressDto keys.
        modelBuilder.EntityType<BusinessPartnerDto>().HasKey(e => e.CardCode);
        // HrProductionTimeDto is the alias for ProductionTimeDto in the ProductionTime namespace.
        modelBuilder.EntityType<HrProductionTimeDto>().HasKey(e => e.BuchNrId);
        modelBuilder.EntityType<PersonnelDto>().HasKey(e => e.PersId);
        modelBuilder.EntityType<WageTypeDto>().HasKey(e => e.WageType);
        modelBuilder.EntityType<PersonnelGroupDto>().HasKey(e => e.PersonnelGroup);
        modelBuilder.EntityType<CostCarrierDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<AbsenceTypeDto>().HasKey(e => e.AbsenceReasonId);
        modelBuilder.EntityType<PeriodRuleDto>().HasKey(e => e.StdRglId);
        modelBuilder.EntityType<ShiftDefinitionDto>().HasKey(e => e.SchichtId);
        modelBuilder.EntityType<DayTemplateDto>().HasKey(e => e.TagmusterId);
        // The factory calendar uses DateId as its single key, and attendance reports are keyed by
        // ReportName.
        modelBuilder.EntityType<FactoryCalendarDto>().HasKey(e => e.DateId);
        modelBuilder.EntityType<AttendanceReportDto>().HasKey(e => e.ReportName);
        // Personnel shift models are distinct per PersId and VonDatum, and special shifts per
        // PersId and DatumId.
        modelBuilder.EntityType<PersonnelShiftModelDto>()
            .HasKey(e => new { e.PersId, e.VonDatum });
        modelBuilder.EntityType<PersonnelSpecialShiftDto>()
            .HasKey(e => new { e.PersId, e.DatumId });
        // Monthly figures use a three-part key of PersId, Jahr and Monat, giving one entity per
        // person and period.
        modelBuilder.EntityType<MonthlyFiguresDto>()
            .HasKey(e => new { e.PersId, e.Jahr, e.Monat });
        modelBuilder.EntityType<PersonnelOrderDto>()
            .HasKey(e => e.BuchNrId);
        // Time receipts use SystemNumber. Their operations are keyed by DocEntry, LineNumber and
        // LineNumber2.
        modelBuilder.EntityType<TimeReceiptDto>()
            .HasKey(e => e.SystemNumber);
        modelBuilder.EntityType<TimeReceiptOperationDto>()
            .HasKey(e => new { e.DocEntry, e.LineNumber, e.LineNumber2 });
    }
}
