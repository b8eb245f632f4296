/*
 * Defines a LINQ-translatable projection from statement-cycle rows to DTOs. It carries the cycle's
 * period, cost rates, account codes and audit fields, and transforms only Code.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.StatementCycle;

namespace BeasBusiness.Mappings.Entities.StatementCycle;

internal static class StatementCycleMapper
{
    /// <summary>
    /// As an Expression, not a delegate, it can run inside a query; objects already in memory need
    /// a Compile() call first, as DayTemplateMapper does.
    /// </summary>
    public static readonly Expression<Func<StatementCycleDB, StatementCycleDto>> FromDbToDto = db => new StatementCycleDto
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
