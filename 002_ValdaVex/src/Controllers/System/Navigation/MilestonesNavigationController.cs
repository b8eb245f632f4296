using BeasBusiness.Models.Milestone;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for milestones.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/milestones")]
    [Tags("Navigation")]
    public class MilestonesNavigationController : BaseNavigationController<MilestoneDto>
    {
        private readonly IMilestonesRepository milestonesService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MilestonesNavigationController"/> class.
        /// </summary>
        /// <param name="milestonesService">The milestones repository.</param>
        public MilestonesNavigationController(IMilestonesRepository milestonesService)
        {
            this.milestonesService = milestonesService;
        }

        /// <summary>
        /// Gets the base query for milestones.
        /// </summary>
        /// <returns>The queryable of milestones.</returns>
        protected override IQueryable<MilestoneDto> GetQuery()
        {
            // No filter is applied, so every milestone row is part of the navigation set.
            return milestonesService.Get();
        }

        /// <summary>
        /// Gets the key selector expression.
        /// </summary>
        /// <returns>An expression that selects the code as the key.</returns>
        protected override Expression<Func<MilestoneDto, string>> GetKeySelector()
        {
            // The milestone code is the string key and is compared as text, so "M10" comes before
            // "M9".
            return x => x.Code;
        }
    }
}
