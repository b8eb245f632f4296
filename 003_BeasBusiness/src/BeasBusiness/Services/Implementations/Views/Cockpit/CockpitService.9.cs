/*
 * Runs the grid-filtered cockpit work-order query and returns the results as a list, wrapping any
 * failure in a BadRequestException.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace BeasBusiness.Services.Implementations.Views.Cockpit;

public partial class CockpitService : ICockpitRepository
{
    public async Task<List<CockpitWorkOrderDto>> GetCockpitWorkOrders(GridQuery gridQuery, CancellationToken cancellationToken)
    {
        try
        {
            return await CockpitWorkOrdersQuery(gridQuery).ToListAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            // Cancellation of the token is caught here too, so callers receive a
            // BadRequestException with the original exception kept as its inner exception.
            throw new BadRequestException("Error al traer las Ordenes de Trabajo del Cockpit.", exception);
        }
    }

}
