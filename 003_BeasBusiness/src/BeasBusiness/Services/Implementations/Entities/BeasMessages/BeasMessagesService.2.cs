/*
 * Reads open event messages for a user and closes single events. GetForUserAsync turns a user code
 * into a numeric user id, then lists events with status 0 that go either to everyone (ToUser 0) or
 * to that id, newest event number first. MarkProcessedAsync loads one tracked event and, unless it
 * is already closed, sets status, action, changing user and time, then saves.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.BeasEvent;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BeasMessages
{
    public class BeasMessagesService : IBeasMessagesRepository
    {
        /// <summary>
        /// Status value written when an event is processed; GetForUserAsync lists only status 0, so
        /// closed events drop out of it.
        /// </summary>
        private const int CLOSED_STATUS = 1;

        private const string OK_ACTION = "OK";

        private readonly BeasDbContext beasContext;
        public BeasMessagesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<List<BeasMessageDto>> GetForUserAsync(string userCode)
        {
            // Trimming lets " ABC " match the stored code "ABC"; a null userCode throws here.
            string normalized = userCode.Trim();

            // When no user matches, FirstOrDefaultAsync yields 0, so only events addressed to
            // everyone (ToUser 0) are returned.
            int userId = await beasContext.SapUsers
                .AsNoTracking()
                .Where(u => u.UserCode == normalized)
                .Select(u => u.UserId)
                .FirstOrDefaultAsync();
            return await beasContext.BeasEvents
                .AsNoTracking()
                .Where(e => e.Status == 0 && (e.ToUser == 0 || e.ToUser == userId))
                .OrderByDescending(e => e.EventNumber)
                .Select(e => new BeasMessageDto
                {
                    EventNumber = e.EventNumber,
                    Subject = e.Subject,
                    LongText = e.LongText,
                })
                .ToListAsync();
        }

        public async Task<bool> MarkProcessedAsync(int eventNumber, string userCode, CancellationToken cancellationToken = default)
        {
            BeasEventDB? entity = await beasContext.BeasEvents
                .FirstOrDefaultAsync(e => e.EventNumber == eventNumber, cancellationToken);
            if (entity is null)
                return false;

            // A null status counts as 0. An event that is already closed is left untouched and
            // nothing is saved, yet true is still returned.
            if ((entity.Status ?? 0) != CLOSED_STATUS)
            {
                entity.Status = CLOSED_STATUS;
                entity.UserAction = OK_ACTION;
                entity.ChangedUser = userCode.Trim();
                entity.ChangedTimestamp = DateTime.Now;
                await beasContext.SaveChangesAsync(cancellationToken);
            }

            return true;
        }
    }
}
