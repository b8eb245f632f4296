using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Precalculation;

namespace BeasBusiness.Mappings.Entities.Precalculation;

internal static class PrecalculationMapper
{
    public static readonly Expression<Func<PrecalculationDB, PrecalculationDto>> FromDbToDto =
        db => new PrecalculationDto
        {
            Id = db.Id,
            PrecalcNumber = db.PrecalcNumber,
            QuotationNumber = db.QuotationNumber,
            DocEntry = db.DocEntry,
            DocNum = db.DocNum,
            CustomerCode = db.CustomerCode,
            CustomerName = db.CustomerName,
            CompletionDate = db.CompletionDate,
            SalesOrder = db.SalesOrder,
            ProductionOrder = db.ProductionOrder,
            Description = db.Description,
            ItemCode = db.ItemCode,
            Version = db.Version,
            DrawingNumber = db.DrawingNumber,
            RoutingId = db.RoutingId,
            BomItemCode = db.BomItemCode,
            CustomerItemCode = db.CustomerItemCode,
            CustomerDrawingNumber = db.CustomerDrawingNumber,
            Info = db.Info,
            NotificationInfo = db.NotificationInfo,
            Price1 = db.Price1,
            Price2 = db.Price2,
            Price3 = db.Price3,
            Price4 = db.Price4,
            Quantity1 = db.Quantity1,
            Quantity2 = db.Quantity2,
            Quantity3 = db.Quantity3,
            Quantity4 = db.Quantity4,
            NetWeight = db.NetWeight,
            GrossWeight = db.GrossWeight,
            WeightUoM = db.WeightUoM,
            ValuationDate = db.ValuationDate,
            Project = db.Project,
            BranchId = db.BranchId,
            BranchName = db.BranchName,
            WarehouseCode = db.WarehouseCode,
            CostRate = db.CostRate,
            DisplayLos = db.DisplayLos,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    public static PrecalculationDomain FromDtoToDomain(PrecalculationDto dto) => new()
    {
        Info = dto.Info,
        NotificationInfo = dto.NotificationInfo
    };
}
