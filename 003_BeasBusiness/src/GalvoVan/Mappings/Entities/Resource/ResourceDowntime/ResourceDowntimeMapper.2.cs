/*
 * Projects a resource downtime row onto its DTO, copying nearly every field unchanged and
 * normalising only the resource code and the reason identifier.
 */
using BeasBusiness.Models.Resource.ResourceDowntime;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource.ResourceDowntime;

internal static class ResourceDowntimeMapper
{
    /// <summary>
    /// Written as an expression so it can be used in an IQueryable Select. The resource code is
    /// trimmed directly, while the reason identifier is checked for blanks first.
    /// </summary>
    public static readonly Expression<Func<ResourceDowntimeDB, ResourceDowntimeDto>> FromDbToDto =
        db => new ResourceDowntimeDto
        {
            ResourceCode = db.ResourceCode.Trim(),
            InternalNumber = db.InternalNumber,
            ResourceType = db.ResourceType,
            DateFrom = db.DateFrom,
            DateTo = db.DateTo,
            StatusId = db.StatusId,

            ReasonId = string.IsNullOrWhiteSpace(db.ReasonId) ? null : db.ReasonId.Trim(),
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
