using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for manufacturers.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/manufacturers")]
    [Tags("Navigation")]
    public class ManufacturersNavigationController : BaseNavigationController<ManufacturerDto, int>
    {
        private readonly IManufacturersRepository manufacturersService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManufacturersNavigationController"/> class.
        /// </summary>
        /// <param name="manufacturersService">The manufacturers repository.</param>
        public ManufacturersNavigationController(IManufacturersRepository manufacturersService)
        {
            this.manufacturersService = manufacturersService;
        }

        /// <summary>
        /// Gets the base query for manufacturers.
        /// </summary>
        /// <returns>The queryable of manufacturers.</returns>
        protected override IQueryable<ManufacturerDto> GetQuery()
        {
            return manufacturersService.Get();
        }

        /// <summary>
        /// Gets the key selector expression.
        /// </summary>
        /// <returns>An expression that selects the code as the key.</returns>
        protected override Expression<Func<ManufacturerDto, int>> GetKeySelector()
        {
            // Code is an int, which is why this controller uses the two-argument base and
            // overrides ParseKey. Numeric order puts manufacturer 9 before 10.
            return x => x.Code;
        }

        /// <summary>
        /// Parses the key string to an integer.
        /// </summary>
        /// <param name="key">The key string.</param>
        /// <returns>The parsed integer key.</returns>
        protected override int ParseKey(string key)
        {
            // int.Parse throws FormatException for non-numeric text, OverflowException outside the
            // int range (for example "3000000000"), and ArgumentNullException for null.
            // Surrounding spaces and a sign are accepted, so " -7 " gives -7.
            return int.Parse(key);
        }
    }
}
