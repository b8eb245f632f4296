/*
 * Stores the injected database context that the cockpit query methods read from.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService(BeasContext beasContext) : ICockpitRepository
    {
        private readonly BeasContext beasContext = beasContext;
    }
}
