using BeasBusiness.Data;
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
            // The default receiving warehouse is the global setting, stored with a blank user; if
            // no row exists whsCode is null and Query receives null.
            string whsCode = beasContext.BeasSysSetup.Where(s => s.VariableId.Trim() == "mw_fertzugangwhscode" && s.User.Trim() == "").Select(s => s.Value).FirstOrDefault();

            return Query(whsCode);
        }

        public async Task<IReadOnlyList<GlAccountDto>> GetAccountsAsync(string whsCode)
        {
            // Setup rows keyed by the warehouse code in the user column list extra account
            // descriptions; blanks are dropped and duplicates removed after loading.
            string[] setupCodes = await Task.Run(() =>
            {
                return [.. beasContext.BeasSysSetup
                .Where(s => s.VariableId.Trim() == BeasSysSetupKeys.GlAccToFertSerProtVariableId && s.User.Trim() == whsCode)
                .Select(s => s.Value)
                .AsEnumerable()
                .Where(code => !string.IsNullOrWhiteSpace(code))
                .Select(code => code)
                .Distinct()];
            });

            // The warehouse code itself is also matched against account descriptions, so an
            // account described by the code is returned.
            List<string>? codes = [whsCode];
            codes.AddRange(setupCodes);
            List<GlAccountDto> accounts = await Task.Run(() =>
            {
                // An account matches either by its own code equal to the warehouse code or by a
                // description in the collected codes.
                return beasContext.OglAccounts
                    .Where(v => v.AcctCode.Trim() == whsCode || codes.Contains(v.Dscription.Trim()))
                    .Select(v => new GlAccountDto()
                    {
                        Key = v.AcctCode.Trim(),
                        Code = v.AcctCode.Trim(),
                        Description = string.IsNullOrEmpty(v.Dscription) ?
                            "" :
                            v.Dscription.Trim(),
                    }).ToList();
            });

            return accounts;
        }

        public Task<WarehouseDto?> GetByKeyAsync(string whsCode)
        {
            // Filters the same projection as Get, so the default warehouse flag is computed
            // identically.
            return Get().FirstOrDefaultAsync(x => x.WhsCode == whsCode);
        }
    }
}
