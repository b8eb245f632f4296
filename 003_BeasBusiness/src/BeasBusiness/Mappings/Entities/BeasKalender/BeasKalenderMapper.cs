/*
 * Maps a calendar database record to its DTO, copying only the date identifier and the work
 * percentage.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BeasKalender;

namespace BeasBusiness.Mappings.Entities.BeasKalender;

internal static class BeasKalenderMapper
{
    /// <summary>
    /// Kept as an expression tree rather than a delegate, so it can be handed to an IQueryable
    /// Select for translation, or compiled for in-memory use.
    /// </summary>
    public static readonly Expression<Func<BeasKalenderDB, BeasKalenderDto>> FromDbToDto =
        db => new BeasKalenderDto
        {
            DateId = db.DateId,
            WorkPercentage = db.WorkPercentage,
        };
}
