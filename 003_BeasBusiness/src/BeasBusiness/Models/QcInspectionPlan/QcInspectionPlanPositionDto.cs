/*
 * Holds inspection-plan data: a public DTO for a plan position with measurement limits, flags,
 * user fields, a script and audit stamps. It also maps the sampling rows as an Entity Framework
 * entity over BEAS_QSSTICHPROBEN, with a public DTO of their own. A sampling row is keyed by item,
 * customer, charge and a FromQuantity value, and stores a one-character type, a sample size and
 * info text. The entity is auditable and refers its permission to "qc-inspection-plans".
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcInspectionPlan
{
    /// <summary>
    /// The position DTO has no mapping attributes. ItemCode and CustomerId must be set at
    /// construction, while PositionId is a plain int that defaults to 0.
    /// </summary>
    public class QcInspectionPlanPositionDto
    {
        public required string ItemCode { get; set; }
        public required string CustomerId { get; set; }
        public int PositionId { get; set; }
        public string? PositionText { get; set; }
        public int? SortId { get; set; }
        public string? QualityStandardId { get; set; }
        public string? Description { get; set; }
        public string? Type { get; set; }
        /// <summary>
        /// TargetValue, MinValue and MaxValue are independent nullable decimals. The class enforces
        /// no order between them, so MinValue 5 with MaxValue 3 is accepted.
        /// </summary>
        public decimal? TargetValue { get; set; }
        public string? UnitOfMeasure { get; set; }
        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }
        public string? Relevant { get; set; }
        public string? PrintFlag { get; set; }
        public string? ToolId { get; set; }
        public string? GroupId { get; set; }
        public string? Bitmap { get; set; }
        public int? ColorId { get; set; }
        /// <summary>
        /// Flags such as ManualRelease and ReleaseAutomatic are nullable ints rather than bools, so
        /// null, 0 and 1 are three distinct values here.
        /// </summary>
        public int? ManualRelease { get; set; }
        public int? ReleaseAutomatic { get; set; }
        public string? QcPickList { get; set; }
        public string? Condition { get; set; }
        public string? RuleId { get; set; }
        public string? CardCode { get; set; }
        public int? OnlyAllPoReceipt { get; set; }
        public int? OnlyAllMeasuredPosition { get; set; }
        public int? AllwaysAfterError { get; set; }
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }
        public string? UDF5 { get; set; }
        public string? UDF6 { get; set; }
        public string? UDF7 { get; set; }
        public string? UDF8 { get; set; }
        public string? UDF9 { get; set; }
        public string? UDF10 { get; set; }
        public string? UDF11 { get; set; }
        public string? UDF12 { get; set; }
        public string? UDF13 { get; set; }
        public string? UDF14 { get; set; }
        public string? UDF15 { get; set; }
        public string? Script { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }

    /// <summary>
    /// With a four-part key, several rows can share an item and customer and differ only by charge
    /// or FromQuantity. Key order comes from the PrimaryKey attribute and matches the Column Order
    /// values 0 to 3.
    /// </summary>
    [Table("BEAS_QSSTICHPROBEN")]
    [PrimaryKey(nameof(ItemCode), nameof(CustomerId), nameof(ChargeId), nameof(FromQuantity))]
    [Auditable("QcInspectionPlanSampling", Category = "QualityControl")]
    [NoPermissionResource("Covered by 'qc-inspection-plans'")]
    internal class QcInspectionPlanSamplingDB
    {
        /// <summary>
        /// Key and StringLength are written fully qualified because the file imports only the
        /// Schema namespace of DataAnnotations.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [Column("ItemCode", Order = 0)]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public required string ItemCode { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [Column("KND_ID", Order = 1)]
        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public required string CustomerId { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [Column("CHARGE_ID", Order = 2)]
        [System.ComponentModel.DataAnnotations.StringLength(40)]
        public required string ChargeId { get; set; }

        /// <summary>
        /// Precision(19, 0) stores no fractional digits, so key values are whole numbers. The
        /// required modifier forces callers to set this value, even though a decimal cannot be
        /// null.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [Column("MENGE", Order = 3)]
        [Precision(19, 0)]
        public required decimal FromQuantity { get; set; }

        [Column("TYP")]
        [System.ComponentModel.DataAnnotations.StringLength(1)]
        public string? Type { get; set; }

        /// <summary>
        /// Precision(19, 6) allows fractional sizes here, unlike the whole-number FromQuantity key.
        /// </summary>
        [Column("MESSUNG_ALLE_STK")]
        [Precision(19, 6)]
        public decimal? SampleSize { get; set; }

        [Column("INFO")]
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string? Info { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [System.ComponentModel.DataAnnotations.StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [System.ComponentModel.DataAnnotations.StringLength(25)]
        public string? ModifiedUser { get; set; }
    }

    /// <summary>
    /// This DTO has no ChargeId, so two rows that differ only in ChargeId produce DTOs with
    /// identical key fields.
    /// </summary>
    public class QcInspectionPlanSamplingDto
    {
        public required string ItemCode { get; set; }
        public required string CustomerId { get; set; }
        public decimal FromQuantity { get; set; }
        public string? Type { get; set; }
        public decimal? SampleSize { get; set; }
        public string? Info { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
