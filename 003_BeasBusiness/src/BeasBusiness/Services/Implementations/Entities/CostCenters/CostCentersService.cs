/*
 * Implements ICostCentersRepository with no members, taking a BeasDbContext through its
 * constructor.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.CostCenters;

public class CostCentersService(BeasDbContext beasContext) : ICostCentersRepository;
