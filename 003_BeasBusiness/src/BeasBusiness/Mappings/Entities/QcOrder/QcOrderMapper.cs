/*
 * Projects a quality-control order database row, together with fifteen values computed or joined
 * elsewhere, into a QcOrderDto. The mapping is held as an expression tree rather than a compiled
 * delegate, so a LINQ query provider can read it inside a projection, while in-memory callers must
 * Compile it first. Most columns are copied unchanged. A few string keys are trimmed, the closed
 * flag gets a default, batch status codes become words, and the sample counts and attachment count
 * are filled in.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;

namespace BeasBusiness.Mappings.Entities.QcOrder
{
    /// <summary>
    /// Holds only this one shared projection. Any QcOrderDto property left out of the initializer
    /// below stays at its default value, and a value that doesn't come from the row itself must be
    /// added as a new lambda parameter.
    /// </summary>
    internal static class QcOrderMapper
    {
        /// <summary>
        /// Arguments bind by position, and nine parameters are strings, so swapping two of them
        /// still compiles but fills the wrong fields. Trims use explicit null checks because the ?.
        /// operator is not allowed in expression trees. For batchStatus, "0" gives released and
        /// unblocked, "1" gives notAccessible and blocked, and "2" gives locked and blocked. Any
        /// other value, null included, gives a null status and IsBatchBlocked false. ClosedFlag "Y
        /// " becomes "Y", while null or "   " becomes "N". ItemBatchManaged is true only for
        /// exactly "Y", and a null planInput becomes 0.
        /// </summary>
        public static readonly Expression<Func<QcOrderDB, int, int, int, int?, string, string, string, int?, int?, string, string, string, string, string, string, QcOrderDto>> FromDbToDto =
            (db, sampleOpen, sampleOk, sampleError, parentDocumentNumber, parentNodeId, batchStatus, cardName, planInput, planOrderRelease, itemMatchCode, itemRawMaterial, itemMaterialGroup, planGroupId, workOrderReference, itemManageBatchNumbers) => new QcOrderDto
            {
                ChargeId = db.ChargeId,
                DocumentNumber = db.DocumentNumber,
                NodeId = db.NodeId,
                DocEntry = db.DocEntry,
                ParentChargeId = db.ParentChargeId,
                ParentDocumentNumber = parentDocumentNumber,
                ParentNodeId = parentNodeId,
                ItemCode = db.ItemCode,
                Version = db.Version,
                DrawingNumber = db.DrawingNumber,
                Type = db.Type,
                InspectionOrder = db.InspectionOrder,
                QcItemNumber = db.QcItemNumber,
                RuleId = db.RuleId == null ? null : db.RuleId.Trim(),
                BatchNumber = db.BatchNumber == null ? null : db.BatchNumber.Trim(),
                OriginalWarehouse = db.OriginalWarehouse,
                CardCode = db.CardCode,
                CardName = cardName,
                PlanInput = planInput ?? 0,
                PlanOrderRelease = planOrderRelease,
                Project = db.Project,
                ProjectUid = db.ProjectUid,
                BaseType = db.BaseType == null ? null : db.BaseType.Trim(),
                BaseDocEntry = db.BaseDocEntry,
                BaseOrder = db.BaseOrder,
                BaseLineNumber = db.BaseLineNumber,
                BaseLineNumber2 = db.BaseLineNumber2,
                BaseBaseType = db.BaseBaseType,
                ProductionDocEntry = db.ProductionDocEntry,
                ProductionPositionId = db.ProductionPositionId,
                ProductionPosId = db.ProductionPosId,
                ProductionMeasurement = db.ProductionMeasurement,
                ProducedDate = db.ProducedDate,
                Description = db.Description,
                Quantity = db.Quantity,
                UnitOfMeasure = db.UnitOfMeasure,
                Info = db.Info,
                Image1 = db.Image1,
                Image2 = db.Image2,
                Image3 = db.Image3,
                CorrectionFactor = db.CorrectionFactor,
                Status = db.Status,
                StatusInfo = db.StatusInfo,
                Release = db.Release,
                ReleasePersonId = db.ReleasePersonId,
                ReleasePersonName = db.ReleasePersonName,
                ReleaseStationId = db.ReleaseStationId,
                ReleaseDate = db.ReleaseDate,
                PrintFlag = db.PrintFlag,
                InternalKey = db.InternalKey,
                PersonId = db.PersonId,
                Valuation = db.Valuation == null ? null : db.Valuation.Trim(),
                ValuationInfo = db.ValuationInfo,
                BlockReasonId = db.BlockReasonId == null ? null : db.BlockReasonId.Trim(),
                BlockReason = db.BlockReason,
                TypeValue = db.TypeValue,
                ClosedFlag = db.ClosedFlag == null || db.ClosedFlag.TrimEnd() == "" ? "N" : db.ClosedFlag.TrimEnd(),
                CloseOrderPersonName = db.CloseOrderPersonName,
                CloseOrderDate = db.CloseOrderDate,
                Station = db.Station,
                QcInfo = db.QcInfo,
                MaterialTransfer = db.MaterialTransfer,
                VersionInfo = db.VersionInfo,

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
                BeasVersion = db.BeasVersion,

                BranchId = db.BranchId,
                BranchName = db.BranchName,

                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser,

                IsBatchBlocked = batchStatus == "1" || batchStatus == "2",
                BatchStatus = batchStatus == "0" ? "released" : (batchStatus == "1" ? "notAccessible" : (batchStatus == "2" ? "locked" : null)),

                ItemMatchCode = itemMatchCode == null ? null : itemMatchCode.Trim(),
                ItemRawMaterial = itemRawMaterial == null ? null : itemRawMaterial.Trim(),
                ItemMaterialGroup = itemMaterialGroup == null ? null : itemMaterialGroup.Trim(),
                PlanGroupId = planGroupId == null ? null : planGroupId.Trim(),
                WorkOrderReference = workOrderReference == null ? null : workOrderReference.Trim(),
                ItemBatchManaged = itemManageBatchNumbers == "Y",

                SampleOpen = sampleOpen,
                SampleOk = sampleOk,
                SampleError = sampleError,

                AttachmentCount = db.Attachments.Count(),
            };
    }
}
