using System;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.OperationCatalog;

/// <summary>
/// Comprehensive DTO for OPLN/PLNT operation catalog entries
/// </summary>
public class OperationCatalogDto
{
    #region Core Properties

    /// <summary>Operation number (KENNUNG) - Primary key</summary>
    [MinLength(1)]
    public required string Code { get; set; }

    /// <summary>Match code for search/identification (MATCHCODE)</summary>
    public string? MatchCode { get; set; }

    /// <summary>Description (BEZ)</summary>
    public string? Description { get; set; }

    /// <summary>Resource ID (KAPAGRUPPE)</summary>
    public string? ResourceId { get; set; }
    
    /// <summary>Resource description (FTG.BEZ)</summary>
    public string? ResourceDescription { get; set; }

    /// <summary>Operation type ID (ARBEITSSCHRITT_ID)</summary>
    public string? OperationType { get; set; }
    
    /// <summary>Type coloring (FAA.COLORID)</summary>
    public int? OperationTypeColorId { get; set; }

    /// <summary>Type bitmap (FAA.BITMAPNAME)</summary>
    public string? OperationTypeBitmapId { get; set; }

    /// <summary>Operation type description (FAA.BEZ)</summary>
    public string? OperationTypeDescription { get; set; }

    /// <summary>Coloring for resource (FTG.COLORID)</summary>
    public int? ResourceColorId { get; set; }
    
    /// <summary>Bitmap for resource (FTG.BITMAPNAME)</summary>
    public string? ResourceBitmapId { get; set; }
    
    #endregion

    #region Time Properties

    /// <summary>Setup time (RUESTZEIT)</summary>
    public decimal? SetupTime { get; set; }

    /// <summary>Production time (FERTIGUNGSZEIT)</summary>
    public decimal? ProductionTime { get; set; }

    /// <summary>Post-production time (FERTIGUNGSZEIT_NACH)</summary>
    public decimal? PostProductionTime { get; set; }

    /// <summary>Single time (EINZELZEIT)</summary>
    public decimal? SingleTime { get; set; }

    /// <summary>Setup time 2 (RUESTZEIT2)</summary>
    public decimal? SetupTime2 { get; set; }

    #endregion

    #region Planning Properties

    /// <summary>Utilization (ETTE)</summary>
    public decimal? Utilization { get; set; }

    /// <summary>Quantity (MENGE)</summary>
    public decimal? Quantity { get; set; }

    /// <summary>Quantity per (MENGE_JE)</summary>
    public decimal? QuantityPer { get; set; }

    /// <summary>Quantity time unit (MENGE_ZEIT_EINHEIT)</summary>
    public int? QuantityTimeUnit { get; set; }

    /// <summary>Number of lot sizes (ANZAHL_MENGEN_INS)</summary>
    public decimal? NumberOfLotSizes { get; set; }

    /// <summary>Partial lot size (TEILLOSGROESSE)</summary>
    public decimal? PartialLotSize { get; set; }

    /// <summary>Overlap limit (UEBERLAPP)</summary>
    public decimal? OverlapLimit { get; set; }

    #endregion

    #region Classification Properties

    /// <summary>Processing type ID (PROZESSTYP_ID)</summary>
    public string? ProcessingTypeId { get; set; }

    /// <summary>Wage group (BEARBEITUNGSKATEGORIE)</summary>
    public string? WageGroup { get; set; }

    /// <summary>Time recording type (ZEITERFASSUNG_BDE/BDA)</summary>
    public string? TimeRecordingType { get; set; }

    /// <summary>Time recording date (ZEITERFASSUNG_DATUM)</summary>
    public DateTime? TimeRecordingDate { get; set; }

    /// <summary>Time type (ZEITART)</summary>
    public string? TimeType { get; set; }

    /// <summary>Data collection/indirect type (INDIREKTE_ERFASSUNG)</summary>
    public string? DataCollection { get; set; }

    #endregion

    #region Multi-Machine Properties

    /// <summary>Scrap factor (ZUSCHLAGSFAKTOR)</summary>
    public decimal? ScrapFactor { get; set; }

    /// <summary>Quantity/Scrap (MENGE_AUSSCHUSS)</summary>
    public decimal? QuantityScrap { get; set; }

    /// <summary>Multi-machine occupation (OPERATION_IM_PLAN)</summary>
    public string? MultiMachineOccupation { get; set; }

    /// <summary>Multi-machine occupation count (OPERATION_ANZ)</summary>
    public decimal? MultiMachineOccupationCount { get; set; }

    /// <summary>Multi-machine requirement (BEARBEITUNG)</summary>
    public decimal? MultiMachineRequirement { get; set; }

    #endregion
    
    #region Subcontracting

    /// <summary>Subcontract/outsourcing (FREMDARBEIT)</summary>
    public string? Subcontract { get; set; }

    /// <summary>Subcontract from item (FREMDARBEIT_ARTIKEL)</summary>
    public int? SubcontractFromItem { get; set; }

    /// <summary>Price list to consider (PREISLISTE_IN_BETRACHT)</summary>
    public int? PriceListConsider { get; set; }
    
    /// <summary>Subcontract item code (FREMDARBEITSARTIKEL)</summary>
    public string? SubcontractItemCode { get; set; }
    
    /// <summary>Subcontract price (FREMDARBEITSPREIS)</summary>
    public decimal? SubcontractPrice { get; set; }

    /// <summary>Subcontract price per (FREMDARBEITSPREIS_JE)</summary>
    public decimal? SubcontractPricePer { get; set; }

    /// <summary>Subcontract minimum price (FREMDARBEITSPREIS_MIN)</summary>
    public decimal? SubcontractMinPrice { get; set; }

    /// <summary>Subcontract transport price (TRANSPORTPREIS)</summary>
    public decimal? SubcontractTransportPrice { get; set; }

    /// <summary>Subcontract transport price type (TRANSPORTPREIS_OPTION)</summary>
    public int? SubcontractTransportPriceType { get; set; }

    /// <summary>Subcontract currency (FREMDARBEITSWAEHRUNG)</summary>
    public string? SubcontractCurrency { get; set; }

    /// <summary>Vendor code (KUNDE)</summary>
    public string? CardCode { get; set; }

    #endregion

    #region Advanced Properties

    /// <summary>Time type ID (ZEITART_ID)</summary>
    public string? TimeTypeId { get; set; }

    /// <summary>Production time type ID (FERTIGUNGSZEITART)</summary>
    public string? ProductionTimeTypeId { get; set; }

    /// <summary>Setup time type ID (RUESTZEITART)</summary>
    public string? SetupTimeTypeId { get; set; }

    /// <summary>Production time 2 type ID (FERTIGUNGSZEITART2)</summary>
    public string? ProductionTimeTypeId2 { get; set; }

    /// <summary>Post-production time type ID (FERTIGUNGSZEITART_NACH)</summary>
    public string? PostProductionTimeTypeId { get; set; }

    /// <summary>Quality control ID (QUALITAETSKONTROLLE_ID)</summary>
    public string? QcId { get; set; }

    /// <summary>Active formula (FORMEL)</summary>
    public string? ActiveFormula { get; set; }

    /// <summary>Formula (OPF_FORMEL)</summary>
    public string? Formula { get; set; }

    /// <summary>Production stage (AG)</summary>
    public string? Milestone { get; set; }

    /// <summary>Pre-calc invisible (VORKALK_INVISIBLE)</summary>
    public int? PreCalcInvisible { get; set; }

    /// <summary>Work order invisible (AA_INVISIBLE)</summary>
    public int? WorkOrderInvisible { get; set; }

    /// <summary>Work order lock (AA_LOCK)</summary>
    public int? WorkOrderLock { get; set; }

    /// <summary>Min quantity lock (MIN_MENGE_LOCK)</summary>
    public int? MinQuantityLock { get; set; }

    /// <summary>Post-calc invisible (NACH_KALK_INVISIBLE)</summary>
    public int? PostCalcInvisible { get; set; }

    /// <summary>Deleted field mark (GELOESCHT)</summary>
    public int? Cancel { get; set; }

    /// <summary>Raw material unit ID (MENGEEINHEIT_MATERIAL_ID)</summary>
    public string? RawMaterialUnitId { get; set; }

    /// <summary>Raw material factor (FAKTOR_MATERIAL)</summary>
    public decimal? RawMaterialFactor { get; set; }

    /// <summary>Flags (FLAGS)</summary>
    public string? Flags { get; set; }

    #endregion

    #region CAFT Properties

    /// <summary>CAFT info (CAFT_INFO)</summary>
    public string? CaftInfo { get; set; }

    /// <summary>Image 1 (IMAGE1)</summary>
    public string? Image1 { get; set; }

    /// <summary>Image 2 (IMAGE2)</summary>
    public string? Image2 { get; set; }

    /// <summary>Image 3 (IMAGE3)</summary>
    public string? Image3 { get; set; }

    /// <summary>Scripts (SCRIPTS)</summary>
    public string? Scripts { get; set; }

    /// <summary>Instructions (ARBEITSANWEISUNGEN)</summary>
    public string? Instructions { get; set; }

    #endregion

    #region Purchase Order Warehouse

    /// <summary>Purchase order warehouse (WHSCODE_FREMDARB_BESTELLUNG)</summary>
    public string? PurchaseOrderWarehouse { get; set; }

    #endregion

    #region User Defined Fields (UDF1-UDF15)

    /// <summary>User defined field 1 (UDF1)</summary>
    public string? UDF1 { get; set; }
    
    /// <summary>User defined field 2 (UDF2)</summary>
    public string? UDF2 { get; set; }
    
    /// <summary>User defined field 3 (UDF3)</summary>
    public string? UDF3 { get; set; }
    
    /// <summary>User defined field 4 (UDF4)</summary>
    public string? UDF4 { get; set; }
    
    /// <summary>User defined field 5 (UDF5)</summary>
    public string? UDF5 { get; set; }
    
    /// <summary>User defined field 6 (UDF6)</summary>
    public string? UDF6 { get; set; }
    
    /// <summary>User defined field 7 (UDF7)</summary>
    public string? UDF7 { get; set; }
    
    /// <summary>User defined field 8 (UDF8)</summary>
    public string? UDF8 { get; set; }
    
    /// <summary>User defined field 9 (UDF9)</summary>
    public string? UDF9 { get; set; }
    
    /// <summary>User defined field 10 (UDF10)</summary>
    public string? UDF10 { get; set; }
    
    /// <summary>User defined field 11 (UDF11)</summary>
    public string? UDF11 { get; set; }
    
    /// <summary>User defined field 12 (UDF12)</summary>
    public string? UDF12 { get; set; }
    
    /// <summary>User defined field 13 (UDF13)</summary>
    public string? UDF13 { get; set; }
    
    /// <summary>User defined field 14 (UDF14)</summary>
    public string? UDF14 { get; set; }
    
    /// <summary>User defined field 15 (UDF15)</summary>
    public string? UDF15 { get; set; }
    #endregion

    #region Standard Fields

    /// <summary>Creation timestamp (ERSTELLZEIT)</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Created user (ERSTELLUSER)</summary>
    public string? CreatedUser { get; set; }

    /// <summary>Modified timestamp (AENDERUNGSZEIT)</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Modified user (AENDERUNGSUSER)</summary>
    public string? ModifiedUser { get; set; }

    #endregion
}
