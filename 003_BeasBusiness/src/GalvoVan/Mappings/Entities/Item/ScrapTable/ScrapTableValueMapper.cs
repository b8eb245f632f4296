/*
 * Maps one scrap-table value row to its DTO as an expression tree for query projection; only
 * ScrapTableCode is trimmed.
 */
using BeasBusiness.Models.Item.ScrapTable;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ScrapTable
{
    internal static class ScrapTableValueMapper
    {
        public static readonly Expression<Func<ScrapTableValueDB, ScrapTableValueDto>> FromDbToDto = db => new ScrapTableValueDto
        {
            ScrapTableCode = db.ScrapTableCode.Trim(),
            From = db.From,
            To = db.To,
            Quantity = db.Quantity,
            Percent = db.Percent,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }
}
