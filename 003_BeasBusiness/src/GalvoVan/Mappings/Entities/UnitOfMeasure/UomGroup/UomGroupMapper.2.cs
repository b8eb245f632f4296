using System;
using System.Linq.Expressions;
using GalvoVan.Models.UnitOfMeasure.UomGroup;
using GalvoVan.Others.Utils;
using GalvoVan.Others.Utils.Sap;

namespace GalvoVan.Mappings.Entities.UnitOfMeasure.UomGroup;

internal static class UomGroupMapper
{
    /// <summary>
    /// Projection expression kept translatable by the query provider; DefinitionsLines is passed
    /// through as is.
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
