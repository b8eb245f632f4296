using System.Linq.Expressions;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcInspectionPlan;

namespace BeasBusiness.Mappings.Entities.QcInspectionPlan;

/// <summary>
/// Stored as an expression tree rather than a delegate so that Entity Framework Core (or LinqKit's
/// Invoke/Expand) can translate the whole projection into SQL. For that reason the body must stay
/// translatable: no local method calls, no statements, only member access, Trim, and conditional
/// expressions.
/// </summary>
internal static class QcInspectionPlanMapper
{
    /// <summary>
    /// Converts a database model for a QC inspection plan into a data transfer object (DTO) with mapped fields and
    /// resolved references.
    /// </summary>
    /// <param name="db">The source database model containing the QC inspection plan data to be mapped.</param>
    /// <param name="grp">The QC group entity used to resolve group-specific properties such as bitmap and color ID for the resulting DTO. May be
    /// null if group information is not available.</param>
    /// <param name="qcPlan1">The first QC plan identifier to be included in the resulting DTO.</param>
    /// <param name="qcPlan2">The second QC plan identifier to be included in the resulting DTO.</param>
    /// <param name="reference">A value indicating whether the resulting DTO represents a reference plan. Set to <see langword="true"/> if the
    /// plan is a reference; otherwise, <see langword="false"/>.</param>
    /// <returns>A <see cref="QcInspectionPlanDto"/> instance containing mapped values from the database model and referenced
    /// entities.</returns>
    public static readonly
        Expression<Func<QcInspectionPlanDB, QcGroupDB, string, string, bool, QcInspectionPlanDto>> FromDbToDto =
            (db, grp, qcPlan1, qcPlan2, reference) => new QcInspectionPlanDto
            {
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
                PerSerialNumber = db.PerSerialNumber,
                ColorId = db.ColorId,
                Bitmap = db.Bitmap,
                RecordingType = db.RecordingType,
                GroupId = db.GroupId,
                GroupBitmap = grp != null ? grp.Bitmap : null,
                GroupColorId = grp != null ? grp.ColorId : null,
                QcPlan1 = qcPlan1,
                QcPlan2 = qcPlan2,
                Reference = reference,
                QcPlanVersion = db.QcPlanVersion,
                QcReleased = db.QcReleased,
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
                CloseOrderAutomatic = db.CloseOrderAutomatic,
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
