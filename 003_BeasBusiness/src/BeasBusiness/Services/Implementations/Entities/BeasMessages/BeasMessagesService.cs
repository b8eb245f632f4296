using BeasBusiness.Data;
using BeasBusiness.Models.BeasEvent;
using BeasBusiness.Models.SapUser;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.BeasMessages
{
    /// <summary>
    /// Service voor het laden van (nog niet-verwerkte) berichten (BeasEvent) per gebruiker.
    /// Een bericht bestaat uit: Subject als titel, LongText als inhoud.
    /// </summary>
    public class BeasMessagesService : IBeasMessagesRepository
    {
        // Status-constanten voor BeasEvent.Status.
        private const int CLOSED_STATUS = 1;
        private const string OK_ACTION = "OK";

        private readonly BeasDbContext beasContext;

        // Constructor met dependency injection
        public BeasMessagesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Berichten voor een gebruiker die nog niet verwerkt zijn, het meest recent eerst.
        /// Toont enkel berichten die nog open staan (Status = 0) en voor deze gebruiker bedoeld zijn
        /// of aan niemand specifiek gericht zijn (ToUser = 0).
        /// </summary>
        public async Task<List<BeasMessageDto>> GetForUserAsync(string userCode)
        {
            // Trimmed so that padded codes still match UserCode. If no user matches, userId stays
            // 0 and only messages sent to everyone (ToUser = 0) are returned. A null userCode
            // throws here.
            string normalized = userCode.Trim();

            // Zoek het interne nummer (SAP-PrimaryKey) van deze gebruiker.
            int userId = await beasContext.SapUsers.AsNoTracking()
                .Where(u => u.UserCode == normalized)
                .Select(u => u.UserId)
                .FirstOrDefaultAsync();

            // Status = 0 (nog open)
            return await beasContext.BeasEvents.AsNoTracking()
                .Where(e => e.Status == 0 && (e.ToUser == 0 || e.ToUser == userId))
                .OrderByDescending(e => e.EventNumber)
                .Select(e => new BeasMessageDto
                {
                    EventNumber = e.EventNumber,
                    Subject = e.Subject,
                    LongText = e.LongText
                })
                .ToListAsync();
        }

        /// <summary>
        /// Markeert een bericht als verwerkt: Status 1 (Afgesloten), UserAction "OK",
        /// ChangedUser op de huidige gebruiker en ChangedTimestamp op de huidige tijd.
        /// </summary>
        public async Task<bool> MarkProcessedAsync(int eventNumber, string userCode,
            CancellationToken cancellationToken = default)
        {
            // FirstOrDefaultAsync maakt een track query
            // EF Core merkt na de await dat entity veranderd is en zal aan de hand deze query
            // de changes in de db doorvoeren
            BeasEventDB? entity = await beasContext
                .BeasEvents.FirstOrDefaultAsync(e => e.EventNumber == eventNumber, cancellationToken);

            // Geen event gevonden
            if (entity == null)
            {
                // False only when no event with this number exists.
                return false;
            }

            // Al afgesloten (dubbele actie) geen nieuwe update
            if (entity.Status == CLOSED_STATUS)
            {
                // A repeat call still reports success and keeps the first ChangedUser and
                // ChangedTimestamp.
                return true;
            }

            entity.Status = CLOSED_STATUS;
            entity.UserAction = OK_ACTION;
            // Trimmed the same way as in GetForUserAsync.
            entity.ChangedUser = userCode.Trim();
            // Local server time, not UTC.
            entity.ChangedTimestamp = DateTime.Now;

            // The entity was loaded with tracking, so these four fields are written in one save.
            // If it is cancelled before this point, the row stays open.
            await beasContext.SaveChangesAsync(cancellationToken);

            return true;
        }
    }
}
