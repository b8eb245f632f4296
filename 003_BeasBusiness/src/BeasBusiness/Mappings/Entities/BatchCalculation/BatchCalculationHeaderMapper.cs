/*
 * Projects a batch calculation header database row into its DTO as an expression tree, so the
 * mapping can be composed into LINQ queries instead of running as compiled code; numeric flag
 * columns become booleans.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BatchCalculation;
using LinqKit;
// ReSharper disable ConditionIsAlwaysTrueOrFalse
namespace BeasBusiness.Mappings.Entities.BatchCalculation;

internal static class BatchCalculationHeaderMapper
{
    public static readonly Expression<Func<BatchCalculationHeaderDB, BatchCalculationHeaderDto>> FromDbToDto = db =>
        new BatchCalculationHeaderDto()
        {
            Id = db.Id,
            HeaderId = db.HeaderId,
            ShortDescription = db.ShortDescription,
            CalculationDate = db.CalculationDate,
            ItemView = db.ItemView == 1,
            StandardCost = db.StandardCost == 1,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };
}
