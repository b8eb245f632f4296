/*
 * Holds wage types keyed by a wage-type string, with a queryable list, a lookup that may return
 * null, create and update that take the acting user, and a delete that takes no user.
 */
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.WageType;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Wage type master data.
    /// </summary>
    public interface IWageTypesRepository
    {
        IQueryable<WageTypeDto> Get();

        Task<WageTypeDto?> GetByKeyAsync(string wageType);

        Task<WageTypeDto> CreateAsync(WageTypeDto dto, string currentUser);

        Task<WageTypeDto> UpdateAsync(string wageType, WageTypeDto dto, string currentUser);

        Task DeleteAsync(string wageType);
    }
}
