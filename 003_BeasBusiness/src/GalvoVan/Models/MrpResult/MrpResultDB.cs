/*
 * Maps BEAS_MRP to an EF Core entity with one row per item and version of an MRP run. The
 * class-level PrimaryKey attribute alone keys it by ScenarioId (column NR), ItemCode and
 * ItemVersion, with no Key attributes on the properties. MrpDetailDB shares the NR and ItemCode
 * columns and adds POS to its key, but names its version column Version where this table uses
 * ItemVersion. Every non-key column is nullable, so a value missing from the table reads as null
 * rather than zero.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.MrpResult
{
    /// <summary>
    /// One result row of an MRP run, read from BEAS_MRP. Re-created on every run, therefore
    /// rated not auditable.
    ///
    /// The table's column names are German (AUFTRAEGE, LIEFERDATUM, BEDARFSDATUM, KW1,
    /// KW2, AUFTRAGSMENGE, FERTIGUNG_ZUGANG, FERTIGUNG_ABGANG, BESTELLUNGEN,
    /// SALDO) - each is set explicitly.
    ///
    /// KW1..KW18 are the 18 week columns.
    /// </summary>
    [Table("BEAS_MRP")]
    [PrimaryKey(nameof(ScenarioId), nameof(ItemCode), nameof(ItemVersion))]
    [NotAuditable("MRP run result rows; rewritten on every MRP run")]
    [NoPermissionResource("Covered by 'mrp-scenarios' (MRP Wizard results view)")]
    internal class MrpResultDB
    {
        [Column("NR")]
        public int ScenarioId { get; set; }

        [Column("ItemCode")]
        [StringLength(50)]
        public required string ItemCode { get; set; }

        [Column("ItemVersion")]
        [StringLength(21)]
        public required string ItemVersion { get; set; }

        [Column("FERTIGUNG_ZUGANG")]
        [Precision(19, 6)]
        public decimal? ProductionInflow { get; set; }

        [Column("FERTIGUNG_ABGANG")]
        [Precision(19, 6)]
        public decimal? ProductionOutflow { get; set; }

        /// <summary>
        /// PurchaseInflow and SalesDemand read BESTELLUNGEN and AUFTRAEGE here, while the
        /// same-named properties of MrpDetailDB read BESTELLUNG_ZUGANG and AUFTRAG_ABGANG. Raw SQL
        /// for one table therefore cannot reuse the other's column names.
        /// </summary>
        [Column("BESTELLUNGEN")]
        [Precision(19, 6)]
        public decimal? PurchaseInflow { get; set; }

        [Column("AUFTRAEGE")]
        [Precision(19, 6)]
        public decimal? SalesDemand { get; set; }

        [Column("OnHand")]
        [Precision(19, 6)]
        public decimal? OnHand { get; set; }

        /// <summary>
        /// Balance reads SALDO here, whereas MrpDetailDB maps its Balance to ONHAND2.
        /// </summary>
        [Column("SALDO")]
        [Precision(19, 6)]
        public decimal? Balance { get; set; }

        [Column("MinLevel")]
        [Precision(19, 6)]
        public decimal? MinLevel { get; set; }

        [Column("MaxLevel")]
        [Precision(19, 6)]
        public decimal? MaxLevel { get; set; }

        /// <summary>
        /// OrderQuantity (AUFTRAGSMENGE) and ReorderQuantity (ReorderQty) are separate columns, and
        /// neither is derived from the other in this class.
        /// </summary>
        [Column("AUFTRAGSMENGE")]
        [Precision(19, 6)]
        public decimal? OrderQuantity { get; set; }

        [Column("ReorderQty")]
        [Precision(19, 6)]
        public decimal? ReorderQuantity { get; set; }

        [Column("RESERVATION")]
        [Precision(19, 6)]
        public decimal? Reservation { get; set; }

        [Column("Price")]
        [Precision(19, 6)]
        public decimal? Price { get; set; }

        [Column("Currency")]
        [StringLength(10)]
        public string? Currency { get; set; }

        [Column("CardCode")]
        [StringLength(15)]
        public string? CardCode { get; set; }

        [Column("LeadTime")]
        public int? LeadTime { get; set; }

        [Column("LIEFERDATUM")]
        public DateTime? DeliveryDate { get; set; }

        [Column("BEDARFSDATUM")]
        public DateTime? RequirementDate { get; set; }

        [Column("Project")]
        [StringLength(20)]
        public string? Project { get; set; }

        /// <summary>
        /// The column names of PurchaseFactor, Priority, FirstDemand, the UDF properties and
        /// BranchId differ from their property names: PURCHASE_WHSUNIT, BEASPRIO, LETZTESDATUM,
        /// USER1 to USER3 and BPLId. Search by column name when tracing them in SQL.
        /// </summary>
        [Column("PURCHASE_WHSUNIT")]
        [Precision(19, 6)]
        public decimal? PurchaseFactor { get; set; }

        [Column("BEASPRIO")]
        public int? Priority { get; set; }

        [Column("LETZTESDATUM")]
        public DateTime? FirstDemand { get; set; }

        [Column("USER1")]
        [StringLength(50)]
        public string? UDF1 { get; set; }

        [Column("USER2")]
        [StringLength(50)]
        public string? UDF2 { get; set; }

        [Column("USER3")]
        [StringLength(50)]
        public string? UDF3 { get; set; }

        [Column("BPLId")]
        public int? BranchId { get; set; }

        /// <summary>
        /// Week1 to Week18 map one-to-one to KW1 to KW18 as separate properties rather than a
        /// collection. Code that walks the weeks must name each one, and an extra week needs both a
        /// new column and a new property here and in MrpResultDto.
        /// </summary>
        [Column("KW1")] [Precision(19, 6)] public decimal? Week1 { get; set; }
        [Column("KW2")] [Precision(19, 6)] public decimal? Week2 { get; set; }
        [Column("KW3")] [Precision(19, 6)] public decimal? Week3 { get; set; }
        [Column("KW4")] [Precision(19, 6)] public decimal? Week4 { get; set; }
        [Column("KW5")] [Precision(19, 6)] public decimal? Week5 { get; set; }
        [Column("KW6")] [Precision(19, 6)] public decimal? Week6 { get; set; }
        [Column("KW7")] [Precision(19, 6)] public decimal? Week7 { get; set; }
        [Column("KW8")] [Precision(19, 6)] public decimal? Week8 { get; set; }
        [Column("KW9")] [Precision(19, 6)] public decimal? Week9 { get; set; }
        [Column("KW10")] [Precision(19, 6)] public decimal? Week10 { get; set; }
        [Column("KW11")] [Precision(19, 6)] public decimal? Week11 { get; set; }
        [Column("KW12")] [Precision(19, 6)] public decimal? Week12 { get; set; }
        [Column("KW13")] [Precision(19, 6)] public decimal? Week13 { get; set; }
        [Column("KW14")] [Precision(19, 6)] public decimal? Week14 { get; set; }
        [Column("KW15")] [Precision(19, 6)] public decimal? Week15 { get; set; }
        [Column("KW16")] [Precision(19, 6)] public decimal? Week16 { get; set; }
        [Column("KW17")] [Precision(19, 6)] public decimal? Week17 { get; set; }
        [Column("KW18")] [Precision(19, 6)] public decimal? Week18 { get; set; }

        /// <summary>
        /// DirectItem is a nullable int, and nothing in this class restricts its values.
        /// </summary>
        [Column("DIRECT_ITEM")]
        public int? DirectItem { get; set; }
    }
}
