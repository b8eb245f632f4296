/*
 * Projects a quality-control order line record into its DTO, copying each field across unchanged
 * except three text codes, which are trimmed when present. The projection is held as an expression
 * tree, so it can be handed to a LINQ query provider's Select for translation, or compiled to run
 * on objects in memory.
 */
using BeasBusiness.Models.QcOrder.QcOrderLine;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.QcOrder.QcOrderLine
{
    /// <summary>
    /// Static and without state, so the single projection instance can be shared by every caller.
    /// </summary>
    internal static class QcOrderLineMapper
    {
        /// <summary>
        /// Type, BlockReasonId and ValuationId are trimmed, so a value such as "A  " reaches the
        /// DTO as "A", while null stays null. The explicit null check is used because the
        /// null-conditional operator cannot appear in an expression tree. Any field added to the
        /// DTO needs its own assignment here, or it stays at its default.
        /// </summary>
        public static readonly Expression<Func<QcOrderLineDB, QcOrderLineDto>> FromDbToDto = db => new QcOrderLineDto
        {
            ChargeId = db.ChargeId,
            DocumentNumber = db.DocumentNumber,
            NodeId = db.NodeId,
            PositionId = db.PositionId,
            DocEntry = db.DocEntry,
            PositionText = db.PositionText,
            SortId = db.SortId,
            QualityStandardId = db.QualityStandardId,
            Description = db.Description,
            ProductionDocEntry = db.ProductionDocEntry,
            ProductionPositionId = db.ProductionPositionId,
            ProductionPosId = db.ProductionPosId,
            ProductionMeasurement = db.ProductionMeasurement,
            MinValue = db.MinValue,
            MaxValue = db.MaxValue,
            TargetValue = db.TargetValue,
            QcPickList = db.QcPickList,
            UnitOfMeasure = db.UnitOfMeasure,
            MeasuredValue = db.MeasuredValue,
            MeasuredValueText = db.MeasuredValueText,
            ManualRelease = db.ManualRelease,
            Bitmap = db.Bitmap,
            ColorId = db.ColorId,
            Ok = db.Ok,
            Type = db.Type != null ? db.Type.Trim() : null,
            ToolId = db.ToolId,
            Relevant = db.Relevant,
            PrintFlag = db.PrintFlag,
            GroupId = db.GroupId,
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
            Image1 = db.Image1,
            Image2 = db.Image2,
            Image3 = db.Image3,
            BlockReason = db.BlockReason,
            BlockReasonId = db.BlockReasonId != null ? db.BlockReasonId.Trim() : null,
            ValuationId = db.ValuationId != null ? db.ValuationId.Trim() : null,
            ValuationText = db.ValuationText,
            MeasurementPersonId = db.MeasurementPersonId,
            MeasurementPersonName = db.MeasurementPersonName,
            MeasurementStationId = db.MeasurementStationId,
            MeasurementDate = db.MeasurementDate,
            ReleaseAutomatic = db.ReleaseAutomatic,
            Release = db.Release,
            ReleasePersonId = db.ReleasePersonId,
            ReleasePersonName = db.ReleasePersonName,
            ReleaseStationId = db.ReleaseStationId,
            ReleaseDate = db.ReleaseDate
        };
    }
}
