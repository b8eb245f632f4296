/*
 * Holds an expression tree that projects a cost center row onto a transfer object with only its
 * code and name.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.CostCenter;

namespace BeasBusiness.Mappings.Entities.CostCenter;

internal static class CostCenterMapper
{
    public static readonly Expression<Func<CostCenterDB, CostCenterDto>> FromDbToDto = db => new CostCenterDto
    {
        Code = db.Code,
        Name = db.Name
    };
}
