/*
 * Maps a resource downtime row onto its DTO as an expression tree for use in a LINQ projection.
 * The resource code and the reason id are trimmed of surrounding whitespace. Every other column,
 * including personnel, base-document links, the four UDF values and the audit fields, passes
 * through unchanged.
 */
using BeasBusiness.Models.Resource.ResourceDowntime;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource.ResourceDowntime
{
    internal static class ResourceDowntimeMapper
    {
        /// <summary>
        /// ResourceCode is trimmed with no null check. ReasonId is null-checked before trimming, so
        /// a missing reason stays null in the DTO.
        /// </summary>
        public static readonly Expression<Func<ResourceDowntimeDB, ResourceDowntimeDto>> FromDbToDto = db => new ResourceDowntimeDto
        {
            ResourceCode = db.ResourceCode.Trim(),
            InternalNumber = db.InternalNumber,
            ResourceType = db.ResourceType,
            DateFrom = db.DateFrom,
            DateTo = db.DateTo,
            StatusId = db.StatusId,
            ReasonId = db.ReasonId != null ? db.ReasonId.Trim() : null,
            ReasonInfo = db.ReasonInfo,
            DontStopTimeCounter = db.DontStopTimeCounter,
            PersonnelId = db.PersonnelId,
            PersonnelName = db.PersonnelName,
            PersonnelEndId = db.PersonnelEndId,
            PersonnelEndName = db.PersonnelEndName,
            BaseType = db.BaseType,
            BaseDocumentNumber = db.BaseDocumentNumber,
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
