/*
 * Projects statement cycle rows into DTOs as an expression tree that a LINQ query provider can
 * translate. The rows hold cost, interest, account, fiscal-year and branch settings plus audit
 * stamps. Only Code changes on the way, with its surrounding whitespace trimmed, and every other
 * column is copied as stored.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.StatementCycle;

namespace BeasBusiness.Mappings.Entities.StatementCycle;

internal static class StatementCycleMapper
{
    /// <summary>
    /// This class offers only the row-to-DTO direction.
    /// </summary>
    public static readonly Expression<Func<StatementCycleDB, StatementCycleDto>> FromDbToDto =
        db => new StatementCycleDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            Current = db.Current,
            StatementMonth = db.StatementMonth,
            CalculatedInterest = db.CalculatedInterest,
            SpaceCost = db.SpaceCost,
            EnergyCost = db.EnergyCost,
            WaterCost = db.WaterCost,
            FiscalYearStart = db.FiscalYearStart,
            CostCenterGroupId = db.CostCenterGroupId,
            AutoDistributionKey = db.AutoDistributionKey,
            BranchId = db.BranchId,
            AbsorptionCostDistribution = db.AbsorptionCostDistribution,
            AccountCodeCC = db.AccountCodeCC,
            AccountCodeCTA = db.AccountCodeCTA,
            AccountCodeScrap = db.AccountCodeScrap,
            WipInitMonth = db.WipInitMonth,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
}
