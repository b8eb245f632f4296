/*
 * Holds an expression tree that projects a cost carrier row onto a transfer object with only its
 * code and description.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.CostCarrier;

namespace BeasBusiness.Mappings.Entities.CostCarrier;

internal static class CostCarrierMapper
{
    public static readonly Expression<Func<CostCarrierDB, CostCarrierDto>> FromDbToDto = db => new CostCarrierDto
    {
        Code = db.Code,
        Description = db.Description
    };
}
