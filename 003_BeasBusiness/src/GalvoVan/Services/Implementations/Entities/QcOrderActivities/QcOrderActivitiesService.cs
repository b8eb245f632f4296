/*
 * Lists the activities recorded against one QC order, each joined in the same query with its
 * activity type name and business partner name. Each call builds one untracked query on the
 * injected context.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcOrder.QcOrderActivity;
using BeasBusiness.Models.QcOrder.QcOrderActivity;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderActivities;

public class QcOrderActivitiesService : IQcOrderActivitiesRepository
{
    private readonly BeasDbContext beasContext;

    public QcOrderActivitiesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// The SAP activities filed against one QC order: base type "QC" with the order's DocEntry
    /// as base key, newest first.
    /// </summary>
    public IQueryable<QcOrderActivityDto> Get(int docEntry) =>
        from activity in beasContext.Activities.AsNoTracking().AsExpandable()
        where activity.BeasBaseType == QcOrderBaseType && activity.BeasProjectUid == docEntry
        let type = beasContext.ActivityTypes.FirstOrDefault(t => t.Code == activity.ContactType)
        let partner = beasContext.BusinessPartners.FirstOrDefault(bp => bp.CardCode == activity.CardCode)
        orderby activity.ContactDate descending, activity.ClgCode descending
        select QcOrderActivityMapper.FromDbToDto.Invoke(activity,
            type == null ? "" : type.Name ?? "",
            partner == null ? "" : partner.CardName ?? "");

    /// <summary>
    /// Matched against BeasBaseType; a const, so the query carries it as a fixed value.
    /// </summary>
    private const string QcOrderBaseType = "QC";
}
