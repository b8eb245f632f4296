/// <summary>
/// Entity Framework Core database model for presence types (attendance code catalog).
/// </summary>
namespace BeasBusiness.Models.Personnel
{
    using BeasBusiness.Models.Audit;
    using BeasBusiness.Models.Permission;
    using global::System.ComponentModel.DataAnnotations;
    using global::System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Maps one table with a single-column key, given by [Key] on Code. Changes are audited as
    /// PresenceType under Attendance.
    /// </summary>
    [Table("BEAS_PRESENCETYPE")]
    [NoPermissionResource("Covered by 'personnel'")]
    [Auditable("PresenceType", Category = "Attendance")]
    internal class PresenceTypeDB
    {
        [Key]
        [Column("PRESENCETYPE")]
        [StringLength(20)]
        public string Code { get; set; } = null!;

        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        /// <summary>
        /// Optional wage type code, limited to 20 characters like the key.
        /// </summary>
        [Column("WAGETYPE")]
        [StringLength(20)]
        public string? WageType { get; set; }
    }
}
