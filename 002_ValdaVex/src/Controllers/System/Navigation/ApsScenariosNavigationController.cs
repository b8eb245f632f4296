/*
 * Serves first, last, previous and next navigation over APS scenarios, keyed by the string Id. The
 * repository's IQueryable is the data source, and the shared base endpoints order it by that key.
 */
using System.Linq.Expressions;
using ValdaVex.Controllers.System.Navigation;
using BeasBusiness.Models.ApsScenario;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation
{
    [ApiController]
    [Route("api/system/navigation/aps")]
    [Tags("Navigation")]
    public class ApsScenariosNavigationController : BaseNavigationController<ApsScenarioDto, string>
    {
        private readonly IApsScenariosRepository apsScenariosService;
        public ApsScenariosNavigationController(IApsScenariosRepository apsScenariosService)
        {
            this.apsScenariosService = apsScenariosService;
        }

        protected override IQueryable<ApsScenarioDto> GetQuery() => apsScenariosService.Get();

        protected override Expression<Func<ApsScenarioDto, string>> GetKeySelector() => x => x.Id;

        /// <summary>
        /// The incoming key is used as-is. This matches what the one-argument string base form
        /// would do, so behaviour is the same as in the other string-keyed navigators.
        /// </summary>
        protected override string ParseKey(string key) => key;
    }
}
