/*
 * Builds three expression trees that project a maintenance history row into DTOs: one joins it
 * with an optional plan, one with a service call and its status, and one with an activity,
 * business partner and activity type. Because they are Expression values rather than delegates, a
 * LINQ query provider can translate them, or they can be compiled for use in memory. Each result
 * copies PlanId or DocEntry from the history row, so it can be tied back to that entry. Optional
 * joined rows are handled inside the expression with conditional checks, not with method calls.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Activity;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.ServiceCall;

namespace BeasBusiness.Mappings.Entities.Maintenance;

/// <summary>
/// Plan, status, partner and type are each checked against null with a conditional expression, so a
/// missing joined row gives null for PlanRemarks, StatusName, CardName or ActivityTypeName. In
/// ToActivityDto, Closed is true only when the activity's flag equals "Y" exactly. Any other value,
/// such as "N", gives false.
/// </summary>
internal static class MaintenanceHistoryMapper
{
    /// <summary>
    /// Expression to map MaintenanceHistoryDB and MaintenancePlanDB to MaintenanceHistoryDto
    /// </summary>
    public static readonly Expression<Func<MaintenanceHistoryDB, MaintenancePlanDB?, MaintenanceHistoryDto>> FromDbToDto =
        (db, plan) => new MaintenanceHistoryDto
        {
            MaintenanceNumber = db.MaintenanceNumber,
            HistoryCounter = db.HistoryCounter,
            PlanId = db.PlanId,
            PlanRemarks = plan != null ? plan.Remarks : null,
            DocEntry = db.DocEntry,
            Date = db.EventTimestamp,
            HistoryType = db.HistoryType,
            Remarks = db.Remarks,
            DocumentNumber = db.DocumentNumber
        };

    /// <summary>
    /// Expression to map MaintenanceHistoryDB, ServiceCallDB and status to MaintenanceServiceCallDto
    /// </summary>
    public static readonly Expression<Func<MaintenanceHistoryDB, ServiceCallDB?, ServiceCallStatusDB?, MaintenanceServiceCallDto>> 
        ToServiceCallDto = 
            (history, call, status) => new MaintenanceServiceCallDto
            {
                CallId = call.CallId,
                Subject = call.Subject,
                CustomerCode = call.CustomerCode,
                CustomerName = call.CustomerName,
                CreateDate = call.CreateDate,
                CloseDate = call.CloseDate,
                ContractDate = call.ContractDate,
                ResolutionDate = call.ResolutionDate,
                StatusName = status != null ? status.Name : null,
                ContractId = call.ContractId,
                PlanId = history.PlanId,
                DocEntry = history.DocEntry
            };

    /// <summary>
    /// Expression to map MaintenanceHistoryDB, ActivityDB, BusinessPartnerDB and ActivityTypeDB to MaintenanceActivityDto
    /// </summary>
    public static readonly Expression<Func<MaintenanceHistoryDB, ActivityDB, BusinessPartnerDB, ActivityTypeDB, MaintenanceActivityDto>> 
        ToActivityDto = 
            (history, activity, partner, type) => new MaintenanceActivityDto
            {
                ActivityCode = activity.ClgCode,
                CardCode = activity.CardCode,
                CardName = partner != null ? partner.CardName : null,
                ContactDate = activity.ContactDate,
                ContactTime = activity.ContactTime,
                Closed = activity.Closed == "Y",
                Details = activity.Details,
                Notes = activity.Notes,
                ActivityTypeName = type != null ? type.Name : null,
                Action = activity.Action,
                PlanId = history.PlanId,
                DocEntry = history.DocEntry
            };
}
