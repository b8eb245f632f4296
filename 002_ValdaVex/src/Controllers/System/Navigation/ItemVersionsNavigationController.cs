using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for item versions.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/item-versions")]
    [Tags("Navigation")]
    public class ItemVersionsNavigationController : BaseNavigationController<ItemVersionDto>
    {
        private readonly IItemVersionsRepository itemVersionsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemVersionsNavigationController"/> class.
        /// </summary>
        /// <param name="itemVersionsService">The item versions repository.</param>
        public ItemVersionsNavigationController(IItemVersionsRepository itemVersionsService)
        {
            this.itemVersionsService = itemVersionsService;
        }

        /// <summary>
        /// Gets the base query for item versions.
        /// </summary>
        /// <returns>The queryable of item versions.</returns>
        protected override IQueryable<ItemVersionDto> GetQuery()
        {
            // No filter is applied, so every item version row can be reached.
            return itemVersionsService.Get();
        }

        /// <summary>
        /// Gets the key selector expression.
        /// </summary>
        /// <returns>An expression that selects the composite key (ItemCode~~Version) as the key.</returns>
        protected override Expression<Func<ItemVersionDto, string>> GetKeySelector()
        {
            // Item code and version are joined into one string key, for example item code A100
            // with version 3 gives "A100~~3". As text, "A100~~10" compares before "A100~~2", and
            // an item code that itself contains "~~" can yield the same key as a different pair.
            return x => x.ItemCode + "~~" + x.Version;
        }
    }
}
