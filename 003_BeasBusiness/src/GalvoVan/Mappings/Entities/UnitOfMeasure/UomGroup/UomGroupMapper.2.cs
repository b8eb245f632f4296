/*
 * Expression tree that projects a unit-of-measure group row into its DTO.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
using BeasBusiness.Others.Utils;
using BeasBusiness.Others.Utils.Sap;

namespace BeasBusiness.Mappings.Entities.UnitOfMeasure.UomGroup;

internal static class UomGroupMapper
{
    /// <summary>
    /// Each field is copied by name with no conversion or null handling, including
    /// DefinitionsLines.
    /// </summary>
    public static readonly Expression<Func<UomGroupDB, UomGroupDto>> FromDbToDto = x =>
        new UomGroupDto {
            AbsEntry = x.AbsEntry,
            BaseUoM = x.BaseUoM,
            Code = x.Code,
            Name = x.Name,
            DefinitionsLines = x.DefinitionsLines
        };
}
