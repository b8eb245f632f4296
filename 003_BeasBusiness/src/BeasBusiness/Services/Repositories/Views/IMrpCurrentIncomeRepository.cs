/*
 * Exposes current MRP income rows as an IQueryable that callers can compose further.
 */
using BeasBusiness.Models.Views.MrpCurrentIncome;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Services.Repositories.Views;

public interface IMrpCurrentIncomeRepository
{
    IQueryable<MrpCurrentIncomeDto> Get();
}
