/*
 * Holds an expression tree that projects a branch record onto a transfer object holding only its
 * identifier and name.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BusinessPlace;

namespace BeasBusiness.Mappings.Entities.BusinessPlace;

internal static class BusinessPlaceMapper
{
    public static readonly Expression<Func<BusinessPlaceDB, BusinessPlaceDto>> FromDbToDto = db => new BusinessPlaceDto
    {
        BranchId = db.BranchId,
        BranchName = db.BranchName
    };
}
