/*
 * Works on the formula variables of one work-order position, addressed by docEntry and lineNumber.
 * RecalculateAsync returns a result DTO, GetVariablesAsync lists the variables, and both accept an
 * optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Work-order formula evaluation for a position's variables.
    /// </summary>
    public interface IWorkOrderPositionFormulasRepository
    {
        Task<WorkOrderPositionFormulaResultDto> RecalculateAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        Task<List<WorkOrderPositionFormulaVariableDto>> GetVariablesAsync(int docEntry, int lineNumber, CancellationToken ct = default);
    }
}
