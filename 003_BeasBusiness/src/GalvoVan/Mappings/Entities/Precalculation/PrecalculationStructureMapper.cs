/*
 * Projects a stored precalculation structure row onto its transfer object as a reusable expression
 * tree rather than a compiled delegate. Because it is an Expression, a LINQ provider can translate
 * it inside an IQueryable Select, and Compile() turns it into a delegate for in-memory objects.
 * Most members are copied one to one. Only three values are reshaped: the numeric Active flag, the
 * Flags string, and the numbered user formula columns.
 */
using BeasBusiness.Models.Precalculation;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Precalculation
{
    /// <summary>
    /// Holds no state, only the shared mapping expression, so callers can reuse it from any thread
    /// without setup.
    /// </summary>
    internal static class PrecalculationStructureMapper
    {
        /// <summary>
        /// Active becomes true only when the stored value is exactly 1, so 0 or 2 both map to
        /// false. InvisibleInPrecalculation reads only the first character of Flags: "10" gives
        /// true, "01" gives false, and a null Flags gives false. The null check comes first so that
        /// a compiled delegate does not throw on a null string. UserFormulas always has 25 entries
        /// in column order, with UserFormula1 at index 0 and UserFormula25 at index 24. Null column
        /// values stay as null entries.
        /// </summary>
        public static readonly Expression<Func<PrecalculationStructureDB, PrecalculationStructureDto>> FromDbToDto = db => new PrecalculationStructureDto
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
            Active = (db.Active == 1),
            TotalQuantity = db.TotalQuantity,
            TotalQuantityInventory = db.TotalQuantityInventory,
            InvisibleInPrecalculation = (db.Flags != null && db.Flags.StartsWith("1")),
            ValidFrom = db.ValidFrom,
            ValidTo = db.ValidTo,
            Version = db.Version,
            ShortVariant = db.ShortVariant,
            UserFormulas = new decimal?[]
            {
                db.UserFormula1,
                db.UserFormula2,
                db.UserFormula3,
                db.UserFormula4,
                db.UserFormula5,
                db.UserFormula6,
                db.UserFormula7,
                db.UserFormula8,
                db.UserFormula9,
                db.UserFormula10,
                db.UserFormula11,
                db.UserFormula12,
                db.UserFormula13,
                db.UserFormula14,
                db.UserFormula15,
                db.UserFormula16,
                db.UserFormula17,
                db.UserFormula18,
                db.UserFormula19,
                db.UserFormula20,
                db.UserFormula21,
                db.UserFormula22,
                db.UserFormula23,
                db.UserFormula24,
                db.UserFormula25
            }
        };
    }
}
