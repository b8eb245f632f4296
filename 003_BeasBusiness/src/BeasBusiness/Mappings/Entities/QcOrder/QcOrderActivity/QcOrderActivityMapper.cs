/*
 * Builds a QcOrderActivityDto from an activity row plus a type name and card name passed in
 * separately, held as an expression tree so a query provider can translate it or callers can
 * compile it.
 */
using BeasBusiness.Models.QcOrder.QcOrderActivity;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.QcOrder.QcOrderActivity
{
    internal static class QcOrderActivityMapper
    {
        /// <summary>
        /// Closed is true only when the stored flag equals "Y" exactly; any other value, including
        /// null or "y", gives false.
        /// </summary>
        public static readonly Expression<Func<Models.Activity.ActivityDB, string, string, QcOrderActivityDto>> FromDbToDto =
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
