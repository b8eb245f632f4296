/*
 * Defines an expression-tree projection from cost carrier rows to DTOs, copying the code and
 * description unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.CostCarrier;

namespace BeasBusiness.Mappings.Entities.CostCarrier
{
    internal static class CostCarrierMapper
    {
        public static readonly Expression<Func<CostCarrierDB, CostCarrierDto>> FromDbToDto = db =>
            new CostCarrierDto
            {
                Code = db.Code,
                Description = db.Description
            };
    }
}
