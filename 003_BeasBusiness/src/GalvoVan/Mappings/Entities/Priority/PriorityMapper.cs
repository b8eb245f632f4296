/*
 * Converts priority records between the database row, the DTO and the domain object. FromDbToDto
 * reads rows, FromDtoToDomain builds the domain object with the id passed in separately, and
 * ApplyDomainToDb writes the editable fields back onto an existing row. The ImmediateOrder flag is
 * stored as "J" or "N" in the row and as a bool everywhere else.
 */
using BeasBusiness.Models.Priority;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Priority
{
    internal static class PriorityMapper
    {
        /// <summary>
        /// Kept as an expression tree rather than a delegate so it can go to IQueryable.Select. The
        /// padded id is trimmed, and only "J" counts as an immediate order, so "N", null or any
        /// other value gives false.
        /// </summary>
        public static readonly Expression<Func<PriorityDB, PriorityDto>> FromDbToDto =
            db => new PriorityDto
            {
                PriorityId = db.PriorityId.Trim(),
                Description = db.Description,
                CapacityUtilizationPercent = db.CapacityUtilizationPercent,
                TransitionTimePercent = db.TransitionTimePercent,
                PoolFactor = db.PoolFactor,
                ImmediateOrder = db.ImmediateOrder == "J",
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };

        /// <summary>
        /// The priorityId argument is used and any id carried in the dto is ignored, so the caller
        /// decides which record this describes.
        /// </summary>
        public static PriorityDomain FromDtoToDomain(PriorityDto dto, string priorityId) => new PriorityDomain
        {
            PriorityId = priorityId,
            Description = dto.Description,
            CapacityUtilizationPercent = dto.CapacityUtilizationPercent,
            TransitionTimePercent = dto.TransitionTimePercent,
            PoolFactor = dto.PoolFactor,
            ImmediateOrder = dto.ImmediateOrder
        };

        /// <summary>
        /// Copies only the editable fields onto a row the caller already holds; the id and the
        /// created and modified audit fields stay as they were.
        /// </summary>
        public static void ApplyDomainToDb(PriorityDomain domain, PriorityDB db)
        {
            db.Description = domain.Description;
            db.CapacityUtilizationPercent = domain.CapacityUtilizationPercent;
            db.TransitionTimePercent = domain.TransitionTimePercent;
            db.PoolFactor = domain.PoolFactor;
            // Writes back the same "J"/"N" convention that FromDbToDto reads, so a true or false
            // flag survives a round trip.
            db.ImmediateOrder = domain.ImmediateOrder ? "J" : "N";
        }
    }
}
