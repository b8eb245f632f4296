using System.Linq.Expressions;
using BeasBusiness.Models.Item.OperationType;

namespace BeasBusiness.Mappings.Entities.Item.OperationType;

/// <summary>
/// Projection of an operation type row (BEAS_AGTYP) to its DTO. The flag columns hold 1 or 0 and
/// map to true or false; a null column stays null, the reverse of OperationTypesService.BoolToInt.
/// </summary>
internal static class OperationTypeMapper
{
    public static readonly Expression<Func<OperationTypeDB, OperationTypeDto>> FromDbToDto = db => new OperationTypeDto
    {
        Code = db.Code,
        InternalId = db.InternalId,
        Description = db.Description,
        BitmapId = db.BitmapId,
        ColorId = db.ColorId,
        ExternalId = db.ExternalId,
        CreateServiceOrder = db.CreateServiceOrder.HasValue ? db.CreateServiceOrder == 1 : null,
        CreatePurchaseOrder = db.CreatePurchaseOrder.HasValue ? db.CreatePurchaseOrder == 1 : null,
        CreateTime = db.CreateTime.HasValue ? db.CreateTime == 1 : null,
        CreateCosts = db.CreateCosts.HasValue ? db.CreateCosts == 1 : null,
        CreateStep = db.CreateStep.HasValue ? db.CreateStep == 1 : null,
        WithoutTime = db.WithoutTime.HasValue ? db.WithoutTime == 1 : null,
        Milestone = db.Milestone.HasValue ? db.Milestone == 1 : null,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };
}
