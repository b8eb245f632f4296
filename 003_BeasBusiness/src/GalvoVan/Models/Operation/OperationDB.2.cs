/*
 * Maps one table row to an Entity Framework Core entity keyed by Code, giving each column an
 * English property name through Column attributes. The same attributes declare string lengths and
 * decimal precision for the model. Every property other than the key is nullable, so a row may
 * hold little more than its code. Two optional navigation properties reach a ResourceDB and an
 * OperationTypeDB. The class is internal and carries permission and audit attributes; OperationDto
 * is the public shape with the same scalar members.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Operation
{
    [PermissionResource("operation-catalogs", Category = "Master Data", Module = "Operations")]
    [Table("BEAS_AG")]
    [PrimaryKey(nameof(Code))]
    [Auditable("Operation", Category = "MasterData")]
    internal class OperationDB
    {
        [Key]
        [Column("AG_ID"), StringLength(20)]
        public required string Code { get; set; }

        [Column("MatchCode"), StringLength(20)]
        public string? MatchCode { get; set; }

        [Column("BEZ")]
        public string? Description { get; set; }

        [Column("APLATZ_ID"), StringLength(20)]
        public string? ResourceId { get; set; }

        [Column("BEARBEITUNGS_ART"), StringLength(20)]
        public string? MachiningType { get; set; }

        [Column("AGTYP"), StringLength(20)]
        public string? OperationType { get; set; }

        /// <summary>
        /// Precision(19, 6) allows 13 digits before the point and 6 after, so a time of 1.2345678
        /// cannot be stored with more than six decimals. Every decimal in this class uses this
        /// setting except RawMaterialFactor.
        /// </summary>
        [Column("TRAPLATZ"), Precision(19, 6)]
        public decimal? SetupTime { get; set; }

        [Column("THAPLATZ"), Precision(19, 6)]
        public decimal? ProductionTime { get; set; }

        [Column("TNAPLATZ"), Precision(19, 6)]
        public decimal? PostProductionTime { get; set; }

        [Column("TEAPLATZ"), Precision(19, 6)]
        public decimal? SingleTime { get; set; }

        [Column("TR2APLATZ"), Precision(19, 6)]
        public decimal? SetupTime2 { get; set; }

        [Column("NUTZEN"), Precision(19, 6)]
        public decimal? Utilization { get; set; }

        [Column("ANZAHL"), Precision(19, 6)]
        public decimal? Quantity { get; set; }

        [Column("MENGE_JE"), Precision(19, 6)]
        public decimal? QuantityPer { get; set; }

        [Column("MENGE_ZEITJE")]
        public int? QuantityTimeUnit { get; set; }

        [Column("ANZLS"), Precision(19, 6)]
        public decimal? NumberOfLotSizes { get; set; }

        [Column("TL"), Precision(19, 6)]
        public decimal? PartialLotSize { get; set; }

        [Column("UEBLGRZ"), Precision(19, 6)]
        public decimal? OverlapLimit { get; set; }

        [Column("BA_ID"), StringLength(20)]
        public string? ProcessingTypeId { get; set; }

        /// <summary>
        /// Only two characters are allowed for the wage group, and four for TimeType below, far
        /// fewer than the 20 used by most code columns.
        /// </summary>
        [Column("LOHNGRUPPE"), StringLength(2)]
        public string? WageGroup { get; set; }

        [Column("ZEITAUFNKZ"), StringLength(20)]
        public string? TimeRecordingType { get; set; }

        [Column("ZEITAUFNDAT")]
        public DateTime? TimeRecordingDate { get; set; }

        [Column("ZTART"), StringLength(4)]
        public string? TimeType { get; set; }

        /// <summary>
        /// DataCollection, MultiMachineOccupation and Subcontract are one-character strings rather
        /// than bools, so whatever single character the row holds passes through unchanged.
        /// </summary>
        [Column("BDE"), StringLength(1)]
        public string? DataCollection { get; set; }

        [Column("AUSSCHUSSFAKTOR"), Precision(19, 6)]
        public decimal? ScrapFactor { get; set; }

        [Column("MENGENAUSSCHUSS"), Precision(19, 6)]
        public decimal? QuantityScrap { get; set; }

        [Column("MEHRMASCHINENBELEGUNG"), StringLength(1)]
        public string? MultiMachineOccupation { get; set; }

        [Column("MEHRMASCHINENBELEGUNG_ANZ"), Precision(19, 6)]
        public decimal? MultiMachineOccupationCount { get; set; }

        [Column("MEHRMASCH_BED"), Precision(19, 6)]
        public decimal? MultiMachineRequirement { get; set; }

        [Column("FAG"), StringLength(1)]
        public string? Subcontract { get; set; }

        [Column("FAG_ITEMCODE"), StringLength(50)]
        public string? SubcontractItemCode { get; set; }

        [Column("FAG_PRICE"), Precision(19, 6)]
        public decimal? SubcontractPrice { get; set; }

        [Column("FAG_PRICEJE"), Precision(19, 6)]
        public decimal? SubcontractPricePer { get; set; }

        [Column("FAG_MINPRICE"), Precision(19, 6)]
        public decimal? SubcontractMinPrice { get; set; }

        [Column("FAG_TRANSPORTPRICE"), Precision(19, 6)]
        public decimal? SubcontractTransportPrice { get; set; }

        [Column("FAG_TRANSPORTPRICEA")]
        public int? SubcontractTransportPriceType { get; set; }

        [Column("FAG_CURRENCY"), StringLength(6)]
        public string? SubcontractCurrency { get; set; }

        [Column("CardCode"), StringLength(30)]
        public string? CardCode { get; set; }

        [Column("TIMETYPE_ID"), StringLength(20)]
        public string? TimeTypeId { get; set; }

        [Column("PTIMETYPE_ID"), StringLength(20)]
        public string? ProductionTimeTypeId { get; set; }

        [Column("TRTIMETYPE_ID"), StringLength(20)]
        public string? SetupTimeTypeId { get; set; }

        /// <summary>
        /// Maps to a different column than ProductionTimeTypeId above, so the two values are stored
        /// independently.
        /// </summary>
        [Column("THTIMETYPE_ID"), StringLength(20)]
        public string? ProductionTimeTypeId2 { get; set; }

        [Column("TNTIMETYPE_ID"), StringLength(20)]
        public string? PostProductionTimeTypeId { get; set; }

        [Column("QS_ID"), StringLength(50)]
        public string? QcId { get; set; }

        [Column("AKTIVFORMEL"), StringLength(100)]
        public string? ActiveFormula { get; set; }

        [Column("FORMEL"), StringLength(50)]
        public string? Formula { get; set; }

        [Column("MILESTONE"), StringLength(20)]
        public string? Milestone { get; set; }

        /// <summary>
        /// These visibility, lock and cancel columns are int? rather than bool, so any stored
        /// integer round-trips and null stays distinct from zero.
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

        [Column("CANCEL")]
        public int? Cancel { get; set; }

        [Column("RM_ME_ID"), StringLength(20)]
        public string? RawMaterialUnitId { get; set; }

        /// <summary>
        /// This is the only decimal with Precision(27, 12): 15 integer digits and 12 decimals. For
        /// example, 0.000000000001 is representable here but would round away at the (19, 6) used
        /// elsewhere.
        /// </summary>
        [Column("RM_FAKTOR"), Precision(27, 12)]
        public decimal? RawMaterialFactor { get; set; }

        [Column("Flags"), StringLength(100)]
        public string? Flags { get; set; }

        /// <summary>
        /// Allows 2048 characters, against 100 for the image, flag and UDF columns.
        /// </summary>
        [Column("CAFTINFO"), StringLength(2048)]
        public string? CaftInfo { get; set; }

        [Column("BILD1"), StringLength(100)]
        public string? Image1 { get; set; }

        [Column("BILD2"), StringLength(100)]
        public string? Image2 { get; set; }

        [Column("BILD3"), StringLength(100)]
        public string? Image3 { get; set; }

        [Column("SCRIPTS")]
        public string? Scripts { get; set; }

        [Column("ANWEISUNGEN")]
        public string? Instructions { get; set; }

        [Column("PO_WHS"), StringLength(20)]
        public string? PurchaseOrderWarehouse { get; set; }

        /// <summary>
        /// UDF1 to UDF15 each map to the column of the same name, each limited to 100 characters.
        /// </summary>
        [Column("UDF1"), StringLength(100)]
        public string? UDF1 { get; set; }

        [Column("UDF2"), StringLength(100)]
        public string? UDF2 { get; set; }

        [Column("UDF3"), StringLength(100)]
        public string? UDF3 { get; set; }

        [Column("UDF4"), StringLength(100)]
        public string? UDF4 { get; set; }

        [Column("UDF5"), StringLength(100)]
        public string? UDF5 { get; set; }

        [Column("UDF6"), StringLength(100)]
        public string? UDF6 { get; set; }

        [Column("UDF7"), StringLength(100)]
        public string? UDF7 { get; set; }

        [Column("UDF8"), StringLength(100)]
        public string? UDF8 { get; set; }

        [Column("UDF9"), StringLength(100)]
        public string? UDF9 { get; set; }

        [Column("UDF10"), StringLength(100)]
        public string? UDF10 { get; set; }

        [Column("UDF11"), StringLength(100)]
        public string? UDF11 { get; set; }

        [Column("UDF12"), StringLength(100)]
        public string? UDF12 { get; set; }

        [Column("UDF13"), StringLength(100)]
        public string? UDF13 { get; set; }

        [Column("UDF14"), StringLength(100)]
        public string? UDF14 { get; set; }

        [Column("UDF15"), StringLength(100)]
        public string? UDF15 { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER"), StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER"), StringLength(25)]
        public string? ModifiedUser { get; set; }


        /// <summary>
        /// These carry no Column attribute; they stay null unless EF Core loads the related entity,
        /// for example through Include.
        /// </summary>
        public ResourceDB? Resource { get; set; }
        /// <summary>
        /// The name OperationType is already taken by the string property above, so this navigation
        /// has its own name, and no attribute here ties it to that column.
        /// </summary>
        public OperationTypeDB? OperationTypeEntity { get; set; }
    }
}
