/*
 * Projects a stored currency row into its DTO as an expression tree.
 */
using BeasBusiness.Models.Item.Currency;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.Currency
{
    internal static class CurrencyMapper
    {
        /// <summary>
        /// A null or blank Name or IsoCode becomes null, so " EUR " gives "EUR" but "  " gives
        /// null; Locked is true only for "Y".
        /// </summary>
        public static readonly Expression<Func<CurrencyDB, CurrencyDto>> FromDbToDto = db => new CurrencyDto
        {
            Code = db.Code.Trim(),
            Name = string.IsNullOrWhiteSpace(db.Name) ? null : db.Name.Trim(),
            IsoCode = string.IsNullOrWhiteSpace(db.IsoCode) ? null : db.IsoCode.Trim(),
            Locked = db.Locked == "Y"
        };
    }
}
