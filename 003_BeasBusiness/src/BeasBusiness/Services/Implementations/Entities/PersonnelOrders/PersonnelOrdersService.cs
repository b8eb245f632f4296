/*
 * Reads one person's production time bookings and returns them as DTOs. Get trims the id and
 * builds a no-tracking query that projects each booking with its type, operation, position and
 * work-order fields. It then executes that query, maps each row in memory with
 * PersonnelOrderMapper.ToDto and wraps the result as IQueryable. Any further LINQ on that result
 * therefore runs in memory, not in the database.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PersonnelOrders;
using BeasBusiness.Models.PersonnelOrders;
using BeasBusiness.Services.Repositories.Entities;
using System.Data;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.PersonnelOrders;

public partial class PersonnelOrdersService : IPersonnelOrdersRepository
{
    private readonly BeasDbContext beasContext;

    public PersonnelOrdersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public IQueryable<PersonnelOrderDto> Get(string persId)
    {
        // persId must not be null. The stored id is trimmed too, so padded ids match, and bookings
        // without a PersId are excluded. Closed flags are false when the related entity is missing
        // or its Closed is null, and related texts are null when it is missing.
        return BuildRowQuery(persId.Trim()).AsEnumerable().Select(PersonnelOrderMapper.ToDto).AsQueryable();
    }

    /// <summary>The time bookings of one person on work orders, with their operation, position and order.</summary>
    private IQueryable<PersonnelOrderRow> BuildRowQuery(string persId) =>
        beasContext.ProductionTimes.AsNoTracking()
            .Where(t => t.PersId != null && t.PersId.Trim() == persId)
            .Select(t => new PersonnelOrderRow
            {
                BuchNrId = t.BuchNrId,
                PersId = t.PersId,
                Typ = t.Typ,
                TypeName = t.TimeOperator != null ? t.TimeOperator.Name : null,
                BelnrId = t.BelnrId,
                BelposId = t.BelposId,
                PosId = t.PosId,
                PosText = t.Operation != null ? t.Operation.PositionText : null,
                AnfZeit = t.AnfZeit,
                EndZeit = t.EndZeit,
                Zeit = t.Zeit,
                MengeGutRm = t.MengeGutRm,
                MengeSchlechtRm = t.MengeSchlechtRm,
                RmMe = t.RmMe,
                OperationClosed = t.Operation != null && t.Operation.Closed == true,
                PositionClosed = t.Position != null && t.Position.Closed == true,
                HeaderClosed = t.WorkOrder != null && t.WorkOrder.Closed == true,
                Cancel = t.Cancel,
                Grund = t.Grund,
                Activity = t.Operation != null ? t.Operation.Description : null,
                AplatzId = t.APlatzId,
                KststId = t.KststId,
                Auftrag = t.Auftrag,
                Beldat = t.WorkOrder != null ? t.WorkOrder.OrderDate : null,
                KndId = t.WorkOrder != null ? t.WorkOrder.CustomerId : null,
                KndName = t.WorkOrder != null ? t.WorkOrder.CustomerName : null,
                ItemCode = t.Position != null ? t.Position.ItemCode : null,
                Project = t.Project
            });
}
