/*
 * Defines an expression-tree projection from cost center rows to DTOs, copying the code and name
 * unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.CostCenter;

namespace BeasBusiness.Mappings.Entities.CostCenter
{
    internal static class CostCenterMapper
    {
        public static readonly Expression<Func<CostCenterDB, CostCenterDto>> FromDbToDto = db =>
            new CostCenterDto
            {
                Code = db.Code,
                Name = db.Name
            };
    }
}
