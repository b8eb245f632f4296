using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for MRP scenarios.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/mrp-scenarios")]
    [Tags("Navigation")]
    public class MrpScenariosNavigationController : BaseNavigationController<MrpScenarioDto, int>
    {
        private readonly IMrpScenariosRepository mrpScenariosService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MrpScenariosNavigationController"/> class.
        /// </summary>
        /// <param name="mrpScenariosService">The MRP scenarios repository.</param>
        public MrpScenariosNavigationController(IMrpScenariosRepository mrpScenariosService)
        {
            this.mrpScenariosService = mrpScenariosService;
        }

        /// <summary>
        /// Gets the base query for MRP scenarios.
        /// </summary>
        /// <returns>The queryable of MRP scenarios.</returns>
        protected override IQueryable<MrpScenarioDto> GetQuery()
        {
            return mrpScenariosService.Get();
        }

        /// <summary>
        /// Gets the key selector expression.
        /// </summary>
        /// <returns>An expression that selects the ID as the key.</returns>
        protected override Expression<Func<MrpScenarioDto, int>> GetKeySelector()
        {
            // Id is an int, so this controller uses the two-argument base and overrides ParseKey.
            // Scenarios are ordered numerically by Id, so 9 comes before 10.
            return x => x.Id;
        }

        /// <summary>
        /// Parses the key string to an integer.
        /// </summary>
        /// <param name="key">The key string.</param>
        /// <returns>The parsed integer key.</returns>
        protected override int ParseKey(string key)
        {
            // A key that is not an integer throws FormatException, a null key throws
            // ArgumentNullException, and a value beyond the int range, such as "3000000000",
            // throws OverflowException.
            return int.Parse(key);
        }
    }
}
