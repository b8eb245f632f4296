/*
 * Carries a raw material's code, description, group, measures, user-defined texts and audit
 * fields, checked only by data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item.RawMaterial
{
    public class RawMaterialDto
    {
        public required string Code { get; set; }
        public required string Description { get; set; }
        public string? GroupId { get; set; }
        /// <summary>
        /// Range with double bounds accepts null and any value from zero up, so -1 fails while 0
        /// passes. The four Property values and the strings have no bounds.
        /// </summary>
        [Range(0, double.MaxValue)] public decimal? Density { get; set; }
        [Range(0, double.MaxValue)] public decimal? Price { get; set; }
        public decimal? Property1 { get; set; }
        public decimal? Property2 { get; set; }
        public decimal? Property3 { get; set; }
        public decimal? Property4 { get; set; }
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
