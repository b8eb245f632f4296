/*
 * Maps one work order position row of the BEAS_FTPOS table to an Entity Framework Core entity,
 * identified by the pair of order number and line number. Navigation properties link the row to
 * its order header, its item, its consumption unit of measure, its routing status view rows and
 * its routing operations, and EF Core resolves them through foreign key values on the same row.
 * The class attributes register it for auditing under the Production category and hand its
 * permission checks to the work-order-positions resource. Two small DTOs at the end describe a
 * delete check result and a document entry.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{


    /// <summary>
    /// The primary key is composite, so LineNumber alone is not unique and any lookup, Find call or
    /// join on this table needs both DocEntry and LineNumber.
    /// </summary>
    [Table("BEAS_FTPOS")]
    [PrimaryKey(nameof(DocEntry), nameof(LineNumber))]
    [Auditable("WorkOrderPosition", Category = "Production")]
    [NoPermissionResource("Covered by 'work-order-positions'", CoveredBy = "work-order-positions")]

    internal class WorkOrderPositionDB
    {
        /// <summary>
        /// Holds the order number from column BELNR_ID and is also the foreign key for Header, so
        /// changing it moves the position to another order.
        /// </summary>
        [Key]
        [Column("BELNR_ID")]
        public int DocEntry { get; set; }

        /// <summary>
        /// The navigation is virtual so EF Core lazy-loading proxies can override it when they are
        /// enabled; otherwise it stays null unless it is loaded with Include.
        /// </summary>
        [ForeignKey(nameof(DocEntry))]
        public virtual WorkOrderDB Header { get; set; }


        [Key]
        [Column("BELPOS_ID")]
        public int LineNumber { get; set; }

        /// <summary>
        /// The database column named DocEntry feeds BaseEntry, not the DocEntry property, which
        /// reads BELNR_ID. Raw SQL against this table must use the column names, not the property
        /// names.
        /// </summary>
        [Column("DocEntry")]
        public int? BaseEntry { get; set; }

        [Column("BaseDocNum")]
        public int? BaseDocNum { get; set; }

        [Column("BaseLine")]
        public int? BaseLine { get; set; }

        [Column("BaseType")]
        public string? BaseType { get; set; }

        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        /// <summary>
        /// This internal navigation is resolved through ItemCode, so a position with a null
        /// ItemCode has no item to load.
        /// </summary>
        [ForeignKey(nameof(ItemCode))]
        internal virtual ItemDB? Item { get; set; }

        [Column("ItemName")]
        [StringLength(255)]
        public string? ItemName { get; set; }

        [Column("ANFZEIT")]
        public DateTime? StartDate { get; set; }

        [Column("ENDZEIT")]
        public DateTime? EndDate { get; set; }

        [Column("ISTZEIT")]
        public DateTime? IstZeit { get; set; }

        [Column("RECEIPT_COUNT")]
        public int? ReceiptCount { get; set; }

        [Column("WORKTIME")]
        public decimal? WorkTime { get; set; }

        /// <summary>
        /// Flags such as this one are stored as single-character strings rather than bools, so
        /// readers compare against the stored character.
        /// </summary>
        [Column("DRUCKKZ")]
        [StringLength(1)]
        public string? PrintFlag { get; set; }

        [Column("PrintDate")]
        public DateTime? PrintDate { get; set; }

        [Column("LIEFERDATUM")]
        public DateTime? DeliveryDate { get; set; }

        [Column("MENGE")]
        public decimal? QuantityPlanned { get; set; }

        [Column("GEL_MENGE")]
        public decimal? QuantityMade { get; set; }

        /// <summary>
        /// Parent references are plain nullable numbers with no navigation property, so the parent
        /// position or operation has to be looked up by these values.
        /// </summary>
        [Column("ZU_BELPOS_ID")]
        public int? ParentLineNumber { get; set; }

        [Column("ZU_POS_ID")]
        public int? ParentOperationId { get; set; }

        [Column("STUFE")]
        public short? Stage { get; set; }

        [Column("ME_VERBRAUCH")]
        [StringLength(20)]
        public string? UnitOfMeasureCode { get; set; }

        /// <summary>
        /// Follows UnitOfMeasureCode, the consumption unit in ME_VERBRAUCH. The stock unit in
        /// ME_LAGER below keeps only its code and has no navigation.
        /// </summary>
        [ForeignKey(nameof(UnitOfMeasureCode))]
        internal virtual UnitOfMeasureBeasDB? UnitOfMeasure { get; set; }

        [Column("ME_LAGER")]
        [StringLength(20)]
        public string? StockUnitOfMeasureCode { get; set; }

        /// <summary>
        /// The property is non-nullable, so a new entity is written with false unless it is set.
        /// </summary>
        [Column("ABGKZ")]
        public bool Closed { get; set; }

        [Column("STATUS_ID")]
        [StringLength(20)]
        public string? StatusId { get; set; }


        [Column("WhsCode")]
        [StringLength(20)]
        public string? WarehouseCode { get; set; }

        [Column("BarCode")]
        [StringLength(10)]
        public string? Barcode { get; set; }

        [Column("MENGE_BESTELLT")]
        public decimal? QuantityOrdered { get; set; }

        [Column("MENGE_VERBRAUCH")]
        public decimal? QuantityConsumption { get; set; }

        /// <summary>
        /// Precision(19, 6) fixes the SQL decimal type for this column; decimals without the
        /// attribute fall back to EF Core's default or model-wide precision.
        /// </summary>
        [Column("MENGE_VERSCHNITT")]
        [Precision(19, 6)]
        public decimal? QuantityWaste { get; set; }

        [Column("SHORTVARIANT")]
        [StringLength(20)]
        public string? ShortVariant { get; set; }

        [Column("VRI")]
        public int? VariantRoutingIndex { get; set; }


        [Column("BPLId")]
        public int? BranchId { get; set; }

        [Column("AUFTRAGPOS")]
        public int? SalesOrderLine { get; set; }

        [Column("AUFTRAGINT")]
        public int? SalesOrderDocNum { get; set; }

        [Column("AUFTRAGHERKUNFT")]
        [StringLength(1)]
        public string? SalesOrderOrigin { get; set; }

        [Column("BASELINE2")]
        public int? BaseLine2 { get; set; }

        [Column("ANFZEIT_FIX")]
        [StringLength(1)]
        public string? StartDateFixed { get; set; }

        [Column("ACCOUNT_ITEM")]
        [StringLength(15)]
        public string? AccountItem { get; set; }

        [Column("DISPO")]
        [StringLength(1)]
        public string? PlanningMethod { get; set; }

        [Column("InvntItem")]
        [StringLength(1)]
        public string? InventoryItem { get; set; }

        /// <summary>
        /// These start and permission flags are nullable ints, so null and 0 are different stored
        /// values for anyone reading them.
        /// </summary>
        [Column("STARTBOOKING")]
        public int? StartBooking { get; set; }

        [Column("STARTTIMEREQUEST")]
        public int? StartTimeRequest { get; set; }

        [Column("STARTDISPOSITION")]
        public int? StartDisposition { get; set; }

        [Column("Confirmed")]
        public int? Confirmed { get; set; }

        [Column("CanModifyWo")]
        public int? CanModifyWo { get; set; }

        [Column("STARTCAPACITYPLANUNG")]
        public int? StartCapacityPlanning { get; set; }

        [Column("U_znr")]
        [StringLength(50)]
        public string? DrawingNumber { get; set; }

        [Column("U_beas_ver")]
        [StringLength(20)]
        public string? Version { get; set; }

        [Column("Project")]
        [StringLength(20)]
        public string? Project { get; set; }

        [Column("PRJUID")]
        public int? ProjectTaskUid { get; set; }

        [Column("DIN")]
        [StringLength(50)]
        public string? Din { get; set; }

        [Column("WST_ID")]
        [StringLength(20)]
        public string? RawMaterialId { get; set; }

        [Column("Match")]
        [StringLength(50)]
        public string? MatchCode { get; set; }

        [Column("RevisionLevel")]
        [StringLength(30)]
        public string? RevisionLevel { get; set; }

        [Column("RoutingId")]
        [StringLength(60)]
        public string? RoutingId { get; set; }

        [Column("StlItemCode")]
        [StringLength(60)]
        public string? StlItemCode { get; set; }

        /// <summary>
        /// Without StringLength, the attribute sets no length limit for the column and validation
        /// checks none.
        /// </summary>
        [Column("VARIANTE")]
        public string? Configuration { get; set; }

        [Column("STARTZEIT_STRUKTUR")]
        public DateTime? StartStructureDate { get; set; }

        [Column("STARTZEIT")]
        public DateTime? StartDatePlanned { get; set; }

        [Column("FERTIGUNG_GEBUCHT")]
        [Precision(19, 6)]
        public decimal? Complete { get; set; }

        [Column("GRUPPE")]
        [StringLength(50)]
        public string? GroupCode { get; set; }

        /// <summary>
        /// StringLength(4000) is checked by DataAnnotations validation; EF Core's SaveChanges does
        /// not truncate or reject a longer value by itself.
        /// </summary>
        [Column("ZUSATZTEXT")]
        [StringLength(4000)]
        public string? AdditionalText { get; set; }

        [Column("CHARGE_ID")]
        [StringLength(30)]
        public string? BatchId { get; set; }

        [Column("SORTIERUNG")]
        public int? SortOrder { get; set; }

        [Column("ABGKZ_DATE")]
        public DateTime? ClosedDate { get; set; }

        [Column("ABGKZ_USER")]
        [StringLength(25)]
        public string? ClosedUser { get; set; }

        /// <summary>
        /// Fifteen free-form user-defined text columns, each limited to 100 characters.
        /// </summary>
        [Column("UDF1")]
        [StringLength(100)]
        public string? UDF1 { get; set; }

        [Column("UDF2")]
        [StringLength(100)]
        public string? UDF2 { get; set; }

        [Column("UDF3")]
        [StringLength(100)]
        public string? UDF3 { get; set; }

        [Column("UDF4")]
        [StringLength(100)]
        public string? UDF4 { get; set; }

        [Column("UDF5")]
        [StringLength(100)]
        public string? UDF5 { get; set; }

        [Column("UDF6")]
        [StringLength(100)]
        public string? UDF6 { get; set; }

        [Column("UDF7")]
        [StringLength(100)]
        public string? UDF7 { get; set; }

        [Column("UDF8")]
        [StringLength(100)]
        public string? UDF8 { get; set; }

        [Column("UDF9")]
        [StringLength(100)]
        public string? UDF9 { get; set; }

        [Column("UDF10")]
        [StringLength(100)]
        public string? UDF10 { get; set; }

        [Column("UDF11")]
        [StringLength(100)]
        public string? UDF11 { get; set; }

        [Column("UDF12")]
        [StringLength(100)]
        public string? UDF12 { get; set; }

        [Column("UDF13")]
        [StringLength(100)]
        public string? UDF13 { get; set; }

        [Column("UDF14")]
        [StringLength(100)]
        public string? UDF14 { get; set; }

        [Column("UDF15")]
        [StringLength(100)]
        public string? UDF15 { get; set; }

        /// <summary>
        /// Creation and modification stamps are plain mapped columns. Nothing in this class sets
        /// them, so the code that creates or updates the row must fill them.
        /// </summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }


        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }

        // 1. Ručni unos proizvedene količine (mapira se na MENGE_FERTIG_MAUELL)
        [Column("MENGE_FERTIG_MAUELL")]
        [Precision(19, 6)]
        public decimal? ManualFinishedQty { get; set; }

        // 2. Faktor konverzije jedinice mere (mapira se na ME_UMR)
        [Column("ME_UMR")]
        [Precision(19, 6)]
        public decimal? UnitConversionFactor { get; set; }


        // 3. Šifra plana inspekcije (mapira se na QS_ID)
        [Column("QS_ID")]
        public string? QcInspectionPlanId { get; set; }

        // 4. Šifra šeme (mapira se na SCHEMA_ID)
        [Column("SCHEMA_ID")]
        public string? SchemaId { get; set; }

        // 5. Prodajna cena (mapira se na VKPREIS)
        // Parent Item / Finished Good Price
        [Column("VKPREIS")]
        [Precision(19, 6)]
        public decimal? SalesPrice { get; set; }

        // 6. Račun za radove u toku (mapira se na ACCOUNT_WIP)
        [Column("ACCOUNT_WIP")]
        public string? AccountWip { get; set; }

        // 7. Račun varijansi (mapira se na ACCOUNT_VARIANCE)
        [Column("ACCOUNT_VARIANCE")]
        public string? AccountVariance { get; set; }

        // 8. Interni broj standardne cene (mapira se na STANDARDCOST_NR)
        [Column("STANDARDCOST_NR")]
        public int? StandardCostId { get; set; }

        // 9. Uvek razbij podsklopove (mapira se na EXPANDALL)
        [Column("EXPANDALL")]
        public int? AlwaysBreakdownSubassemblies { get; set; } // 0 = No, 1 = Yes

        // 10. Id kalkulacije (mapira se na KALKBELNR_ID)
        [Column("KALKBELNR_ID")]
        public int? PrecalculationId { get; set; }

        /// <summary>
        /// The DOCUMENTS column is kept as one raw string, and this class does not parse it.
        /// </summary>
        [Column("DOCUMENTS")]
        public string? Documents { get; set; }

        /// <summary>
        /// InverseProperty ties this collection to WorkOrderRoutingStatusDB.Position so EF Core
        /// does not build a second relationship. The initializer keeps the collection non-null on
        /// entities created with new.
        /// </summary>
        [InverseProperty(nameof(WorkOrderRoutingStatusDB.Position))]
        public virtual ICollection<WorkOrderRoutingStatusDB> RoutingStatuses { get; set; } = new HashSet<WorkOrderRoutingStatusDB>();

        /// <summary>
        /// There is no InverseProperty here, so EF Core pairs this collection with
        /// WorkOrderRoutingDB through its own relationship discovery. It also starts as an empty
        /// set.
        /// </summary>
        public virtual ICollection<WorkOrderRoutingDB> Operations { get; set; } = new HashSet<WorkOrderRoutingDB>();
    }

    /// <summary>
    /// A plain result object: a fresh instance reports CanDelete false, the default Blocker value,
    /// a null ReasonKey and an empty AffectedLineNumbers list rather than a null one.
    /// </summary>
    public class WorkOrderPositionDeleteCheckDto
    {
        /// <summary>True when DELETE would succeed with the requested options.</summary>
        public bool CanDelete { get; set; }
        /// <summary>Which blocker hit.</summary>
        public WorkOrderPositionDeleteBlocker Blocker { get; set; }
        /// <summary>Reason key returned when CanDelete=false.</summary>
        public string? ReasonKey { get; set; }
        /// <summary>Routing lines that would be removed on delete.</summary>
        public List<int> AffectedLineNumbers { get; set; } = [];
    }

    /// <summary>
    /// A plain holder for one document entry. Every field is nullable, so a partly filled entry is
    /// still a valid object.
    /// </summary>
    public class WorkOrderPositionDocumentEntryDto
    {
        public string? Info { get; set; }
        public string? Version { get; set; }
        public string? CrossRef { get; set; }
        public string? EntryBy { get; set; }
        public DateTime? EntryOn { get; set; }
    }
}
