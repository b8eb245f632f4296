/*
 * Maps one row of the BEAS_APL table to an EF Core entity. Each row is one operation position of
 * an item, keyed jointly by ItemCode and PositionId, so one item can hold many positions. ItemCode
 * also serves as the foreign key to ItemDB, which gives each row an Item navigation that EF fills
 * only when a query loads it. Column attributes tie each property to its stored column name,
 * StringLength and Precision fix the stored sizes, and a nullable property marks a column that may
 * hold NULL. ItemOperationDomain and ItemOperationDto carry the same fields for other layers, with
 * some types and members differing.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemOperation;


/// <summary>
/// The PrimaryKey attribute on the class sets the composite key and its order, ItemCode first and
/// PositionId second, so two rows may share an ItemCode as long as their PositionId differs, e.g.
/// (A100, 10) and (A100, 20).
/// </summary>
[Table("BEAS_APL")] //APL Arbeitplatz
[PrimaryKey("ItemCode", nameof(PositionId))]
    internal class ItemOperationDB
    {
        /// <summary>
        /// The required modifier forces any object initializer that builds a new row to set both
        /// key parts; EF sets them itself when it reads rows.
        /// </summary>
        [Key]
        [Column("ItemCode", Order = 0)]
        [StringLength(50)]
        public required string ItemCode { get; set; }

        /// <summary>
        /// Follows the ItemCode property above, so changing ItemCode re-points the row to another
        /// item; virtual lets a lazy-loading proxy override the getter if the context uses proxies,
        /// otherwise it is set only when the item is loaded into the same context, e.g. via
        /// Include.
        /// </summary>
        [ForeignKey("ItemCode")]
        public virtual ItemDB Item { get; set; }

        /// <summary>
        /// PositionId is unique only within one ItemCode, not across the whole table.
        /// </summary>
        [Key]
        [Column("POS_ID", Order = 1)]
        public required int PositionId { get; set; }

        /// <summary>
        /// StringLength sets the column's maximum length in the EF model and the limit checked by
        /// data-annotation validation, so a longer value can be rejected before or at the database.
        /// </summary>
        [Column("POS_TEXT")]
        [StringLength(20)]
        public string? PositionText { get; set; }

        [Column("AG_ID")]
        [StringLength(20)]
        public string? OperationCode { get; set; } 

        [Column("BEZ")]
        public string? OperationDescription { get; set; } = null;

        [Column("AGTYP")]
        [StringLength(20)]
        public string? OperationType { get; set; }

        /// <summary>
        /// Unlike most string columns here ResourceCode has no ?, so where nullable reference types
        /// are enabled EF Core maps it as NOT NULL, yet without required an initializer may still
        /// leave it unset.
        /// </summary>
        [Column("APLATZ_ID")]
        [StringLength(20)]
        public string ResourceCode { get; set; }

        /// <summary>
        /// Precision(19, 6) keeps six digits after the point and thirteen before it, so the largest
        /// value is 9999999999999.999999; the same setting repeats on the decimal columns below.
        /// SetupTime and ProcessTime are nullable here but plain decimal in ItemOperationDomain and
        /// ItemOperationDto, so a mapping has to pick a number for NULL.
        /// </summary>
        [Column("TRAPLATZ")]
        [Precision(19, 6)]
        public decimal? SetupTime { get; set; }

        [Column("TEAPLATZ")]
        [Precision(19, 6)]
        public decimal? ProcessTime { get; set; }

        /// <summary>
        /// DateFrom and DateTo bound a date range, and either side may be NULL.
        /// </summary>
        [Column("GUELTIG_VON")]
        public DateTime? DateFrom { get; set; }

        [Column("GUELTIG_BIS")]
        public DateTime? DateTo { get; set; }

        /// <summary>
        /// The version columns are kept as text; nothing in this class parses them or checks them
        /// against each other.
        /// </summary>
        [Column("VersionFrom")]
        [StringLength(20)]
        public string? IVersionFrom { get; set; }

        [Column("VersionTo")]
        [StringLength(20)]
        public string? IVersionTo { get; set; }

        [Column("VersionArea")]
        [StringLength(255)]
        public string? IVersionRange { get; set; }

        [Column("AUSSCHUSSFAKTOR")]
        [Precision(19, 6)]
        public decimal? ScrapPercent { get; set; }

        [Column("MENGENAUSSCHUSS")]
        [Precision(19, 6)]
        public decimal? ScrapFixedQty { get; set; }

        /// <summary>
        /// Stored as int? here and in ItemOperationDto but typed decimal? in ItemOperationDomain,
        /// so values widen without loss on the way in and need a cast back to int on the way out.
        /// </summary>
        [Column("MENGE_ZEITJE")] 
        public int? FactorPerProductionUoM { get; set; }

        [Column("RM_ME_ID")]
        [StringLength(20)]
        public string? ConfirmInUnits { get; set; } 

        /// <summary>
        /// An int? column with no attribute here declaring a relationship, so the mapping itself
        /// puts no check on what its value refers to.
        /// </summary>
        [Column("MASTER_POS_ID")]
        public int? SlaveOpBelongsToMaster { get; set; }


        /// <summary>
        /// Flags is a single free-form string of up to 100 characters; ItemOperationDto has several
        /// bool properties with no column of their own in this class, and this mapping shows no
        /// link between the two.
        /// </summary>
        [Column("Flags")]
        [StringLength(100)]
        public string? Flags { get; set; } 

        //Short, unique key for an operation, used for queries and fast access.

        [Column("SHORTVARIANTDEF")]
        [StringLength(26)] //that's 1 ":" + up to 5 items + 15 resource codes and "dash" sep + 5 int for position id
        public string? ShortVariantDef { get; set; }

        /// <summary>
        /// Image1 to Image3 exist here and in ItemOperationDto but not in ItemOperationDomain, so a
        /// path through the domain class would not carry them.
        /// </summary>
        [Column("BILD1")]
        [StringLength(255)]
        public string? Image1 { get; set; }

        [Column("BILD2")]
        [StringLength(255)] 
        public string? Image2 { get; set; }

        [Column("BILD3")]
        [StringLength(255)]
        public string? Image3 { get; set; }

        [Column("BITMAPNAME")]
        [StringLength(50)]
        public string? BitmapName { get; set; }

        [Column("COLORID")] 
        public int? ColorId { get; set; }

        [Column("nonSynch")]
        public int? NonSynchronized { get; set; }
 
        [Column("KSTST_ID")]
        [StringLength(20)]
        public string? CostCenterId { get; set; }


        /// <summary>
        /// Nullable here and in ItemOperationDto, but declared as a non-nullable string in
        /// ItemOperationDomain.
        /// </summary>
        [Column("ZEITAUFNKZ")]
        [StringLength(20)]
        public string? TimeRecordingFlag { get; set; }


        [Column("ZEITAUFNDAT")]
        public DateTime? TimeRecordingDate { get; set; }

        [Column("TR2APLATZ")]
        [Precision(19, 6)] 
        public decimal? SetupTime2 { get; set; }

        [Column("THAPLATZ")]
        [Precision(19, 6)] 
        public decimal? AuxiliaryTime { get; set; }

        [Column("TNAPLATZ")]
        [Precision(19, 6)] 
        public decimal? PostProcessTime { get; set; }

        [Column("NUTZEN")]
        [Precision(19, 6)] 
        public decimal? Yield { get; set; }

        [Column("ANZAHL")]
        [Precision(19, 6)]  
        public decimal? Quantity { get; set; }

        [Column("UEBLGRZ")]
        [Precision(19, 6)] 
        public decimal? OverlapLimit { get; set; }

        [Column("ANZLS")]
        [Precision(19, 6)] 
        public decimal? LotSize { get; set; }

        [Column("TL")]
        [Precision(19, 6)] 
        public decimal? PartialLotSize { get; set; }

        [Column("LOHNGRUPPE")]
        [StringLength(2)]
        public string? WageGroup { get; set; } 

        [Column("BEARBEITUNGS_ART")]
        [StringLength(20)]
        public string? ProcessingType { get; set; } 

        [Column("BA_ID")]
        [StringLength(20)]
        public string? ProcessingTypeId { get; set; }

        [Column("MEHRMASCH_BED")]
        public int? MultiMachineOperator { get; set; } 

        [Column("MEHRMASCHINENBELEGUNG")]
        [StringLength(1)]
        public string? MultiMachineAllocation { get; set; } 

        [Column("MEHRMASCHINENBELEGUNG_ANZ")]
        [Precision(19, 6)] 
        public decimal? MultiMachineAllocationQty { get; set; }

        [Column("ZTART")]
        [StringLength(4)]
        public string? TimeType { get; set; }

        /// <summary>
        /// decimal? here and in the DTO but int? in ItemOperationDomain, so converting through the
        /// domain class needs an explicit cast that drops the fraction, e.g. 2.5 becomes 2.
        /// </summary>
        [Column("MENGE_JE")]
        [Precision(19, 6)] 
        public decimal? QuantityPerTime { get; set; }


        /// <summary>
        /// ItemOperationDto has no property named BdeFlag, so this value does not reach the DTO by
        /// name.
        /// </summary>
        [Column("BDE")]
        [StringLength(1)]
        public string? BdeFlag { get; set; }  

        [Column("AKTIVFORMEL")]
        [StringLength(100)]
        public string? ActiveFormula { get; set; }

        [Column("FORMEL")]
        [StringLength(50)]
        public string? Formula { get; set; }

        /// <summary>
        /// Up to 2048 characters, the widest bounded text column in this entity.
        /// </summary>
        [Column("CAFTINFO")]
        [StringLength(2048)]
        public string? CaftInfo { get; set; }

        [Column("QS_ID")]
        [StringLength(50)]
        public string? QualityControlId { get; set; }

        /// <summary>
        /// The stored column is CardCode while the property is VendorCode; raw SQL must use the
        /// column name, LINQ queries the property name.
        /// </summary>
        [Column("CardCode")]
        [StringLength(30)]
        public string? VendorCode { get; set; }

        [Column("RM_FAKTOR")]
        [Precision(19, 6)]
        public decimal? ConfirmFactor { get; set; }

        [Column("FAG_ITEMCODE")]
        [StringLength(50)]
        public string? SubcontractItemCode { get; set; }


        [Column("FAG")]
        [StringLength(1)]
        public string? SubcontractFlag { get; set; }

        [Column("FAG_PRICE")]
        [Precision(19, 6)]
        public decimal? SubcontractPrice { get; set; }

        [Column("FAG_PRICEJE")]
        [Precision(19, 6)]
        public decimal? SubcontractPricePer { get; set; }

        [Column("FAG_MINPRICE")]
        [Precision(19, 6)]
        public decimal? SubcontractMinPrice { get; set; }

        [Column("FAG_TRANSPORTPRICE")]
        [Precision(19, 6)]
        public decimal? SubcontractTransportPrice { get; set; }

        [Column("FAG_TRANSPORTPRICEA")]
        public int? SubcontractTransportPriceType { get; set; }

        [Column("FAG_CURRENCY")]
        [StringLength(6)]
        public string? SubcontractCurrency { get; set; }

        [Column("TIMETYPE_ID")]
        [StringLength(20)]
        public string? TimeTypeId { get; set; }

        [Column("MILESTONE")]
        [StringLength(20)]
        public string? Milestone { get; set; } 

        [Column("TRTIMETYPE_ID")]
        [StringLength(20)]
        public string? SetupTimeTypeId { get; set; }

        [Column("THTIMETYPE_ID")]
        [StringLength(20)]
        public string? AuxiliaryTimeTypeId { get; set; }
   
        [Column("TNTIMETYPE_ID")]
        [StringLength(20)]
        public string? PostProcessTimeTypeId { get; set; }

        [Column("PTIMETYPE_ID")]
        [StringLength(20)]
        public string? PersonnelTimeTypeId { get; set; }
 
        /// <summary>
        /// Scripts and Instructions carry no StringLength, so EF sets no maximum length for them.
        /// </summary>
        [Column("SCRIPTS")] 
        public string? Scripts { get; set; }


        [Column("U_beas_ver")]
        [StringLength(20)]
        public string? BeasVersion { get; set; } 


        [Column("SortId")]
        public int? SortId { get; set; } 


        [Column("ANWEISUNGEN")] 
        public string? Instructions { get; set; } 


        [Column("PO_WHS")]
        [StringLength(20)]
        public string? PurchaseOrderWarehouse { get; set; }  


        /// <summary>
        /// UDF1 to UDF15 are fifteen optional text slots of up to 100 characters each, carried by
        /// the same names through ItemOperationDomain and ItemOperationDto.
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
        /// The four audit columns exist here and in ItemOperationDto but not in
        /// ItemOperationDomain; nothing in this class fills them, so they hold whatever the writing
        /// code sets.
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


    }
