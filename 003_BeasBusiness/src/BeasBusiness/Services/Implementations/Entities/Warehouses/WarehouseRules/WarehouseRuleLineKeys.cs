/*
 * Computes the next warehouse rule line id as the current maximum plus one, and opens a
 * serializable transaction when the database provider is relational.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Data;

namespace BeasBusiness.Services.Implementations.Entities.Warehouses.WarehouseRules
{
    internal static class WarehouseRuleLineKeys
    {
        public static async Task<int> NextAsync(BeasDbContext beasContext)
        {
            // The int? cast makes an empty table give null, hence 0, so the first line id is 1.
            int maxLineId = await beasContext.WarehouseRuleLines.MaxAsync(x => (int?)x.LineId) ?? 0;
            return maxLineId + 1;
        }

        public static async Task<IDbContextTransaction?> BeginAsync(BeasDbContext beasContext)
        {
            // Non-relational providers get null instead of a transaction, so callers must allow
            // for null.
            return beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable)
                : null;
        }
    }
}
