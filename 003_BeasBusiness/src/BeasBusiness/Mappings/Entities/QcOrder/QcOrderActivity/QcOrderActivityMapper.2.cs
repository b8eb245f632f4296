/*
 * Defines, as an expression tree, how an activity row becomes a QcOrderActivityDto, so it can
 * serve as a query projection or be compiled. The type name and card name come from the caller
 * rather than the row.
 */
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.QcOrder.QcOrderActivity
{
    using Models.Activity;
    using Models.QcOrder.QcOrderActivity;
    internal static class QcOrderActivityMapper
    {
        /// <summary>
        /// Only an exact "Y" in Closed maps to true. "N", null, lowercase "y" or any other value
        /// all give false.
        /// </summary>
        public static readonly Expression<Func<ActivityDB, string, string, QcOrderActivityDto>> FromDbToDto =
            (db, typeName, cardName) => new QcOrderActivityDto
            {
                ClgCode = db.ClgCode,
                Action = db.Action,
                TypeName = typeName,
                CardCode = db.CardCode,
                CardName = cardName,
                ContactDate = db.ContactDate,
                ContactTime = db.ContactTime,
                Closed = db.Closed == "Y",
                Details = db.Details,
                Notes = db.Notes
            };
    }
}
