/*
 * Declares a service that captures a BeasDbContext through its primary constructor and implements
 * IMaintenanceObjectsRepository, with no members declared in its body.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.MaintenanceObject;
using BeasBusiness.Mappings.Extensions;
using BeasBusiness.Mappings.Sap.Resource.MaintenanceObject;
using BeasBusiness.Models.Maintenance.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Resources.MaintenanceObjects;

public class MaintenanceObjectsService(BeasDbContext beasContext) : IMaintenanceObjectsRepository
{
}
