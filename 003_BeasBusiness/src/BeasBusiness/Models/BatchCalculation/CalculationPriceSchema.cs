/*
 * Maps the step-by-step breakdown of a calculated price from BEAS_OITM_CALCPRICE_SCHEMA and
 * exposes it through a matching public DTO. Each row pairs a designation with a marginal-cost
 * value and a full-cost value.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.BatchCalculation
{
    /// <summary>
    /// The key is Nr together with SortOrder, so one Nr can own several rows, one per sort
    /// position.
    /// </summary>
    [Table("BEAS_OITM_CALCPRICE_SCHEMA")]
    [PrimaryKey("Nr", "SortOrder")]
    [NotAuditable("Read-only calculation-schema breakdown; written by the BEAS calculation engine, not this service")]
    [NoPermissionResource("Covered by 'batch-calculations'")]
    internal class CalculationPriceSchemaDB
    {
        [Column("NR")]
        public int Nr { get; set; }
        [Column("SORTIERUNG")]
        public int SortOrder { get; set; }
        [Column("HEADER_ID")]
        public int? HeaderId { get; set; }
        /// <summary>
        /// Designation is the only required member and is capped at 255 characters; Color and both
        /// values are nullable.
        /// </summary>
        [Column("BEZEICHNUNG"), StringLength(255)]
        public required string Designation { get; set; }
        [Column("FARBE")]
        public int? Color { get; set; }
        [Column("GRENZKOSTEN_WERT")]
        public decimal? MarginalCostValue { get; set; }
        [Column("VOLLKOSTEN_WERT")]
        public decimal? FullCostValue { get; set; }
    }

    public class CalculationPriceSchemaDto
    {
        public int Nr { get; set; }
        public int SortOrder { get; set; }
        public int? HeaderId { get; set; }
        public required string Designation { get; set; }
        public int? Color { get; set; }
        public decimal? MarginalCostValue { get; set; }
        public decimal? FullCostValue { get; set; }
    }
}
