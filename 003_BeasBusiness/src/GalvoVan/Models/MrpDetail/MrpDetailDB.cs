/*
 * Maps one row of BEAS_MRP_DETAIL to an EF Core entity that holds no logic. Each property names
 * its column explicitly, so renaming a property leaves the database mapping unchanged. The class
 * is internal, and MrpDetailDto carries the same data out of the assembly. In that DTO, Approved
 * is a bool, and its Inflow and Outflow totals have no column here.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.MrpDetail
{
    /// <summary>
    /// Hand-written entity for the MRP detail calculation result table.
    /// One line = one demand/supply bucket of one item/version in one scenario run.
    /// <para/>
    /// Quantity columns are <c>decimal(19,6)</c>.
    /// </summary>
    [Table("BEAS_MRP_DETAIL")]
    [PrimaryKey(nameof(ScenarioId), nameof(ItemCode), nameof(Version), nameof(Position))]
    [NotAuditable("MRP run results; replaced on every MRP execution")]
    [NoPermissionResource("Covered by 'material-requirements'")]
    internal class MrpDetailDB
    {
        /// <summary>
        /// The class-level PrimaryKey attribute sets the key order: ScenarioId (column NR),
        /// ItemCode, Version, Position. A row is unique only across all four, so two buckets of the
        /// same item and version in one run need different Position values.
        /// </summary>
        [Key]
        [Column("NR")]
        public int ScenarioId { get; set; }

        [Key]
        [Column("ItemCode")]
        [StringLength(50)]
        public required string ItemCode { get; set; }

        [Key]
        [Column("Version")]
        [StringLength(21)]
        public required string Version { get; set; }

        [Key]
        [Column("POS")]
        public int Position { get; set; }

        /// <summary>
        /// Art and DocType are each capped at one character.
        /// </summary>
        [Column("ART")]
        [StringLength(1)]
        public string? Art { get; set; }

        [Column("TABLEREF")]
        [StringLength(30)]
        public string? TableRef { get; set; }

        [Column("Name")]
        [StringLength(100)]
        public string? Name { get; set; }

        [Column("INFO")]
        [StringLength(200)]
        public string? Info { get; set; }

        [Column("OnHand")]
        [Precision(19, 6)]
        public decimal? OnHand { get; set; }

        /// <summary>
        /// Balance reads and writes column ONHAND2, not a column named after the property, so SQL
        /// written against the table must use that name.
        /// </summary>
        [Column("ONHAND2")]
        [Precision(19, 6)]
        public decimal? Balance { get; set; }

        [Column("BESTELLUNG_ZUGANG")]
        [Precision(19, 6)]
        public decimal? PurchaseInflow { get; set; }

        [Column("FERTIGUNG_ZUGANG")]
        [Precision(19, 6)]
        public decimal? ProductionInflow { get; set; }

        [Column("FERTIGUNG_ABGANG")]
        [Precision(19, 6)]
        public decimal? ProductionOutflow { get; set; }

        [Column("DATUM")]
        public DateTime? Date { get; set; }

        [Column("AUFTRAG_ABGANG")]
        [Precision(19, 6)]
        public decimal? SalesDemand { get; set; }

        [Column("DocType")]
        [StringLength(1)]
        public string? DocType { get; set; }

        [Column("DocEntry")]
        public int? DocEntry { get; set; }

        [Column("LineNum")]
        public int? LineNum { get; set; }

        [Column("WhsCode")]
        [StringLength(20)]
        public string? WhsCode { get; set; }

        [Column("Project")]
        [StringLength(20)]
        public string? Project { get; set; }

        [Column("BEDARFSDATUM")]
        public DateTime? RequirementDate { get; set; }

        [Column("LIEFERANT")]
        [StringLength(15)]
        public string? Supplier { get; set; }

        [Column("DemandQty")]
        [Precision(19, 6)]
        public decimal? DemandQty { get; set; }

        [Column("CoveredQty")]
        [Precision(19, 6)]
        public decimal? CoveredQty { get; set; }

        /// <summary>
        /// Unlike Info, Info2 declares no StringLength, so the model puts no length limit on it.
        /// </summary>
        [Column("INFO2")]
        public string? Info2 { get; set; }

        /// <summary>
        /// Approved is stored as a nullable one-character string, while MrpDetailDto.Approved is a
        /// non-nullable bool. Wherever the two are mapped, a null or any other value here has to be
        /// turned into true or false.
        /// </summary>
        [Column("BEWERTET")]
        [StringLength(1)]
        public string? Approved { get; set; }

        [Column("RESERVATION")]
        [Precision(19, 6)]
        public decimal? Reservation { get; set; }
    }
}
