/*
 * Builds a plan DTO from a plan row, an optional group row and three values the caller supplies.
 * It is kept as an expression tree, so a LINQ provider can turn it into a query projection, or the
 * caller can compile it to run in memory.
 */
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcInspectionPlan;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.QcInspectionPlan;

/// <summary>
/// Holds no state; its only member is a shared, read-only projection.
/// </summary>
internal static class QcInspectionPlanMapper
{
    /// <summary>
    /// The group is tested with explicit null checks because C# does not allow the null-propagating
    /// operator inside expression trees. A missing group gives GroupExists false and null
    /// GroupBitmap and GroupColorId. PerSerialNumber, RecordingType and QcReleased turn null into
    /// 0. CloseOrderAutomatic maps 3 to 2 and passes any other value through, so 3 becomes 2 and 1
    /// stays 1. ItemCode and CustomerId are trimmed. QcPlan1, QcPlan2 and Reference come from the
    /// parameters, not from the plan row.
    /// </summary>
    public static readonly Expression<Func<QcInspectionPlanDB, QcGroupDB, string, string, bool, QcInspectionPlanDto>> FromDbToDto =
        (db, grp, qcPlan1, qcPlan2, reference) => new QcInspectionPlanDto {
            ItemCode = db.ItemCode.Trim(),
            CustomerId = db.CustomerId.Trim(),
            ValidFrom = db.ValidFrom,
            ValidTo = db.ValidTo,
            MeasurementEveryPcs = db.MeasurementEveryPcs,
            MeasurementEveryMin = db.MeasurementEveryMin,
            Info = db.Info,
            PrintFlag = db.PrintFlag,
            Image1 = db.Image1,
            Image2 = db.Image2,
            Image3 = db.Image3,
            TypeName = db.TypeName,
            TypeValues = db.TypeValues,
            TypeSql = db.TypeSql,
            TypeScript = db.TypeScript,
            Script = db.Script,
            PerSerialNumber = db.PerSerialNumber ?? 0,
            ColorId = db.ColorId,
            Bitmap = db.Bitmap,
            RecordingType = db.RecordingType ?? 0,
            GroupId = db.GroupId,
            GroupBitmap = grp != null ? grp.Bitmap : null,
            GroupColorId = grp != null ? grp.ColorId : null,
            GroupExists = grp != null,
            QcPlan1 = qcPlan1,
            QcPlan2 = qcPlan2,
            Reference = reference,
            QcPlanVersion = db.QcPlanVersion,
            QcReleased = db.QcReleased ?? 0,
            QcReleasedFromUser = db.QcReleasedFromUser,
            QcReleasedFromUserName = db.QcReleasedFromUserName,
            QcReleasedDate = db.QcReleasedDate,
            MeasuringRelease = db.MeasuringRelease,
            MeasuringESignature = db.MeasuringESignature,
            MeasuringEvaluationMandatory = db.MeasuringEvaluationMandatory,
            ReleaseBatchnumStatus = db.ReleaseBatchnumStatus,
            OrderRelease = db.OrderRelease,
            OrderESignature = db.OrderESignature,
            OrderEvaluationMandatory = db.OrderEvaluationMandatory,
            CloseOrderAutomatic = db.CloseOrderAutomatic == 3 ? 2 : db.CloseOrderAutomatic,
            TransferMandatory = db.TransferMandatory,
            TransferOnlyReleased = db.TransferOnlyReleased,
            TransferOnAllWhs = db.TransferOnAllWhs,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            UDF5 = db.UDF5,
            UDF6 = db.UDF6,
            UDF7 = db.UDF7,
            UDF8 = db.UDF8,
            UDF9 = db.UDF9,
            UDF10 = db.UDF10,
            UDF11 = db.UDF11,
            UDF12 = db.UDF12,
            UDF13 = db.UDF13,
            UDF14 = db.UDF14,
            UDF15 = db.UDF15,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
}
