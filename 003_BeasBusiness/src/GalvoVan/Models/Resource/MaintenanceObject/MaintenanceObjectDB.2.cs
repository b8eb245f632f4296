/*
 * Maps the BEAS_MAINTENANCEOBJECT table for Entity Framework Core and defines a public DTO with a
 * subset of its fields. Each row is keyed by an integer number. It holds descriptive text,
 * references to a base object and base document lines, item and serial data, and customer,
 * supplier and location contacts. It also holds display settings, block and counter data, fifteen
 * free text fields, and creation and change stamps. MaintenanceOrderDB points at these rows
 * through its MaintenanceObject navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Models.Resource.MaintenanceObject
{
    [Table("BEAS_MAINTENANCEOBJECT")]
    [NoPermissionResource("Covered by 'resources'")]
    [Auditable("MaintenanceObject", Category = "Service")]
    internal class MaintenanceObjectDB
    {
        /// <summary>
        /// Key alone makes this the only key property, with no PrimaryKey attribute. The required
        /// modifier means an object cannot be created without setting the number explicitly in its
        /// initializer.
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
        /// BaseObjectTyp maps here, while BASEOBJTYPE maps to BaseDocumentType. The two column
        /// names are close but hold separate values, so swapping the strings would move data into
        /// the wrong column.
        /// </summary>
        [Column("BaseObjectTyp")]
        [StringLength(20)]
        public string? BaseObjectType { get; set; }

        [Column("BaseObjectId")]
        [StringLength(50)]
        public string? BaseObjectId { get; set; }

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
        /// Several properties have names that differ from their columns: InsId, DistNumber,
        /// NumAtCard and BlockName. LINQ queries use the property names, while raw SQL must use the
        /// column names.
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

        [Column("CardCode")]
        [StringLength(50)]
        public string? CardCode { get; set; }

        [Column("ContactPerson")]
        [StringLength(50)]
        public string? ContactPerson { get; set; }

        /// <summary>
        /// Column strings must match the database spelling exactly, including SuplierCardCode and
        /// SuplierInformation. Changing a string changes which column EF Core reads and writes.
        /// </summary>
        [Column("SuplierCardCode")]
        [StringLength(20)]
        public string? SupplierCardCode { get; set; }

        [Column("SuplierInformation")]
        [StringLength(255)]
        public string? SupplierInformation { get; set; }

        [Column("LocationAddress")]
        [StringLength(255)]
        public string? LocationAddress { get; set; }

        [Column("LocationContactPerson")]
        [StringLength(50)]
        public string? LocationContactPerson { get; set; }

        [Column("LocationPhone")]
        [StringLength(50)]
        public string? LocationPhone { get; set; }

        [Column("COLORID")]
        public int? ColorId { get; set; }

        [Column("BITMAPNAME")]
        [StringLength(50)]
        public string? BitmapName { get; set; }

        /// <summary>
        /// Block is a nullable int with no constraint here, so any integer or null can be stored.
        /// Its reason, name and date sit in three separate columns that nothing here keeps in step.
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

        [Column("Counter")]
        public int? Counter { get; set; }

        [Column("CounterDate")]
        public DateTime? CounterDate { get; set; }

        // User Defined Fields
        [Column("UDF1")]
        [StringLength(50)]
        public string? UDF1 { get; set; }
        
        /// <summary>
        /// StringLength caps each of the fifteen UDF fields at 50 characters.
        /// </summary>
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

    /// <summary>
    /// Carries only the key, identity, base object, item and stamp fields. BaseLineNum2,
    /// BaseDocumentType, and the equipment, serial, customer, supplier, location, display, block,
    /// counter and UDF values have no property here, so they do not pass through this type.
    /// </summary>
    public class MaintenanceObjectDto
    {
        /// <summary>
        /// The DTO has no Key, Column or StringLength attributes, so no length check applies to its
        /// strings when it is validated through DataAnnotations.
        /// </summary>
        public required int MaintenanceNumber { get; set; }
        public string? MaintenanceId { get; set; }
        public string? Description { get; set; }
        public string? Remarks { get; set; }
        public string? Type { get; set; }
        public string? Status { get; set; }
        public string? BaseObjectType { get; set; }
        public string? BaseObjectId { get; set; }
        public int? BaseDocEntry { get; set; }
        public int? BaseLineNum { get; set; }
        
        public string? ItemCode { get; set; }
        public string? ItemName { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
