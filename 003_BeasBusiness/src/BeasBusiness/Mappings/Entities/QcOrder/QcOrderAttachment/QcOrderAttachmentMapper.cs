/*
 * Copies a QC order attachment row into a QcOrderAttachmentDto field by field, kept as an
 * expression tree so it can serve as a query projection or be compiled into a delegate.
 */
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.QcOrder.QcOrderAttachment
{
    internal static class QcOrderAttachmentMapper
    {
        /// <summary>
        /// Each DTO property takes the row member of the same name, except Type, which is filled
        /// from the row's Typ; values are assigned as they stand, with no checks or conversions.
        /// </summary>
        public static readonly Expression<Func<QcOrderAttachmentDB, QcOrderAttachmentDto>> FromDbToDto =
            db => new QcOrderAttachmentDto
            {
                ChargeId = db.ChargeId,
                DocumentNumber = db.DocumentNumber,
                NodeId = db.NodeId,
                PositionId = db.PositionId,
                LineId = db.LineId,
                Type = db.Typ,
                CopyFile = db.CopyFile,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                Category = db.Category,
                Description = db.Description,
                FileName = db.FileName,
                QcPlanVersion = db.QcPlanVersion,
                UserDocument = db.UserDocument,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };
    }
}
