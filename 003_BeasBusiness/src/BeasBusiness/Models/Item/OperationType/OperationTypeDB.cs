/*
 * Maps operation types of BEAS_AGTYP through Entity Framework Core and defines OperationTypeDto as
 * their outward shape. Both carry the same fields. The seven option columns from
 * CreateServiceOrder to Milestone are nullable ints in the entity but nullable bools in the Dto,
 * so any code copying between them has to convert each one.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.OperationType
{
    [PermissionResource("operation-types", Category = "Production", Module = "Master Data")]
    [Table("BEAS_AGTYP")]
    [PrimaryKey("Code")]
    [Auditable("OperationType", Category = "Production")]
    internal class OperationTypeDB
    {
        /// <summary>
        /// Code, not InternalId, is the key. InternalId and ExternalId are plain nullable columns
        /// with no uniqueness declared here.
        /// </summary>
        [Key, Column("AGTYP"), StringLength(20)] public required string Code { get; set; }
        [Column("AGTYPID")] public int? InternalId { get; set; }
        [Column("DESCRIPTION"), StringLength(100)] public string? Description { get; set; }
        [Column("BITMAP_ID"), StringLength(50)] public string? BitmapId { get; set; }
        [Column("COLOR_ID")] public int? ColorId { get; set; }
        [Column("EXTERNAL_ID")] public int? ExternalId { get; set; }
        /// <summary>
        /// Each of these seven columns is an int?, and nothing here says which values mean on. Null
        /// is a state of its own, apart from zero.
        /// </summary>
        [Column("CREATESETVICEORDER")] public int? CreateServiceOrder { get; set; }
        [Column("CREATEPURCHASEORDER")] public int? CreatePurchaseOrder { get; set; }
        [Column("createTime")] public int? CreateTime { get; set; }
        [Column("CREATECOSTS")] public int? CreateCosts { get; set; }
        [Column("CREATESTEP")] public int? CreateStep { get; set; }
        [Column("WITHOUTTIME")] public int? WithoutTime { get; set; }
        [Column("MILESTONE")] public int? Milestone { get; set; }
        [Column("ERFTSTAMP")] public DateTime? CreatedTimestamp { get; set; }
        [Column("ERFUSER"), StringLength(25)] public string? CreatedUser { get; set; }
        [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; }
        [Column("ANDUSER"), StringLength(25)] public string? ModifiedUser { get; set; }
    }

    public class OperationTypeDto
    {
        public required string Code { get; set; }
        public int? InternalId { get; set; }
        public string? Description { get; set; }
        public string? BitmapId { get; set; }
        public int? ColorId { get; set; }
        public int? ExternalId { get; set; }
        /// <summary>
        /// A nullable bool keeps the three states of the entity's int?: true, false and not set.
        /// </summary>
        public bool? CreateServiceOrder { get; set; }
        public bool? CreatePurchaseOrder { get; set; }
        public bool? CreateTime { get; set; }
        public bool? CreateCosts { get; set; }
        public bool? CreateStep { get; set; }
        public bool? WithoutTime { get; set; }
        public bool? Milestone { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
