/*
 * EF Core mapping of the OMRC table, registered as a read-only permission resource, plus a public
 * DTO exposing a manufacturer's code and name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Manufacturer
{
    [Table("OMRC")]
    [PrimaryKey(nameof(Code))]
    [PermissionResource("manufacturers", Category = "Master Data", Module = "Lookups",ReadOnly = true)]
    internal class ManufacturerDB
    {
        /// <summary>
        /// Key held as short in the database column FirmCode.
        /// </summary>
        [Key]
        [Column("FirmCode")]
        public short Code { get; set; }

        [Column("FirmName")]
        [StringLength(30)]
        public required string ManufacturerName { get; set; }

        [Column("DataSource")]
        [StringLength(1)]
        public string? DataSource { get; set; }

        [Column("UserSign")]
        public short? UserSign { get; set; }
    }

    public class ManufacturerDto
    {
        /// <summary>
        /// Widened to int here; every short value fits.
        /// </summary>
        public int Code { get; set; }
        public required string ManufacturerName { get; set; }
    }
}
