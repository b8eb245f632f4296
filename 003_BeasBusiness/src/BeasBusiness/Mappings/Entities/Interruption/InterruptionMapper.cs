/*
 * Projects a stored interruption row into its DTO as an expression tree, which a LINQ query can
 * use or which can be compiled into a delegate; every column is copied as is except the two
 * trimmed identifiers.
 */
using BeasBusiness.Models.Interruption;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Interruption
{
    internal static class InterruptionMapper
    {
        /// <summary>
        /// AplatzId is trimmed with no null check, so it must be non-null; ReasonId is null-checked
        /// first, so a null reason stays null while " R1 " becomes "R1".
        /// </summary>
        public static readonly Expression<Func<InterruptionDB, InterruptionDto>> FromDbToDto = db => new InterruptionDto
        {
            AplatzId = db.AplatzId.Trim(),
            IntNr = db.IntNr,
            ResourceType = db.ResourceType,
            DateFrom = db.DateFrom,
            DateTo = db.DateTo,
            StatusId = db.StatusId,
            ReasonId = db.ReasonId == null ? null : db.ReasonId.Trim(),
            ReasonInfo = db.ReasonInfo,
            DontStopTimeCounter = db.DontStopTimeCounter,
            PersonId = db.PersonId,
            PersonName = db.PersonName,
            PersonIdEnd = db.PersonIdEnd,
            PersonNameEnd = db.PersonNameEnd,
            BaseType = db.BaseType,
            BaseDocNum = db.BaseDocNum,
            BaseLine = db.BaseLine,
            BaseLine2 = db.BaseLine2,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }
}
