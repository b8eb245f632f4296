using System;
using System.Linq.Expressions;
using GalvoVan.Models.UnitOfMeasure;
using GalvoVan.Others.Utils;
using GalvoVan.Others.Utils.Sap;

namespace GalvoVan.Mappings.Entities.UnitOfMeasure;

/// <summary>
/// Expression trees so the projection can be translated into SQL by the query provider.
/// </summary>
internal static class UnitOfMeasureMapper
{
    public static readonly Expression<Func<UnitOfMeasureSapDB, UnitOfMeasureDto>> FromDbToDto = x =>
        new UnitOfMeasureDto {
            AbsEntry = x.AbsEntry ?? 0,
            Code = x.UoMCode,
            Name = x.UoMName,
            SapTable = x.UoMType,
        };
}
