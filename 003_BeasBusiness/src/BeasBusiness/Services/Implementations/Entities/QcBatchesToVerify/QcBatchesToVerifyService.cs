using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcBatchesToVerify;

/// <summary>
/// Holds only the context; it exposes no members of its own.
/// </summary>
public class QcBatchesToVerifyService : IQcBatchesToVerifyRepository
{
    private readonly BeasDbContext beasContext;

    public QcBatchesToVerifyService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
