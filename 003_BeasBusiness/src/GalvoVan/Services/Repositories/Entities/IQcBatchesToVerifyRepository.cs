/*
 * Exposes QC batches to verify only as a composable, read-only query.
 */
using BeasBusiness.Models.QcBatchToVerify;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IQcBatchesToVerifyRepository
{
    IQueryable<QcBatchToVerifyDto> Get();
}
