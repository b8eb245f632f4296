/*
 * Projects a precalculation structure row from its database form into its transfer object in a
 * single expression. Every column is copied by the same name unchanged, except the active flag,
 * which is turned into a boolean.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Precalculation;

namespace BeasBusiness.Mappings.Entities.Precalculation;

/// <summary>
/// Holds no state: the mapping is one shared, read-only expression, so callers can reuse it across
/// queries without setup.
/// </summary>
internal static class PrecalculationStructureMapper
{
    /// <summary>
    /// Kept as an expression tree rather than a delegate so it can be handed to IQueryable.Select,
    /// letting the query provider turn the projection into a column selection instead of loading
    /// whole rows; in-memory callers must call Compile first. Active becomes true only when the
    /// stored value equals exactly 1, so 0, 2 or any other number yields false. Any column added to
    /// both types must also be assigned here, or the transfer object keeps that property's default
    /// value.
    /// </summary>
    public static readonly Expression<Func<PrecalculationStructureDB, PrecalculationStructureDto>> FromDbToDto =
        db => new PrecalculationStructureDto
        {
            PrecalculationId = db.PrecalculationId,
            BuchnrId = db.BuchnrId,
            Level = db.Level,
            LineType = db.LineType,
            BitmapName = db.BitmapName,
            Color = db.Color,
            Position = db.Position,
            PositionText = db.PositionText,
            ItemCode = db.ItemCode,
            Description = db.Description,
            Info = db.Info,
            MatchCode = db.MatchCode,
            DrawingNumber = db.DrawingNumber,
            Quantity = db.Quantity,
            Unit = db.Unit,
            InputQuantity = db.InputQuantity,
            InputUnit = db.InputUnit,
            UseFactor = db.UseFactor,
            OperationCode = db.OperationCode,
            ResourceCode = db.ResourceCode,
            CostCenter = db.CostCenter,
            SetupTime = db.SetupTime,
            ProcessTime = db.ProcessTime,
            TotalTime = db.TotalTime,
            FullCostPerUnit = db.FullCostPerUnit,
            MarginalCostPerUnit = db.MarginalCostPerUnit,
            FullCostValue = db.FullCostValue,
            Din = db.Din,
            MaterialGroup = db.MaterialGroup,
            RawMaterial = db.RawMaterial,
            MaterialCost = db.MaterialCost,
            RoundType = db.RoundType,
            CostArea = db.CostArea,
            SchemaValue = db.SchemaValue,
            SchemaValueMarginal = db.SchemaValueMarginal,
            LaborMachineCost = db.LaborMachineCost,
            LaborMachineCostMarginal = db.LaborMachineCostMarginal,
            CostOfGoodsSold = db.CostOfGoodsSold,
            CostOfGoodsSoldMarginal = db.CostOfGoodsSoldMarginal,
            CostElementKind = db.CostElementKind,
            PurchasePrice = db.PurchasePrice,
            EvaluationProcessing = db.EvaluationProcessing,
            OperationMarginalCost = db.OperationMarginalCost,
            OperationFullCost = db.OperationFullCost,
            TrGk = db.TrGk,
            TnGk = db.TnGk,
            ThGk = db.ThGk,
            PGk = db.PGk,
            TrVk = db.TrVk,
            TnVk = db.TnVk,
            ThVk = db.ThVk,
            PVk = db.PVk,
            Tges1 = db.Tges1,
            TransportPrice = db.TransportPrice,
            Active = db.Active == 1,
            ValidFrom = db.ValidFrom,
            ValidTo = db.ValidTo,
            Version = db.Version,
            ShortVariant = db.ShortVariant
        };
}
