using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Operation
{
    /// <summary>
    /// Entity representing an operation (work operation) in the database.
    /// Maps to the BEAS_AG table. An operation defines a single work step performed at a resource
    /// (machine) as part of a product/article's manufacturing process.
    /// </summary>
    [PermissionResource("operation-catalogs", Category = "Master Data", Module = "Operations")]
    [Table("BEAS_AG")]
    [PrimaryKey(nameof(Code))]
    [Auditable("Operation", Category = "MasterData")]
    internal class OperationDB
    {
        /// <summary>Unique code of the operation (AG_ID, max 20 characters). Primary key.</summary>
        [Key]
        [Column("AG_ID")]
        [StringLength(20)]
        public required string Code { get; set; }

        /// <summary>Short alternative lookup code for quick entry of the operation (max 20 characters).</summary>
        [Column("MatchCode")]
        [StringLength(20)]
        public string? MatchCode { get; set; }

        /// <summary>Description of the operation.</summary>
        [Column("BEZ")]
        public string? Description { get; set; }

        /// <summary>Reference to the machine/cost center (resource) where the operation is performed (APLATZ_ID, max 20 characters).</summary>
        [Column("APLATZ_ID")]
        [StringLength(20)]
        public string? ResourceId { get; set; }

        /// <summary>Processing type of the operation (BEARBEITUNGS_ART, max 20 characters).</summary>
        [Column("BEARBEITUNGS_ART")]
        [StringLength(20)]
        public string? MachiningType { get; set; }

        /// <summary>Operation type reference (AGTYP, max 20 characters).</summary>
        [Column("AGTYP")]
        [StringLength(20)]
        public string? OperationType { get; set; }

        /// <summary>Setup time (TRAPLATZ).</summary>
        [Column("TRAPLATZ")]
        [Precision(19, 6)]
        public decimal? SetupTime { get; set; }

        /// <summary>Production time (THAPLATZ).</summary>
        [Column("THAPLATZ")]
        [Precision(19, 6)]
        public decimal? ProductionTime { get; set; }

        /// <summary>Post-production time (TNAPLATZ).</summary>
        [Column("TNAPLATZ")]
        [Precision(19, 6)]
        public decimal? PostProductionTime { get; set; }

        /// <summary>Single time (TEAPLATZ).</summary>
        [Column("TEAPLATZ")]
        [Precision(19, 6)]
        public decimal? SingleTime { get; set; }

        /// <summary>Setup time 2 (TR2APLATZ).</summary>
        [Column("TR2APLATZ")]
        [Precision(19, 6)]
        public decimal? SetupTime2 { get; set; }

        /// <summary>Utilization (NUTZEN).</summary>
        [Column("NUTZEN")]
        [Precision(19, 6)]
        public decimal? Utilization { get; set; }

        /// <summary>Quantity (ANZAHL).</summary>
        [Column("ANZAHL")]
        [Precision(19, 6)]
        public decimal? Quantity { get; set; }

        /// <summary>Quantity per time unit (MENGE_JE).</summary>
        [Column("MENGE_JE")]
        [Precision(19, 6)]
        public decimal? QuantityPer { get; set; }

        /// <summary>Time unit used for the quantity per time unit (MENGE_ZEITJE).</summary>
        [Column("MENGE_ZEITJE")]
        public int? QuantityTimeUnit { get; set; }
        /// <summary>Number of lot sizes (ANZLS).</summary>
        [Column("ANZLS")]
        [Precision(19, 6)]
        public decimal? NumberOfLotSizes { get; set; }

        /// <summary>Partial lot size (TL).</summary>
        [Column("TL")]
        [Precision(19, 6)]
        public decimal? PartialLotSize { get; set; }

        /// <summary>Overlap limit. <c>-1</c> means parallel overlapping (UEBLGRZ).</summary>
        [Column("UEBLGRZ")]
        [Precision(19, 6)]
        public decimal? OverlapLimit { get; set; }

        /// <summary>Reference to the processing type (BA_ID, max 20 characters).</summary>
        [Column("BA_ID")]
        [StringLength(20)]
        public string? ProcessingTypeId { get; set; }

        /// <summary>Wage group of the operation (max 2 characters).</summary>
        [Column("LOHNGRUPPE")]
        [StringLength(2)]
        public string? WageGroup { get; set; }

        /// <summary>Time recording type (ZEITAUFNKZ, max 20 characters).</summary>
        [Column("ZEITAUFNKZ")]
        [StringLength(20)]
        public string? TimeRecordingType { get; set; }

        /// <summary>Time recording date (ZEITAUFNDAT).</summary>
        [Column("ZEITAUFNDAT")]
        public DateTime? TimeRecordingDate { get; set; }

        /// <summary>Time type (ZTART, max 4 characters).</summary>
        [Column("ZTART")]
        [StringLength(4)]
        public string? TimeType { get; set; }

        /// <summary>Data collection indicator (BDE, max 1 character).</summary>
        [Column("BDE")]
        [StringLength(1)]
        public string? DataCollection { get; set; }

        /// <summary>Scrap factor (AUSSCHUSSFAKTOR).</summary>
        [Column("AUSSCHUSSFAKTOR")]
        [Precision(19, 6)]
        public decimal? ScrapFactor { get; set; }

        /// <summary>Quantity scrap (MENGENAUSSCHUSS).</summary>
        [Column("MENGENAUSSCHUSS")]
        [Precision(19, 6)]
        public decimal? QuantityScrap { get; set; }

        /// <summary>Multi-machine occupation indicator (MEHRMASCHINENBELEGUNG, max 1 character).</summary>
        [Column("MEHRMASCHINENBELEGUNG")]
        [StringLength(1)]
        public string? MultiMachineOccupation { get; set; }

        /// <summary>Multi-machine occupation count (MEHRMASCHINENBELEGUNG_ANZ).</summary>
        [Column("MEHRMASCHINENBELEGUNG_ANZ")]
        [Precision(19, 6)]
        public decimal? MultiMachineOccupationCount { get; set; }

        /// <summary>Multi-machine requirement (MEHRMASCH_BED).</summary>
        [Column("MEHRMASCH_BED")]
        [Precision(19, 6)]
        public decimal? MultiMachineRequirement { get; set; }

        /// <summary>Indicates whether the operation is subcontracted (FAG, max 1 character).</summary>
        [Column("FAG")]
        [StringLength(1)]
        public string? Subcontract { get; set; }

        /// <summary>Code of the item representing the subcontracted operation (FAG_ITEMCODE, max 50 characters).</summary>
        [Column("FAG_ITEMCODE")]
        [StringLength(50)]
        public string? SubcontractItemCode { get; set; }

        /// <summary>Subcontracting price (FAG_PRICE).</summary>
        [Column("FAG_PRICE")]
        [Precision(19, 6)]
        public decimal? SubcontractPrice { get; set; }

        /// <summary>Price quantity of the subcontracting price (FAG_PRICEJE).</summary>
        [Column("FAG_PRICEJE")]
        [Precision(19, 6)]
        public decimal? SubcontractPricePer { get; set; }

        /// <summary>Minimum price for the subcontracting position (FAG_MINPRICE).</summary>
        [Column("FAG_MINPRICE")]
        [Precision(19, 6)]
        public decimal? SubcontractMinPrice { get; set; }

        /// <summary>Transport price of the subcontracting position (FAG_TRANSPORTPRICE).</summary>
        [Column("FAG_TRANSPORTPRICE")]
        [Precision(19, 6)]
        public decimal? SubcontractTransportPrice { get; set; }

        /// <summary>Transport price type (FAG_TRANSPORTPRICEA).</summary>
        [Column("FAG_TRANSPORTPRICEA")]
        public int? SubcontractTransportPriceType { get; set; }

        /// <summary>Currency of the subcontracting position (FAG_CURRENCY, max 6 characters).</summary>
        [Column("FAG_CURRENCY")]
        [StringLength(6)]
        public string? SubcontractCurrency { get; set; }

        /// <summary>Business partner code (max 30 characters).</summary>
        [Column("CardCode")]
        [StringLength(30)]
        public string? CardCode { get; set; }

        /// <summary>Default time type reference for the operation (TIMETYPE_ID, max 20 characters).</summary>
        [Column("TIMETYPE_ID")]
        [StringLength(20)]
        public string? TimeTypeId { get; set; }

        /// <summary>Time type reference for production time (PTIMETYPE_ID, max 20 characters).</summary>
        [Column("PTIMETYPE_ID")]
        [StringLength(20)]
        public string? ProductionTimeTypeId { get; set; }

        /// <summary>Time type reference for setup time (TRTIMETYPE_ID, max 20 characters).</summary>
        [Column("TRTIMETYPE_ID")]
        [StringLength(20)]
        public string? SetupTimeTypeId { get; set; }

        /// <summary>Time type reference for production time 2 (THTIMETYPE_ID, max 20 characters).</summary>
        [Column("THTIMETYPE_ID")]
        [StringLength(20)]
        public string? ProductionTimeTypeId2 { get; set; }

        /// <summary>Time type reference for post-production time (TNTIMETYPE_ID, max 20 characters).</summary>
        [Column("TNTIMETYPE_ID")]
        [StringLength(20)]
        public string? PostProductionTimeTypeId { get; set; }

        /// <summary>Quality control reference (QS_ID, max 50 characters).</summary>
        [Column("QS_ID")]
        [StringLength(50)]
        public string? QcId { get; set; }

        /// <summary>Active formula (AKTIVFORMEL, max 100 characters).</summary>
        [Column("AKTIVFORMEL")]
        [StringLength(100)]
        public string? ActiveFormula { get; set; }

        /// <summary>Formula (FORMEL, max 50 characters).</summary>
        [Column("FORMEL")]
        [StringLength(50)]
        public string? Formula { get; set; }

        /// <summary>Milestone (MILESTONE, max 20 characters).</summary>
        [Column("MILESTONE")]
        [StringLength(20)]
        public string? Milestone { get; set; }

        /// <summary>
        /// Visibility and lock columns are nullable integers rather than bool, so null, zero and
        /// other values stay distinct when read and written.
        /// </summary>
        [Column("PRECALC_UNVISIBLE")]
        public int? PreCalcInvisible { get; set; }

        [Column("WORKORDER_UNVISIBLE")]
        public int? WorkOrderInvisible { get; set; }

        [Column("WORKORDER_LOCK")]
        public int? WorkOrderLock { get; set; }

        [Column("MINQTYLOCK")]
        public int? MinQuantityLock { get; set; }

        [Column("POSTCALC_UNVISIBLE")]
        public int? PostCalcInvisible { get; set; }

        /// <summary>Cancel indicator (CANCEL).</summary>
        [Column("CANCEL")]
        public int? Cancel { get; set; }

        /// <summary>Reference to the raw-material unit of measure (RM_ME_ID, max 20 characters).</summary>
        [Column("RM_ME_ID")]
        [StringLength(20)]
        public string? RawMaterialUnitId { get; set; }

        /// <summary>Raw-material factor (RM_FAKTOR).</summary>
        [Column("RM_FAKTOR")]
        [Precision(27, 12)]
        public decimal? RawMaterialFactor { get; set; }

        /// <summary>Flags (max 100 characters).</summary>
        [Column("Flags")]
        [StringLength(100)]
        public string? Flags { get; set; }

        /// <summary>Additional information (CAFTINFO, max 2048 characters).</summary>
        [Column("CAFTINFO")]
        [StringLength(2048)]
        public string? CaftInfo { get; set; }

        /// <summary>First image (BILD1, max 100 characters).</summary>
        [Column("BILD1")]
        [StringLength(100)]
        public string? Image1 { get; set; }

        /// <summary>Second image (BILD2, max 100 characters).</summary>
        [Column("BILD2")]
        [StringLength(100)]
        public string? Image2 { get; set; }

        /// <summary>Third image (BILD3, max 100 characters).</summary>
        [Column("BILD3")]
        [StringLength(100)]
        public string? Image3 { get; set; }

        /// <summary>Scripts of the operation (SCRIPTS).</summary>
        [Column("SCRIPTS")]
        public string? Scripts { get; set; }

        /// <summary>Operation instructions (ANWEISUNGEN).</summary>
        [Column("ANWEISUNGEN")]
        public string? Instructions { get; set; }

        /// <summary>Purchase order warehouse (PO_WHS, max 20 characters).</summary>
        [Column("PO_WHS")]
        [StringLength(20)]
        public string? PurchaseOrderWarehouse { get; set; }

        /// <summary>User-defined field 1 (max 100 characters).</summary>
        [Column("UDF1")]
        [StringLength(100)]
        public string? UDF1 { get; set; }

        /// <summary>User-defined field 2 (max 100 characters).</summary>
        [Column("UDF2")]
        [StringLength(100)]
        public string? UDF2 { get; set; }

        /// <summary>User-defined field 3 (max 100 characters).</summary>
        [Column("UDF3")]
        [StringLength(100)]
        public string? UDF3 { get; set; }

        /// <summary>User-defined field 4 (max 100 characters).</summary>
        [Column("UDF4")]
        [StringLength(100)]
        public string? UDF4 { get; set; }

        /// <summary>User-defined field 5 (max 100 characters).</summary>
        [Column("UDF5")]
        [StringLength(100)]
        public string? UDF5 { get; set; }

        /// <summary>User-defined field 6 (max 100 characters).</summary>
        [Column("UDF6")]
        [StringLength(100)]
        public string? UDF6 { get; set; }

        /// <summary>User-defined field 7 (max 100 characters).</summary>
        [Column("UDF7")]
        [StringLength(100)]
        public string? UDF7 { get; set; }

        /// <summary>User-defined field 8 (max 100 characters).</summary>
        [Column("UDF8")]
        [StringLength(100)]
        public string? UDF8 { get; set; }

        /// <summary>User-defined field 9 (max 100 characters).</summary>
        [Column("UDF9")]
        [StringLength(100)]
        public string? UDF9 { get; set; }

        /// <summary>User-defined field 10 (max 100 characters).</summary>
        [Column("UDF10")]
        [StringLength(100)]
        public string? UDF10 { get; set; }

        /// <summary>User-defined field 11 (max 100 characters).</summary>
        [Column("UDF11")]
        [StringLength(100)]
        public string? UDF11 { get; set; }

        /// <summary>User-defined field 12 (max 100 characters).</summary>
        [Column("UDF12")]
        [StringLength(100)]
        public string? UDF12 { get; set; }

        /// <summary>User-defined field 13 (max 100 characters).</summary>
        [Column("UDF13")]
        [StringLength(100)]
        public string? UDF13 { get; set; }

        /// <summary>User-defined field 14 (max 100 characters).</summary>
        [Column("UDF14")]
        [StringLength(100)]
        public string? UDF14 { get; set; }

        /// <summary>User-defined field 15 (max 100 characters).</summary>
        [Column("UDF15")]
        [StringLength(100)]
        public string? UDF15 { get; set; }

        /// <summary>Creation timestamp (ERFTSTAMP).</summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        /// <summary>User who created the record (ERFUSER, max 25 characters).</summary>
        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        /// <summary>Timestamp of the last modification (ANDTSTAMP).</summary>
        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        /// <summary>User who last modified the record (ANDUSER, max 25 characters).</summary>
        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }

        /// <summary>Navigation property to the resource (machine/cost center) the operation belongs to.</summary>
        public ResourceDB? Resource { get; set; }

        /// <summary>Navigation property to the operation type.</summary>
        public OperationTypeDB? OperationTypeEntity { get; set; }
    }
}
