/*
 * Projects BusinessPlaceDB rows to BusinessPlaceDto, keeping only the branch id and name.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.BusinessPlace;

namespace BeasBusiness.Mappings.Entities.BusinessPlace
{
    internal static class BusinessPlaceMapper
    {
        /// <summary>
        /// Being an expression tree, it can be passed to IQueryable.Select for query translation.
        /// Using it on objects in memory needs Compile().
        /// </summary>
        public static readonly Expression<Func<BusinessPlaceDB, BusinessPlaceDto>> FromDbToDto =
            db => new BusinessPlaceDto
            {
                BranchId = db.BranchId,
                BranchName = db.BranchName,
            };
    }
}
