/*
 * Defines storage for expiration definitions keyed by a string code, plus a composable query; its
 * create and update calls take no acting-user argument.
 */
using BeasBusiness.Models.ExpirationDefinition;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IExpirationDefinitionsRepository
    {
        IQueryable<ExpirationDefinitionDto> Get();
        Task<ExpirationDefinitionDto> GetByKeyAsync(string code);
        Task<ExpirationDefinitionDto> CreateAsync(ExpirationDefinitionDto dto);
        Task<ExpirationDefinitionDto> UpdateAsync(string code, ExpirationDefinitionDto dto);
        Task DeleteAsync(string code);
    }
}
