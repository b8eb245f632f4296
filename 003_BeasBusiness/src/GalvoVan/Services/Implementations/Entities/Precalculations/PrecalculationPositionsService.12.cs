using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
    {
        public async Task<PrecalculationCostPositionDto> UpdateCostAsync(int precalculationId, int lineId, PrecalculationCostPositionDto dto, string? currentUser, CancellationToken ct)
        {
            // The line is looked up by BuchnrId within the given precalculation. A missing line
            // raises KeyNotFoundException.
            var line = await beasContext.PrecalculationStructures
                .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct)
                ?? throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");
            // Non-cost lines are rejected before any field is touched, so a refused request leaves
            // the tracked entity unchanged.
            if (!IsCostLine(line.LineType)) throw new ValidationException("Only cost lines can be edited here.");

            // The null-forgiving Value relies on IsCostLine having accepted the line type.
            ValidateCost(dto, line.LineType!.Value);
            line.Description = dto.Description;
            // The cost element reference is written only on a cost element (2) line.
            if (line.LineType == 2) line.CostElementKind = Blank(dto.RefersTo);
            line.CostArea = dto.SurchargeTo;
            // A null Reference clears LotCount instead of keeping the old value.
            line.LotCount = dto.Reference is { } lc ? lc : null;
            line.TimeTypeId = Blank(dto.TimeType);
            // ShowTime is stored as the flag text "J" or "N", not as a boolean.
            line.ActiveFormula = dto.ShowTime ? "J" : "N";
            line.MarginalCostSurchargePercent = dto.MarginalCostPercent;
            line.FullCostSurchargePercent = dto.FullCostPercent;
            // These boolean flags are stored as 1 or 0 in integer columns whose names do not match
            // their meaning.
            line.TransportPriceA = dto.PercentRefersToResult ? 1 : 0;
            line.MarginalCostValue = dto.MarginalCostValue;
            line.FullCostValue = dto.FullCostValue;
            line.MarginalCostPerUnit = dto.MarginalCostPerUnit;
            line.FullCostPerUnit = dto.FullCostPerUnit;
            // A null PercentRefersTo likewise clears WaitTime.
            line.WaitTime = dto.PercentRefersTo is { } prt ? prt : null;
            line.ExternalPricePer = dto.MarginalToFixedCost ? 1 : 0;
            line.TypeUser6 = Blank(dto.SaveAs);

            // Reference = Script on a cost element line links the line to a calculation script.
            if (line.LineType == 2 && dto.Reference == ScriptReference)
            {
                var scriptId = dto.ScriptId;
                // HasValue — a script id of 0 is valid.
                if (!scriptId.HasValue || !await beasContext.CalculationScripts.AnyAsync(x => x.ScriptId == scriptId.Value, ct))
                    throw new ValidationException("A cost line with the reference Script needs an existing calculation script.");
                // The script id is stored in CostExtended. When the reference is not Script, the
                // previous value is left as it was.
                line.CostExtended = scriptId.Value;
            }

            // An entered sales price on a 210 line is applied before the save so the recalculation sees it.
            if (line.LineType == 210 && dto.SalesPrice is { } sp)
                await ApplyEnteredSalesPriceAsync(precalculationId, sp, ct);

            line.TypeUser1 = Blank(dto.AccountMarginal);
            line.TypeUser2 = Blank(dto.AccountFixed);
            line.TypeUser3 = Blank(dto.AccountFull);
            line.TypeUser5 = Blank(dto.AccountTo);
            line.TypeUser4 = Blank(dto.AccountWip);
            line.ActiveValue1 = dto.ValuateInPrecalculation ? 1 : 0;
            line.ActiveValue2 = dto.ValuateInPostCalculation ? 1 : 0;
            await StampChildSaveAsync(line, dto.Revision, currentUser, ct);
            line.Udf1 = Blank(dto.Udf1);
            line.Udf2 = Blank(dto.Udf2);
            line.Udf3 = Blank(dto.Udf3);
            line.Udf4 = Blank(dto.Udf4);

            // Every validation above throws before this point, so a rejected update never saves
            // partial changes.
            await SaveAndCalculateAsync(precalculationId, ct);
            // Re-read the just-saved line so the response carries its recomputed values.
            return await GetCostAsync(precalculationId, lineId, ct);
        }
    }
}
