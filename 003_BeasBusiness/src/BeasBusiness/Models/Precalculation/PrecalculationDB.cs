/*
 * Maps one row of the BEAS_PK_HAUPT table to an EF Core entity whose properties mirror its columns
 * one for one, with English property names over the German column names. The key, length and
 * precision limits sit in attributes, so EF Core reads them when it builds the model. The
 * permission and audit attributes attach the names given here to the class for whatever code reads
 * them. Apart from Id and Description, every column is nullable, and a NULL there comes back as
 * null rather than as a default value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Precalculation
{
    /// <summary>
    /// The PrimaryKey attribute and Key on Id name the same single key, so a row is identified by
    /// BELNR_ID alone.
    /// </summary>
    [Table("BEAS_PK_HAUPT")]
    [PrimaryKey(nameof(Id))]
    [PermissionResource("precalculations", Category = "Production", Module = "Calculation")]
    [Auditable("Precalculation", Category = "Calculation")]
    internal class PrecalculationDB
    {
        /// <summary>
        /// DatabaseGeneratedOption.None tells EF Core not to expect a database-generated key, so
        /// the caller must set Id before an insert. The required modifier makes every object
        /// initializer supply it.
        /// </summary>
        [Key]
        [Column("BELNR_ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public required int Id { get; set; }

        [Column("PRECALCNR")]
        public int? PrecalcNumber { get; set; }

        [Column("ANG_NR")]
        public int? QuotationNumber { get; set; }

        [Column("DocEntry")]
        public int? DocEntry { get; set; }

        [Column("DocNum")]
        public int? DocNum { get; set; }

        /// <summary>
        /// StringLength gives the column's maximum character count, here 20. EF Core uses it as the
        /// column size, and data-annotation validation, where it is run, rejects longer strings.
        /// </summary>
        [Column("KND_ID")]
        [StringLength(20)]
        public string? CustomerCode { get; set; }

        [Column("KNDNAME")]
        [StringLength(255)]
        public string? CustomerName { get; set; }

        [Column("FERTIGDATUM")]
        public DateTime? CompletionDate { get; set; }

        [Column("AUFTRAG")]
        [StringLength(20)]
        public string? SalesOrder { get; set; }

        [Column("FERT_AUFTRAG")]
        [StringLength(20)]
        public string? ProductionOrder { get; set; }

        /// <summary>
        /// Description is the one required string. It must be set in code even if it is empty, and
        /// it is capped at 255 characters like Info and NotificationInfo.
        /// </summary>
        [Column("BEZ")]
        [StringLength(255)]
        public required string Description { get; set; }

        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        [Column("VERSIONS_NR")]
        [StringLength(20)]
        public string? Version { get; set; }

        [Column("ZNR")]
        [StringLength(50)]
        public string? DrawingNumber { get; set; }

        [Column("RoutingId")]
        [StringLength(60)]
        public string? RoutingId { get; set; }

        [Column("StlItemCode")]
        [StringLength(60)]
        public string? BomItemCode { get; set; }

        [Column("KNDART_ID")]
        [StringLength(50)]
        public string? CustomerItemCode { get; set; }

        [Column("KNDZNR")]
        [StringLength(50)]
        public string? CustomerDrawingNumber { get; set; }

        [Column("INFO")]
        [StringLength(255)]
        public string? Info { get; set; }

        [Column("MELDEINFO")]
        [StringLength(255)]
        public string? NotificationInfo { get; set; }

        /// <summary>
        /// Precision(19, 6) allows 19 digits in all with 6 after the point, so at most 13 before
        /// it. For example, 1234567890123.123456 fits, while a 14-digit whole part does not. The
        /// same limit holds for every other price, quantity and weight column.
        /// </summary>
        [Column("PREIS1")]
        [Precision(19, 6)]
        public decimal? Price1 { get; set; }

        [Column("PREIS2")]
        [Precision(19, 6)]
        public decimal? Price2 { get; set; }

        [Column("PREIS3")]
        [Precision(19, 6)]
        public decimal? Price3 { get; set; }

        [Column("PREIS4")]
        [Precision(19, 6)]
        public decimal? Price4 { get; set; }

        [Column("MENGE1")]
        [Precision(19, 6)]
        public decimal? Quantity1 { get; set; }

        [Column("MENGE2")]
        [Precision(19, 6)]
        public decimal? Quantity2 { get; set; }

        [Column("MENGE3")]
        [Precision(19, 6)]
        public decimal? Quantity3 { get; set; }

        [Column("MENGE4")]
        [Precision(19, 6)]
        public decimal? Quantity4 { get; set; }

        [Column("GEWICHT_NETTO")]
        [Precision(19, 6)]
        public decimal? NetWeight { get; set; }

        [Column("GEWICHT_BRUTTO")]
        [Precision(19, 6)]
        public decimal? GrossWeight { get; set; }

        [Column("GEWICHT_ME")]
        [StringLength(10)]
        public string? WeightUoM { get; set; }

        [Column("BEWERTUNGSDATUM")]
        public DateTime? ValuationDate { get; set; }

        [Column("Project")]
        [StringLength(20)]
        public string? Project { get; set; }

        [Column("BPLId")]
        public int? BranchId { get; set; }

        [Column("BPLName")]
        [StringLength(100)]
        public string? BranchName { get; set; }

        [Column("WhsCode")]
        [StringLength(20)]
        public string? WarehouseCode { get; set; }

        [Column("CostRate")]
        [StringLength(20)]
        public string? CostRate { get; set; }

        [Column("DISPLAYLOS")]
        public int? DisplayLos { get; set; }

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
}
