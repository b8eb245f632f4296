using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for material groups.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/material-groups")]
    [Tags("Navigation")]
    public class MaterialGroupsNavigationController : BaseNavigationController<MaterialGroupDto>
    {
        private readonly IMaterialGroupsRepository materialGroupsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialGroupsNavigationController"/> class.
        /// </summary>
        /// <param name="materialGroupsService">The material groups repository.</param>
        public MaterialGroupsNavigationController(IMaterialGroupsRepository materialGroupsService)
        {
            this.materialGroupsService = materialGroupsService;
        }

        /// <summary>
        /// Gets the base query for material groups.
        /// </summary>
        /// <returns>The queryable of material groups.</returns>
        protected override IQueryable<MaterialGroupDto> GetQuery()
        {
            // Unfiltered, so inactive or unused material groups are navigated like any other.
            return materialGroupsService.Get();
        }

        /// <summary>
        /// Gets the key selector expression.
        /// </summary>
        /// <returns>An expression that selects the code as the key.</returns>
        protected override Expression<Func<MaterialGroupDto, string>> GetKeySelector()
        {
            // The material group code is a string key, compared as text. No filter narrows
            // GetQuery, so every group is reachable.
            return x => x.Code;
        }
    }
}
