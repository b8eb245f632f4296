/*
 * Defines how a unit-of-measure group entity, along with its definition rows and warehouse rows,
 * is projected into DTOs. Because it is an expression tree rather than a delegate, a LINQ provider
 * such as EF Core can translate it into a query.
 */
using BeasBusiness.Models.UnitOfMeasure.UomGroup;

namespace BeasBusiness.Mappings.Entities.UnitOfMeasure.UomGroup;

internal static class UomGroupMapper
{
    /// <summary>
    /// UomEntry repeats UomId. UomName is null when a definition has no linked UoM.
    /// </summary>
    public static readonly System.Linq.Expressions.Expression<Func<UomGroupDB, UomGroupDto>> FromDbToDto = x =>
        new UomGroupDto
        {
            Id = x.Id,
            Name = x.Name,
            Remarks = x.Remarks,
            UoMGrpDefinitions = x.Definitions.Select(d => new UomGroupDefinitionDto
            {
                Id = d.Id,
                UomGroupId = d.UomGroupId,
                UomId = d.UomId,
                UomEntry = d.UomId,
                UomName = d.UoM != null ? d.UoM.Name : null,
                AlternateQuantity = d.AlternateQuantity,
                BaseQuantity = d.BaseQuantity,
                Weight = d.Weight
            }).ToList(),
            UomGroupWhs = x.UomGroupWhs.Select(w => new UomGroupWarehouseDto
            {
                WhsCode = w.WhsCode,
                AlternativeUom = w.AlternativeUom
            }).ToList()
        };
}
