/*
 * Describes, as an expression tree, how an attachment row becomes a QcOrderAttachmentDto, copying
 * every listed column straight across with no conversion or filtering. Being an expression, it can
 * serve as a query projection or be compiled into a delegate.
 */
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.QcOrder.QcOrderAttachment
{
    using Models.QcOrder.QcOrderAttachment;
    internal static class QcOrderAttachmentMapper
    {
        /// <summary>
        /// The row's Typ feeds the DTO's Type, and every other property keeps its name. The
        /// expression has no null checks or defaults, so each DTO value is exactly what the row
        /// holds.
        /// </summary>
        public static readonly Expression<Func<QcOrderAttachmentDB, QcOrderAttachmentDto>> FromDbToDto = db =>
            new QcOrderAttachmentDto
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
