/*
 * Manages named parameters of a work-order position, keyed by docEntry, lineNumber and the
 * parameter string. Create reads the key from the DTO, while update and delete pass it explicitly;
 * delete takes no acting user.
 */
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWorkOrderPositionParametersRepository
    {
        IQueryable<WorkOrderPositionParameterDto> Get();

        Task<WorkOrderPositionParameterDto> CreateAsync(WorkOrderPositionParameterDto dto, string currentUser);

        Task<WorkOrderPositionParameterDto> UpdateAsync(int docEntry, int lineNumber, string parameter, WorkOrderPositionParameterDto dto, string currentUser);

        Task DeleteAsync(int docEntry, int lineNumber, string parameter);
    }
}
