using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcInspectionPlan;

/// <summary>
/// DTO for inspection plan data (BEAS_QSARTIKELHAUPT).
/// </summary>
public class QcInspectionPlanDto
{
    /// <summary>
    /// ItemCode and CustomerId are required because together they identify the plan row in
    /// BEAS_QSARTIKELHAUPT.
    /// </summary>
    public required string ItemCode { get; set; }
    public required string CustomerId { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }

    /// <summary>
    /// The Range attribute rejects negative measurement intervals. A null value is not rejected and
    /// passes validation.
    /// </summary>
    [Range(0, double.MaxValue)]
    public decimal? MeasurementEveryPcs { get; set; }
    /// <summary>
    /// double.MaxValue is an upper bound only in name, so any non-negative value is accepted,
    /// including zero.
    /// </summary>
    [Range(0, double.MaxValue)]
    public decimal? MeasurementEveryMin { get; set; }
    /// <summary>
    /// The DTO carries no StringLength limits, so text that is longer than the entity columns allow
    /// is only stopped when the entity is validated or saved.
    /// </summary>
    public string? Info { get; set; }
    public string? PrintFlag { get; set; }
    public string? Image1 { get; set; }
    public string? Image2 { get; set; }
    public string? Image3 { get; set; }
    public string? TypeName { get; set; }
    public string? TypeValues { get; set; }
    public string? TypeSql { get; set; }
    public string? TypeScript { get; set; }
    public string? Script { get; set; }
    public int? PerSerialNumber { get; set; }
    public int? ColorId { get; set; }
    public string? Bitmap { get; set; }
    public int? RecordingType { get; set; }
    public string? GroupId { get; set; }
    /// <summary>
    /// GroupBitmap and GroupColorId have no column in QcInspectionPlanDB, so they must be filled in
    /// separately and are lost if the DTO is mapped straight onto the entity.
    /// </summary>
    public string? GroupBitmap { get; set; }
    public int? GroupColorId { get; set; }
    /// <summary>
    /// QcPlan1, QcPlan2 and Reference likewise have no counterpart in the entity, so any mapping
    /// back to the table has to ignore or handle them.
    /// </summary>
    public string? QcPlan1 { get; set; }
    public string? QcPlan2 { get; set; }
    /// <summary>
    /// Reference is a non-nullable bool, so when it is not set it reads as false, not as unknown.
    /// </summary>
    public bool Reference { get; set; }
    public string? QcPlanVersion { get; set; }
    public int? QcReleased { get; set; }
    public int? QcReleasedFromUser { get; set; }
    public string? QcReleasedFromUserName { get; set; }
    public DateTime? QcReleasedDate { get; set; }
    public int? MeasuringRelease { get; set; }
    public int? MeasuringESignature { get; set; }
    public int? MeasuringEvaluationMandatory { get; set; }
    public int? ReleaseBatchnumStatus { get; set; }
    public int? OrderRelease { get; set; }
    public int? OrderESignature { get; set; }
    public int? OrderEvaluationMandatory { get; set; }
    public int? CloseOrderAutomatic { get; set; }
    public int? TransferMandatory { get; set; }
    public int? TransferOnlyReleased { get; set; }
    public int? TransferOnAllWhs { get; set; }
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
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// DTO for usages of inspection plan in routings (OITT).
/// </summary>
public class QcInspectionPlanItemRoutingUsageDto
{
    /// <summary>
    /// Item code.
    /// </summary>
    public required string ItemCode { get; set; }

    /// <summary>
    /// Position ID.
    /// </summary>
    public int PositionId { get; set; }

    /// <summary>
    /// Position text.
    /// </summary>
    public string? PositionText { get; set; }

    /// <summary>
    /// Operation number.
    /// </summary>
    public string? Operation { get; set; }

    /// <summary>
    /// Operation description.
    /// </summary>
    public string? OperationDescription { get; set; }

    /// <summary>
    /// Resource code.
    /// </summary>
    public string? Resource { get; set; }
}


/// <summary>
/// DTO for usages of inspection plan in active work orders (Order).
/// </summary>
public class QcInspectionPlanWorkOrderOperationUsageDto
{
    /// <summary>
    /// Absolute work order number.
    /// </summary>
    public int DocEntry { get; set; }

    /// <summary>
    /// Line number (operation number).
    /// </summary>
    public int LineNumber { get; set; }

    /// <summary>
    /// Position ID from QC inspection plan.
    /// </summary>
    public int PosId { get; set; }

    /// <summary>
    /// Position Key.
    /// </summary>
    public string? PositionText { get; set; }

    /// <summary>
    /// Description of the operation or work order.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Resource code.
    /// </summary>
    public string? Resource { get; set; }

    /// <summary>
    /// Indicates if the work order is closed.
    /// </summary>
    public bool Closed { get; set; }
}


/// <summary>
/// DTO for usages of inspection plan in open QC orders (BEAS_QSAENDEPROT).
/// </summary>
public class QcInspectionPlanOpenQcOrderUsageDto
{
    /// <summary>
    /// Charge/Lot ID.
    /// </summary>
    public required string ChargeId { get; set; }

    /// <summary>
    /// Document number (sequential ID).
    /// </summary>
    public int DocumentNumber { get; set; }

    /// <summary>
    /// Absolute work order number (ATEXTFELD2).
    /// </summary>
    public int? DocEntry { get; set; }

    /// <summary>
    /// Item code.
    /// </summary>
    public string? ItemCode { get; set; }

    /// <summary>
    /// Item description.
    /// </summary>
    public string? Description { get; set; }
}

/// <summary>
/// DTO for usages of inspection plan in parallel plans (BEAS_QSARTIKELSUB).
/// </summary>
public class QcInspectionPlanParallelPlanUsageDto
{
    /// <summary>
    /// Parent item code.
    /// </summary>
    public required string ItemCode { get; set; }

    /// <summary>
    /// Parent customer ID.
    /// </summary>
    public required string CustomerId { get; set; }

    /// <summary>
    /// Description of the child plan.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Card code (customer).
    /// </summary>
    public string? CardCode { get; set; }

    /// <summary>
    /// Rule ID.
    /// </summary>
    public string? RuleId { get; set; }

    /// <summary>
    /// Validity start date.
    /// </summary>
    public DateTime? FromDate { get; set; }

    /// <summary>
    /// Validity end date.
    /// </summary>
    public DateTime? ToDate { get; set; }
}
