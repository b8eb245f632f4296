/*
 * Projects BeasBinLocationDB rows into BinLocationDto as an expression tree, trimming the codes
 * and leaving AbsEntry null.
 */
using BeasBusiness.Models.BinLocation;

namespace BeasBusiness.Mappings.Entities.BinLocation
{
    internal static class BeasBinLocationMapper
    {
        /// <summary>
        /// DeleteFlag "Y" becomes Active "N"; any other value, including null, becomes "Y".
        /// </summary>
        public static readonly System.Linq.Expressions.Expression<System.Func<BeasBinLocationDB, BinLocationDto>> FromDbToDto = db => new BinLocationDto
        {
            WhsCode = db.WhsCode.Trim(),
            BinCode = db.BinCode.Trim(),
            Description = db.Info,
            Active = db.DeleteFlag == "Y" ? "N" : "Y",
            AbsEntry = null,
        };
    }
}
