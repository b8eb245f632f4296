/*
 * Projects a stored invoice row into its DTO as an expression tree, converting the reserve flag
 * text to a boolean.
 */
using BeasBusiness.Models.Invoice;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Invoice
{
    internal static class InvoiceMapper
    {
        /// <summary>
        /// ReserveInvoice is true only for "Y"; "N", null or any other text gives false.
        /// </summary>
        public static readonly Expression<Func<InvoiceDB, InvoiceDto>> FromDbToDto = db => new InvoiceDto
        {
            DocEntry = db.DocEntry,
            DocNum = db.DocNum,
            CardCode = db.CardCode,
            CardName = db.CardName,
            DocDate = db.DocDate,
            DocDueDate = db.DocDueDate,
            DocStatus = db.DocStatus,
            ReserveInvoice = db.ReserveInvoice == "Y" ? true : false
        };
    }
}
