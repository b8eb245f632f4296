/*
 * Maps a scrap-table header row to its DTO as an expression tree for query projection. It trims
 * Code and copies the description and audit fields unchanged.
 */
using BeasBusiness.Models.Item.ScrapTable;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ScrapTable
{
    internal static class ScrapTableMapper
    {
        public static readonly Expression<Func<ScrapTableDB, ScrapTableDto>> FromDbToDto = db => new ScrapTableDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }
}
