/*
 * Implements the precalculation-structure repository contract over a database context that the
 * constructor receives and the instance keeps for its whole lifetime.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PrecalculationStructure;
using BeasBusiness.Models.PrecalculationStructure;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    /// <summary>
    /// Provides operations for managing precalculation items.
    /// </summary>
    public class PrecalculationStructuresService : IPrecalculationStructuresRepository
    {
        /// <summary>
        /// Set once in the constructor and never reassigned, so every operation of one instance
        /// shares this context and its change tracking.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public PrecalculationStructuresService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
