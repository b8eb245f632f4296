/*
 * Maps a warehouse rule row to its DTO by copying Code, Type and Description unchanged, with no
 * trimming or null replacement.
 */
using BeasBusiness.Models.Warehouse.WarehouseRule;
using System;

namespace BeasBusiness.Mappings.Entities.Warehouse.WarehouseRule
{
    internal static class WarehouseRuleMapper
    {
        public static readonly System.Linq.Expressions.Expression<Func<WarehouseRuleDB, WarehouseRuleDto>> FromDbToDto =
        db => new WarehouseRuleDto
        {
            Code = db.Code,
            Type = db.Type,
            Description = db.Description
        };
    }
}
