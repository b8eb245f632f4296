/*
 * Maps one row of the BEAS_MRP_DETAIL table for Entity Framework Core, holding one position of MRP
 * run results per scenario, item and version. Quantities use decimal precision 19,6. Many
 * properties carry English names that differ from their columns, such as ONHAND2 exposed as
 * Balance. MrpDetailDto carries most of the same fields, but some have other types or names, so
 * any mapping between the two has to convert those explicitly.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.ModelBuilder;


namespace BeasBusiness.Models.MrpDetail
{
    /// <summary>
    /// The four-part key identifies a row by scenario, item, version and position together, and the
    /// Key attributes on those properties repeat what PrimaryKey already declares. NotAuditable
    /// keeps the table out of auditing, and NoPermissionResource records that it has no separate
    /// permission resource.
    /// </summary>
    [Table("BEAS_MRP_DETAIL")]
    [PrimaryKey(nameof(ScenarioId), nameof(ItemCode), nameof(Version), nameof(Position))]
    [NotAuditable("MRP run results; replaced on every MRP execution")]
    [NoPermissionResource("Covered by 'material-requirements'")]
    internal class MrpDetailDB
    {
        /// <summary>
        /// ScenarioId is read from column NR. ItemCode and Version below are required members, so
        /// every object initializer has to set them.
        /// </summary>
        [Key][Column("NR")] public int ScenarioId { get; set; }
        [Key][Column("ItemCode")][StringLength(50)] required public string ItemCode { get; set; }
        [Key][Column("Version")][StringLength(21)] required public string Version { get; set; }
        [Key][Column("POS")] public int Position { get; set; }
        [Column("ART")][StringLength(1)] public string? Art { get; set; }
        [Column("TABLEREF")][StringLength(30)] public string? TableRef { get; set; }
        [Column("BEASPRIO")] public int? Priority { get; set; }
        [Column("Name")][StringLength(100)] public string? Name { get; set; }
        [Column("INFO")][StringLength(200)] public string? Info { get; set; }
        [Column("OnHand"), Precision(19, 6)] public decimal? OnHand { get; set; }
        /// <summary>
        /// Balance is read from ONHAND2, not from the OnHand column above; the two are separate
        /// columns.
        /// </summary>
        [Column("ONHAND2"), Precision(19, 6)] public decimal? Balance { get; set; }
        [Column("BESTELLUNG_ZUGANG"), Precision(19, 6)] public decimal? PurchaseInflow { get; set; }
        [Column("FERTIGUNG_ZUGANG"), Precision(19, 6)] public decimal? ProductionInflow { get; set; }
        [Column("FERTIGUNG_ABGANG"), Precision(19, 6)] public decimal? ProductionOutflow { get; set; }
        [Column("DATUM")] public DateTime? Date { get; set; }
        [Column("AUFTRAG_ABGANG"), Precision(19, 6)] public decimal? SalesDemand { get; set; }
        [Column("DocType")][StringLength(1)] public string? DocType { get; set; }
        [Column("DocEntry")] public int? DocEntry { get; set; }
        [Column("LineNum")] public int? LineNum { get; set; }
        [Column("WhsCode")][StringLength(20)] public string? WhsCode { get; set; }
        [Column("Project")][StringLength(20)] public string? Project { get; set; }
        [Column("BEDARFSDATUM")] public DateTime? RequirementDate { get; set; }
        [Column("LIEFERANT")][StringLength(15)] public string? Supplier { get; set; }
        [Column("DemandQty"), Precision(19, 6)] public decimal? DemandQty { get; set; }
        [Column("CoveredQty"), Precision(19, 6)] public decimal? CoveredQty { get; set; }
        /// <summary>
        /// Unlike Info and Info3, Info2 has no length attribute, so the model declares no maximum
        /// length for it; the same holds for Coverage and InformationText.
        /// </summary>
        [Column("INFO2")] public string? Info2 { get; set; }
        /// <summary>
        /// Approved is a one-character string here and Released below is a nullable int, while
        /// MrpDetailDto exposes both as bool. Any mapping therefore has to translate them,
        /// including what a null becomes.
        /// </summary>
        [Column("BEWERTET")][StringLength(1)] public string? Approved { get; set; }
        [Column("RESERVATION"), Precision(19, 6)] public decimal? Reservation { get; set; }
        [Column("RELEASED")] public int? Released { get; set; }
        [Column("INFO3")][StringLength(40)] public string? Info3 { get; set; }
        /// <summary>
        /// Id is read from column UID and is not part of the key, so as far as this model declares,
        /// it need not be unique.
        /// </summary>
        [Column("UID")] public int? Id { get; set; }
        /// <summary>
        /// IconName corresponds to Icon in MrpDetailDto, so mapping by property name alone does not
        /// carry it over.
        /// </summary>
        [Column("BMPNAME")][StringLength(50)] public string? IconName { get; set; }
        [Column("S_LEVEL")] public int? Level { get; set; }
        [Column("BELNR_ID")] public int? WorkOrder { get; set; }
        [Column("BELPOS_ID")] public int? WorkOrderPosition { get; set; }
        [Column("POS_ID")] public int? BomLine { get; set; }
        [Column("PRJUID")] public int? TaskId { get; set; }
        [Column("SHORTVARIANT")][StringLength(1)] public string? Variant { get; set; }
        [Column("VRI")] public int? Configuration { get; set; }
        [Column("ZNR")][StringLength(50)] public string? DrawingNumber { get; set; }
        [Column("COLORNR")] public int? ColorNumber { get; set; }
        [Column("Linked")][StringLength(50)] public string? CrossReference { get; set; }
        [Column("DEMANDCOVERING")] public string? Coverage { get; set; }
        [Column("INFOTEXT")] public string? InformationText { get; set; }

        /// <summary>
        /// Fifteen free string columns of up to 50 characters each, matching User1 to User15 in
        /// MrpDetailDto by name and type.
        /// </summary>
        [Column("USER1")][StringLength(50)] public string? User1 { get; set; }
        [Column("USER2")][StringLength(50)] public string? User2 { get; set; }
        [Column("USER3")][StringLength(50)] public string? User3 { get; set; }
        [Column("USER4")][StringLength(50)] public string? User4 { get; set; }
        [Column("USER5")][StringLength(50)] public string? User5 { get; set; }
        [Column("USER6")][StringLength(50)] public string? User6 { get; set; }
        [Column("USER7")][StringLength(50)] public string? User7 { get; set; }
        [Column("USER8")][StringLength(50)] public string? User8 { get; set; }
        [Column("USER9")][StringLength(50)] public string? User9 { get; set; }
        [Column("USER10")][StringLength(50)] public string? User10 { get; set; }
        [Column("USER11")][StringLength(50)] public string? User11 { get; set; }
        [Column("USER12")][StringLength(50)] public string? User12 { get; set; }
        [Column("USER13")][StringLength(50)] public string? User13 { get; set; }
        [Column("USER14")][StringLength(50)] public string? User14 { get; set; }
        [Column("USER15")][StringLength(50)] public string? User15 { get; set; }
    }
}
