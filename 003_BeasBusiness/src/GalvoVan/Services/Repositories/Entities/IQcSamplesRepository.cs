/*
 * Queries QC samples and releases one by charge, document and node key; the release returns a
 * nullable sample.
 */
using BeasBusiness.Models.QcSample;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IQcSamplesRepository
{
    IQueryable<QcSampleDto> Get();
    Task<QcSampleDto?> ReleaseAsync(string chargeId, int documentNumber, string nodeId, string currentUser);
}
