/*
 * EF Core mappings for a stored material-requirement calculation: a header table with one row per
 * calculation and a line table keyed by DocEntry plus LineNum. Both entities are marked not
 * auditable and carry no permission resource of their own, with the reasons given in their
 * attributes. The line's DocEntry shares the header's key name, but no navigation property or
 * foreign key is declared here, so linking a header to its lines is left to the queries that read
 * them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.MaterialRequirementsHeader
{
    /// <summary>
    /// One row per material-requirement calculation cycle.
    /// </summary>
    [Audit.NotAuditable("MRP-generated material requirements snapshot; replaced on each calculation")]
    [NoPermissionResource("Covered by 'material-requirements'")]
    [Table("BEAS_MATERIAL_REQUIREMENTS_HEADER")]
    [PrimaryKey(nameof(DocEntry))]
    internal class MaterialRequirementsHeaderDB
    {
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        /// <summary>
        /// Nullable, so a header row may have no calculation date.
        /// </summary>
        [Column("CalculationDate")]
        public DateTime? CalculationDate { get; set; }

        [Column("NumWOWithMaterialRequirements")]
        public int? NumWOWithMaterialRequirements { get; set; }
    }

    /// <summary>
    /// The per-material rows of a material requirement calculation.
    /// </summary>
    [Audit.NotAuditable("MRP-generated material requirements snapshot; replaced on each calculation")]
    [NoPermissionResource("Covered by 'material-requirements'")]
    [Table("BEAS_MATERIAL_REQUIREMENTS_LINE")]
    [PrimaryKey(nameof(DocEntry), nameof(LineNum))]
    internal class MaterialRequirementsLineDB
    {
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        /// <summary>
        /// Second half of the composite key; each LineNum must be unique only within its DocEntry.
        /// </summary>
        [Key]
        [Column("LineNum")]
        public int LineNum { get; set; }

        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        [Column("ItemName")]
        [StringLength(255)]
        public string? ItemName { get; set; }

        /// <summary>
        /// Stored with up to 13 digits before the decimal point and 6 after it.
        /// </summary>
        [Column("Balance")]
        [Precision(19, 6)]
        public decimal? Balance { get; set; }

        [Column("Unit")]
        [StringLength(20)]
        public string? Unit { get; set; }

        [Column("WhsCode")]
        [StringLength(20)]
        public string? WhsCode { get; set; }

        [Column("Version")]
        [StringLength(20)]
        public string? Version { get; set; }
    }
}
