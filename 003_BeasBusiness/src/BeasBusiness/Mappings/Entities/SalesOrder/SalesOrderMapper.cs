/*
 * Projects sales order rows into DTOs as an expression tree, so an IQueryable Select can translate
 * it instead of running a compiled delegate.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.SalesOrder;

namespace BeasBusiness.Mappings.Entities.SalesOrder
{
    internal static class SalesOrderMapper
    {
        /// <summary>
        /// A null DocNum becomes 0, so the DTO number is never null.
        /// </summary>
        public static readonly Expression<Func<SalesOrderDB, SalesOrderDto>> FromDbToDto = webRequest => new SalesOrderDto
        {
            DocEntry = webRequest.DocEntry,
            DocNum = webRequest.DocNum ?? 0,
            CardCode = webRequest.CardCode,
            CardName = webRequest.CardName,
            DocDate = webRequest.DocDate,
            DocDueDate = webRequest.DocDueDate,
            DocStatus = webRequest.DocStatus,
        };
    }
}
