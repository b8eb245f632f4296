/*
 * Projects a batch calculation header database record into its DTO, copying fields one to one
 * except two numeric flags that become booleans.
 */
using BeasBusiness.Models.BatchCalculation;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace BeasBusiness.Mappings.Entities.BatchCalculation;

internal static class BatchCalculationHeaderMapper
{
    public static readonly Expression<Func<BatchCalculationHeaderDB, BatchCalculationHeaderDto>> FromDbToDto = db => new BatchCalculationHeaderDto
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
        ModifiedUser = db.ModifiedUser
    };
}
