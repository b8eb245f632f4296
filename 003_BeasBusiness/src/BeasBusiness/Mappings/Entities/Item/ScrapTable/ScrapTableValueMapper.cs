/*
 * Projects a scrap table range row into its full DTO as a LINQ expression tree, trimming the
 * owning table code and carrying the audit fields that ScrapTableMapper.RangeToDto leaves out.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Item.ScrapTable;

namespace BeasBusiness.Mappings.Entities.Item.ScrapTable;

internal static class ScrapTableValueMapper
{
    public static readonly Expression<Func<ScrapTableValueDB, ScrapTableValueDto>> FromDbToDto =
        (db) => new ScrapTableValueDto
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
