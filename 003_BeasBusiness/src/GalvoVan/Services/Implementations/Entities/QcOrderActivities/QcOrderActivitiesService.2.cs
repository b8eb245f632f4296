/*
 * Implements IQcOrderActivitiesRepository over a BeasDbContext received through the constructor
 * and kept in a read-only field; the class declares no operations of its own.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcOrderActivities;
using BeasBusiness.Models.QcOrderActivities;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderActivities
{
    public class QcOrderActivitiesService : IQcOrderActivitiesRepository
    {
        private readonly BeasDbContext beasContext;

        public QcOrderActivitiesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
