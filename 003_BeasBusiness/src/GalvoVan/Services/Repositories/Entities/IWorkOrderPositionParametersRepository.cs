using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Parameters of a work order position, keyed by document entry, line number and parameter name.
/// Create and update take the current user; delete takes only the key.
/// </summary>
public interface IWorkOrderPositionParametersRepository {
    IQueryable<WorkOrderPositionParameterDto> Get();
    Task<WorkOrderPositionParameterDto> CreateAsync(WorkOrderPositionParameterDto dto, string currentUser);
    /// <summary>
    /// The three key parts are passed apart from the DTO, so the row to change is chosen by the
    /// arguments and not by the DTO's fields.
    /// </summary>
    Task<WorkOrderPositionParameterDto> UpdateAsync(int docEntry, int lineNumber, string parameter, WorkOrderPositionParameterDto dto, string currentUser);
    Task DeleteAsync(int docEntry, int lineNumber, string parameter);
}
