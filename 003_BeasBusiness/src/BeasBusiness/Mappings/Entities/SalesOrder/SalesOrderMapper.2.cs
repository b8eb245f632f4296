using System.Linq.Expressions;
using BeasBusiness.Models.SalesOrder;

namespace BeasBusiness.Mappings.Entities.SalesOrder;

/// <summary>
/// Mapper for converting SalesOrderDB entities to SalesOrderDto for FetchAll and other query operations.
/// </summary>
internal static class SalesOrderMapper
{
    /// <summary>
    /// Expression that converts SalesOrderDB to SalesOrderDto.
    /// </summary>
    public static readonly Expression<Func<SalesOrderDB, SalesOrderDto>> FromDbToDto =
        db => new SalesOrderDto
        {
            DocEntry = db.DocEntry,
            DocNum = db.DocNum,
            CardCode = db.CardCode,
            CardName = db.CardName,
            DocDate = db.DocDate,
            DocDueDate = db.DocDueDate,
            DocStatus = db.DocStatus
        };
}
