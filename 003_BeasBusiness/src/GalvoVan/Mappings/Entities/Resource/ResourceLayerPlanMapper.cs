/*
 * Holds a query-translatable projection from a layer plan database row to its DTO, trimming the
 * code and copying the description unchanged.
 */
using BeasBusiness.Models.Resource.LayerPlan;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource
{
    internal static class ResourceLayerPlanMapper
    {
        public static readonly Expression<Func<ResourceLayerPlanDB, ResourceLayerPlanDto>> FromDbToDto = db => new ResourceLayerPlanDto
        {
            Code = db.LayerPlan.Trim(),
            Description = db.Description
        };
    }
}
