using BeasBusiness.Data;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

public partial class PrecalculationPositionsService(BeasContext beasContext) : IPrecalculationPositionsRepository
{

}
