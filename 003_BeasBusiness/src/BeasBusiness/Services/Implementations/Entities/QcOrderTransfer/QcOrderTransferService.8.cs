using BeasBusiness.Data.Context;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

public partial class QcOrderTransferService(BeasBusinessContext beasContext) : IQcOrderTransferRepository {

}
