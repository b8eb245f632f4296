/*
 * Queries active work-order time bookings, counts distinct operators and deletes one booking by
 * its double bookingId.
 */
using BeasBusiness.Models.Views.ActiveWorkOrderTime;

namespace BeasBusiness.Services.Repositories.Views
{
    public interface IActiveWorkOrderTimesRepository
    {
        IQueryable<ActiveWorkOrderTimeDto> Get();
        Task<int> GetDistinctOperatorsCountAsync();
        Task DeleteAsync(double bookingId);
    }
}
