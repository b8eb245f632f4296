using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder;
using BeasBusiness.Mappings.Entities.Security;
using BeasBusiness.Mappings.Entities.Tra;
using BeasBusiness.Models.Security.UserGroupUsers;
using BeasBusiness.Models.Security.UserSystemAccesses;
using BeasBusiness.Models.Security.UserSystemGroups;
using BeasBusiness.Models.Security.UserSystemGroupFeatures;
using BeasBusiness.Models.Tra;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.PurchaseOrderConsolidations;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrdersService : IWorkOrdersRepository { }
