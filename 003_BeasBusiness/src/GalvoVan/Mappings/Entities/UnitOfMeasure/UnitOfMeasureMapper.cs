/*
 * Expression tree that turns an SAP unit-of-measure row into its DTO.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Others.Utils;
using BeasBusiness.Others.Utils.Sap;

namespace BeasBusiness.Mappings.Entities.UnitOfMeasure;

internal static class UnitOfMeasureMapper
{
    /// <summary>
    /// A null AbsEntry becomes 0, and UoMType is copied into SapTable.
    /// </summary>
    public static readonly Expression<Func<UnitOfMeasureSapDB, UnitOfMeasureDto>> FromDbToDto = x =>
        new UnitOfMeasureDto {
            AbsEntry = x.AbsEntry ?? 0,
            Code = x.UoMCode,
            Name = x.UoMName,
            SapTable = x.UoMType,
        };
}
