/*
 * Keeps the BeasDbContext passed to its constructor for item warehouse data. No method reads or
 * writes through it here.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Implementations.Entities.Base;
using BeasBusiness.Services.ODataParser;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http.HttpResults;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemWarehouses
{
    public class ItemWarehousesService : IItemWarehousesRepository
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public ItemWarehousesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;

        }


    }
}
