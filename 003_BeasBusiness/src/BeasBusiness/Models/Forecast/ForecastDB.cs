/*
 * Maps forecast headers from the OFCT table, keyed by Code, and repeats the same five fields in
 * ForecastDto. The attribute states that access falls under the mrp-scenarios resource instead of
 * a resource of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Forecast
{
    // SAP Business One standard table OFCT: forecast header.
    [Table("OFCT")]
    [PrimaryKey("Code")]
    [Permission.NoPermissionResource("Covered by 'mrp-scenarios' (Forecast / MPS chooser)")]
    internal class ForecastDB
    {
        /// <summary>
        /// AbsId is read as an ordinary column, because the entity's key is Code and not this
        /// number.
        /// </summary>
        [Column("AbsID")]
        public int AbsId { get; set; }

        [Key]
        [Column("Code")]
        [StringLength(16)]
        public required string Code { get; set; }

        [Column("Name")]
        [StringLength(100)]
        public string? Name { get; set; }

        [Column("StartDate")]
        public DateTime? StartDate { get; set; }

        [Column("EndDate")]
        public DateTime? EndDate { get; set; }
    }

    public class ForecastDto
    {
        public int AbsId { get; set; }
        public required string Code { get; set; }
        public string? Name { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
