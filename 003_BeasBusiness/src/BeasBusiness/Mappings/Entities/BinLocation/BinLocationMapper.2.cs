/*
 * Projects BinLocationDB rows into BinLocationDto as an expression tree, replacing null codes with
 * empty strings.
 */
using BeasBusiness.Models.BinLocation;

namespace BeasBusiness.Mappings.Entities.BinLocation
{
    internal static class BinLocationMapper
    {
        /// <summary>
        /// Disabled "Y" yields Active "N" and anything else yields "Y"; AbsEntry is cast to the
        /// DTO's nullable int.
        /// </summary>
        public static readonly System.Linq.Expressions.Expression<System.Func<BinLocationDB, BinLocationDto>> FromDbToDto = db => new BinLocationDto
        {
            WhsCode = db.WhsCode ?? string.Empty,
            BinCode = db.BinCode ?? string.Empty,
            Description = db.Description,
            Active = db.Disabled == "Y" ? "N" : "Y",
            AbsEntry = (int?)db.AbsEntry,
        };
    }
}
