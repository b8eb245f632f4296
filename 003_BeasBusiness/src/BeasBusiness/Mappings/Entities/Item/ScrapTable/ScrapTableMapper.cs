/*
 * Maps scrap tables between database rows and DTOs: an expression tree projects the header,
 * RangeToDto reads one range row, and ApplyRangeFields writes an edited range back onto a row.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Item.ScrapTable;

namespace BeasBusiness.Mappings.Entities.Item.ScrapTable;

internal static class ScrapTableMapper
{
    public static readonly Expression<Func<ScrapTableDB, ScrapTableDto>> FromDbToDto =
        (db) => new ScrapTableDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,

            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser

        };

    /// <summary>
    /// Copies only the four range values, without the table code or audit fields.
    /// </summary>
    public static ScrapTableRangeDto RangeToDto(ScrapTableValueDB db)
    {
        return new ScrapTableRangeDto
        {
            From = db.From,
            To = db.To,
            Quantity = db.Quantity,
            Percent = db.Percent
        };
    }

    /// <summary>
    /// From is not written, so the row keeps its own lower bound.
    /// </summary>
    public static void ApplyRangeFields(ScrapTableRangeDto range, ScrapTableValueDB db)
    {
        db.To = range.To;
        db.Quantity = range.Quantity;
        db.Percent = range.Percent;
    }

}
