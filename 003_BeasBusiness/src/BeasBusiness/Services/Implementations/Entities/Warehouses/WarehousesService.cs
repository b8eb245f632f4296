/*
 * Serves warehouses and their general ledger accounts from the Beas database. Warehouse reads go
 * through Get, which looks up the finished-goods receipt warehouse setting and passes it to Query.
 * Query extends the mapper's projection with a flag marking that warehouse. GetByKeyAsync filters
 * that same projection, and GetAccountsAsync resolves accounts from setup rows keyed by warehouse
 * code.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Account;
using BeasBusiness.Mappings.Entities.Warehouse;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Warehouses
{
    public partial class WarehousesService : IWarehousesRepository
    {

        internal const string BeasBinsUsed = "1";
        internal const string BeasBinsNotUsed = "0";
        private const string Yes = "Y";
        private const string No = "N";
        private const int NoColor = 0;
        private readonly BeasDbContext beasContext;

        public WarehousesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public IQueryable<WarehouseDto> Get()
        {
            // Only the setup row with a blank user applies; when there is none, whsCode is null
            // and Query compares against null.
            string whsCode = beasContext.BeasSysSetup.Where(s => s.VariableId.Trim() == "mw_fertzugangwhscode" && s.User.Trim() == "").Select(s => s.Value).FirstOrDefault();

            return Query(whsCode);
        }

        public async Task<IReadOnlyList<GlAccountDto>> GetAccountsAsync(string whsCode)
        {
            string[] setupCodes = await Task.Run<string[]>(() =>
            {
                // Blank values are dropped in memory after AsEnumerable, and duplicates are
                // removed, so each setup value appears once.
                return [.. beasContext.BeasSysSetup
                .Where(s => s.VariableId.Trim() == BeasSysSetupKeys.GlAccToFertSerProtVariableId && s.User.Trim() == whsCode)
                .Select(s => s.Value)
                .AsEnumerable()
                .Where(code => !string.IsNullOrWhiteSpace(code))
                .Select(code => code)
                .Distinct()];
            });

            // An account matches when its trimmed code equals the warehouse code or its trimmed
            // name is in this list; for "W1" with setup values "Scrap" and "Scrap", codes is
            // ["W1", "Scrap"].
            List<string>? codes = [whsCode];
            codes.AddRange(setupCodes);
            List<GlAccountDto> accounts = await Task.Run(() =>
            {
                return beasContext.GlAccounts
                    .Where(v => v.AcctCode!.Trim() == whsCode || codes.Contains(v.AcctName!.Trim()))
                    .Select(GlAccountMapper.FromDbToDto).ToList();
            });

            return accounts;
        }

        /// <summary>
        /// The warehouses through the mapper's projection, with IsProductionReceiptWarehouse set on
        /// the one named by the finished-goods receipt setting.
        /// </summary>
        private IQueryable<WarehouseDto> Query(string? productionWhsCode)
        {
            string? code = productionWhsCode?.Trim();
            // Taking the body of a closure lambda lets the query provider send the value as a
            // parameter instead of a constant.
            Expression<Func<string?>> captured = () => code;
            var map = WarehouseMapper.FromDbToDto;
            // The cast requires the mapper to be a member initializer; its bindings are reused and
            // the flag is appended.
            var init = (MemberInitExpression)map.Body;
            var flag = Expression.Bind(
                typeof(WarehouseDto).GetProperty(nameof(WarehouseDto.IsProductionReceiptWarehouse))!,
                Expression.Equal(Expression.Property(map.Parameters[0], nameof(WarehouseDB.WhsCode)), captured.Body));
            // Reusing the mapper's own parameter keeps the new binding bound to the same row as
            // the existing ones.
            var projection = Expression.Lambda<Func<WarehouseDB, WarehouseDto>>(
                Expression.MemberInit(init.NewExpression, init.Bindings.Append(flag)), map.Parameters);
            return beasContext.Warehouses.AsNoTracking().Select(projection);
        }

        public Task<WarehouseDto?> GetByKeyAsync(string whsCode)
        {
            // Returns null when no warehouse code matches exactly.
            return Get().FirstOrDefaultAsync(x => x.WhsCode == whsCode);
        }
    }
}
