/*
 * Projects a post-calculation run row into its DTO as an expression tree, so it can be used in
 * query projections or compiled for in-memory use.
 */
using BeasBusiness.Models.PostCalculation.PostCalculationRun;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.PostCalculation.PostCalculationRun
{
    internal static class PostCalculationRunMapper
    {
        /// <summary>
        /// Copies eight fields one to one with no conversion; a field added to the DTO must be
        /// added here too, or it keeps its default value.
        /// </summary>
        public static readonly Expression<Func<PostCalculationRunDB, PostCalculationRunDto>> FromDbToDto = db => new PostCalculationRunDto
        {
            CalcHeaderId = db.CalcHeaderId,
            CalcNrId = db.CalcNrId,
            CalcDate = db.CalcDate,
            Info = db.Info,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }
}
