/*
 * Maps one row of BEAS_MAINTENANCEOBJECT to an Entity Framework Core entity keyed by an int
 * number. The fields cover identity and description, two kinds of source reference, item and
 * serial data, customer and supplier, location, display, blocking, a counter reading, fifteen free
 * UDF strings and created/modified stamps. MaintenanceOrderDB rows point back here through the
 * same MaintenanceNr value, so one object can own many calendar rows. Unlike the neighbouring
 * entities it has no PrimaryKey attribute; the [Key] on MaintenanceNumber alone defines the key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Resource.MaintenanceObject
{
    [Table("BEAS_MAINTENANCEOBJECT")]
    [Auditable("MaintenanceObject", Category = "Service")]
    [NoPermissionResource("Covered by 'resources'")]
    internal class MaintenanceObjectDB
    {
        /// <summary>
        /// Under EF Core's default convention, a lone int key is treated as generated on add, yet
        /// the required modifier still makes callers assign a value.
        /// </summary>
        [Key]
        [Column("MaintenanceNr")]
        public required int MaintenanceNumber { get; set; }

        [Column("MaintenanceId")]
        [StringLength(60)]
        public string? MaintenanceId { get; set; }

        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        [Column("Remarks")]
        [StringLength(255)]
        public string? Remarks { get; set; }

        [Column("TYP")]
        [StringLength(20)]
        public string? Type { get; set; }

        [Column("Status")]
        [StringLength(20)]
        public string? Status { get; set; }

        /// <summary>
        /// BaseObjectTyp and BaseObjectId form a string pair naming a source object, kept apart
        /// from the numeric document reference that follows.
        /// </summary>
        [Column("BaseObjectTyp")]
        [StringLength(20)]
        public string? BaseObjectType { get; set; }

        [Column("BaseObjectId")]
        [StringLength(50)]
        public string? BaseObjectId { get; set; }

        /// <summary>
        /// BASEDOCENTRY, BASELINENUM, BASELINENUM2 and BASEOBJTYPE together make up the document
        /// reference; the last of them surfaces as BaseDocumentType.
        /// </summary>
        [Column("BASEDOCENTRY")]
        public int? BaseDocEntry { get; set; }

        [Column("BASELINENUM")]
        public int? BaseLineNum { get; set; }

        [Column("BASELINENUM2")]
        public int? BaseLineNum2 { get; set; }

        [Column("BASEOBJTYPE")]
        [StringLength(20)]
        public string? BaseDocumentType { get; set; }

        /// <summary>
        /// Several properties are renamed from their columns: InsId becomes EquipmentId, DistNumber
        /// becomes SerialNumber, NumAtCard becomes CustomerReference and ZNR becomes DrawingNumber.
        /// Raw SQL must use the column names.
        /// </summary>
        [Column("InsId")]
        public int? EquipmentId { get; set; }

        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        [Column("ItemName")]
        [StringLength(200)]
        public string? ItemName { get; set; }

        [Column("DistNumber")]
        [StringLength(50)]
        public string? SerialNumber { get; set; }

        [Column("NumAtCard")]
        [StringLength(255)]
        public string? CustomerReference { get; set; }

        [Column("classification")]
        [StringLength(20)]
        public string? Classification { get; set; }

        [Column("ZNR")]
        [StringLength(50)]
        public string? DrawingNumber { get; set; }

        #region Customer

        [Column("CardCode")]
        [StringLength(50)]
        public string? CardCode { get; set; }

        [Column("ContactPerson")]
        [StringLength(50)]
        public string? ContactPerson { get; set; }

        /// <summary>
        /// The column names keep the database spelling SuplierCardCode and SuplierInformation,
        /// while the properties are spelled Supplier; the attribute value is what reaches the
        /// database.
        /// </summary>
        [Column("SuplierCardCode")]
        [StringLength(20)]
        public string? SupplierCardCode { get; set; }

        [Column("SuplierInformation")]
        [StringLength(255)]
        public string? SupplierInformation { get; set; }

        #endregion Customer

        #region Location

        [Column("LocationAddress")]
        [StringLength(255)]
        public string? LocationAddress { get; set; }

        [Column("LocationContactPerson")]
        [StringLength(50)]
        public string? LocationContactPerson { get; set; }

        [Column("LocationPhone")]
        [StringLength(50)]
        public string? LocationPhone { get; set; }

        #endregion Location

        [Column("COLORID")]
        public int? ColorId { get; set; }

        [Column("BITMAPNAME")]
        [StringLength(50)]
        public string? BitmapName { get; set; }

        #region Blocked

        /// <summary>
        /// Block is a nullable int whose values are not defined here. BlockReason, BlockName
        /// (exposed as BlockedBy) and BlockDate are independent nullable columns that this class
        /// does not set or clear together.
        /// </summary>
        [Column("Block")]
        public int? Block { get; set; }

        [Column("BlockReason")]
        [StringLength(50)]
        public string? BlockReason { get; set; }

        [Column("BlockName")]
        [StringLength(50)]
        public string? BlockedBy { get; set; }

        [Column("BlockDate")]
        public DateTime? BlockDate { get; set; }

        #endregion Blocked

        #region CounterValues

        /// <summary>
        /// The row holds a single counter value and a single date per object, so writing a new
        /// reading replaces the old one in this row.
        /// </summary>
        [Column("Counter")]
        public int? Counter { get; set; }

        [Column("CounterDate")]
        public DateTime? CounterDate { get; set; }

        #endregion CounterValues

        #region UdfFields

        /// <summary>
        /// Fifteen free-text columns of at most 50 characters each; EF Core takes StringLength as
        /// the column's maximum length.
        /// </summary>
        [Column("UDF1")]
        [StringLength(50)]
        public string? UDF1 { get; set; }

        [Column("UDF2")]
        [StringLength(50)]
        public string? UDF2 { get; set; }

        [Column("UDF3")]
        [StringLength(50)]
        public string? UDF3 { get; set; }

        [Column("UDF4")]
        [StringLength(50)]
        public string? UDF4 { get; set; }

        [Column("UDF5")]
        [StringLength(50)]
        public string? UDF5 { get; set; }

        [Column("UDF6")]
        [StringLength(50)]
        public string? UDF6 { get; set; }

        [Column("UDF7")]
        [StringLength(50)]
        public string? UDF7 { get; set; }

        [Column("UDF8")]
        [StringLength(50)]
        public string? UDF8 { get; set; }

        [Column("UDF9")]
        [StringLength(50)]
        public string? UDF9 { get; set; }

        [Column("UDF10")]
        [StringLength(50)]
        public string? UDF10 { get; set; }

        [Column("UDF11")]
        [StringLength(50)]
        public string? UDF11 { get; set; }

        [Column("UDF12")]
        [StringLength(50)]
        public string? UDF12 { get; set; }

        [Column("UDF13")]
        [StringLength(50)]
        public string? UDF13 { get; set; }

        [Column("UDF14")]
        [StringLength(50)]
        public string? UDF14 { get; set; }

        [Column("UDF15")]
        [StringLength(50)]
        public string? UDF15 { get; set; }

        #endregion UdfFields

        #region StandardProps

        /// <summary>
        /// Timestamps and user names are nullable, and nothing in this class fills them; user names
        /// are capped at 25 characters.
        /// </summary>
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

        #endregion StandardProps
    }
}
