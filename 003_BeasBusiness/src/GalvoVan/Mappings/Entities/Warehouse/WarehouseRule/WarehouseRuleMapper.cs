/*
 * Maps warehouse rule headers from the row to the transfer object through a query projection
 * expression. It also normalizes the transfer object into the domain form.
 */
using BeasBusiness.Models.Warehouse.WarehouseRule;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Warehouse.WarehouseRule;

internal static class WarehouseRuleMapper
{
    public static readonly Expression<Func<WarehouseRuleDB, WarehouseRuleDto>> FromDbToDto = db => new WarehouseRuleDto
    {
        Code = db.Code,
        Type = db.Type,
        Description = db.Description,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };

    public static WarehouseRuleDomain FromDtoToDomain(WarehouseRuleDto dto)
    {
        return new WarehouseRuleDomain
        {
            Code = (dto.Code ?? "").Trim(),
            Type = (dto.Type ?? "").Trim().ToUpperInvariant(),
            Description = string.IsNullOrWhiteSpace(dto.Description) ? null : dto.Description.Trim()
        };
    }
}
