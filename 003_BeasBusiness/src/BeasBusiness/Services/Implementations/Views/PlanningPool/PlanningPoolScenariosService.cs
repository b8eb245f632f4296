using BeasBusiness.Data;
using BeasBusiness.Models.PlanningPoolScenario;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Others.Exceptions;
using System.Net;

namespace BeasBusiness.Services.Implementations.Views.PlanningPool
{
    /// <summary>
    /// Shared Planning Pool scenarios - a named copy of a user's Planning Pool queue (the document entries "on
    /// the wall" and their positions), kept in the database so it isn't tied to a single browser.
    /// A scenario keeps its own copy of the placements rather than sharing out the user's queue (saving one
    /// never changes what is currently on their wall).
    ///
    /// A scenario is Personal - only its owner ever sees it - or Shared - every user can see it and every user
    /// with the Share permission can edit its content. Only the owner can delete a scenario or change its name
    /// or who it is shared with.
    /// </summary>
    public class PlanningPoolScenariosService : IPlanningPoolScenariosRepository
    {
        // Who a scenario is shared with
        internal const string VisibilityShared = "Shared";
        internal const string VisibilityPersonal = "Personal";

        // The name a scenario is known by
        internal const int NameMaxLength = 100;

        // The values an include/exclude setting is stored as (the same "Y"/"N" convention used everywhere)
        private const string Yes = "Y";
        private const string No = "N";

        // The ordering rules a scenario can remember - "manual" is the drag-and-drop board, the rest are the
        // board's built-in sort buttons (by date, by priority)
        private static readonly string[] Rules = new[] { "manual", "priority", "start", "due" };
        private const string DefaultRule = "manual";

        private readonly BeasDbContext beasContext;

        public PlanningPoolScenariosService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// All the scenarios a user is allowed to see - their own (every visibility) plus everyone's Shared ones
        /// - ordered by name, each with its placements in board order and what the user may do with it.
        /// </summary>
        public async Task<IReadOnlyList<PlanningPoolScenarioDto>> ListAsync(
            string userCode,
            bool canShare,
            CancellationToken cancellationToken)
        {
            userCode = userCode.Trim();

            // A user's own scenarios are included whatever their visibility. Shared scenarios from
            // other users are included too.
            var scenarios = await beasContext.PlanningPoolScenarios
                .AsNoTracking()
                .Where(s => s.OwnerCode == userCode || s.Visibility == VisibilityShared)
                .ToListAsync(cancellationToken);

            var ids = scenarios.Select(s => s.Id).ToList();

            // Lines for all listed scenarios are loaded in one query rather than one query per
            // scenario.
            var lines = await beasContext.PlanningPoolScenarioLines
                .AsNoTracking()
                .Where(l => ids.Contains(l.ScenarioId))
                .ToListAsync(cancellationToken);

            // A lookup returns an empty sequence for a missing key, so a scenario with no
            // placements lists with an empty Lines collection.
            var linesByScenario = lines.ToLookup(l => l.ScenarioId);

            // Sorting happens after ToDto has trimmed the names, in memory and ignoring case.
            return scenarios
                .Select(s => ToDto(s, linesByScenario[s.Id], userCode, canShare))
                .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Adds a scenario for the user - nothing about the user's own queue changes (the client sends the queue
        /// as it is when "Save" is pressed).
        /// </summary>
        public async Task<PlanningPoolScenarioDto> CreateAsync(
            PlanningPoolScenarioWriteDto body,
            string userCode,
            bool canShare,
            CancellationToken cancellationToken)
        {
            userCode = userCode.Trim();

            // Only a user with the Share permission may publish a scenario to everyone - the client hides the
            // option, but this guards a hand-made request.
            var visibility = NormalizeVisibility(body.Visibility);
            if (visibility == VisibilityShared && !canShare)
                throw new RenrizaOperationException("You don't have permission to share planning scenarios.", (int)HttpStatusCode.Forbidden);

            var now = DateTime.UtcNow;

            var scenario = new PlanningPoolScenarioDB
            {
                Id = Guid.NewGuid().ToString(),
                Name = NormalizeName(body.Name),
                OwnerCode = userCode,
                Visibility = visibility,
                Rule = NormalizeRule(body.Rule),
                IncludeUnconfirmed = body.IncludeUnconfirmed == true ? Yes : No,
                CreatedTimestamp = now,
                ModifiedTimestamp = now
            };

            // A null Lines list saves a scenario with no placements.
            var lines = ToLines(scenario.Id, body.Lines ?? new List<PlanningPoolScenarioLineDto>());

            // The scenario and its lines are added together and written by one save.
            beasContext.PlanningPoolScenarios.Add(scenario);
            beasContext.PlanningPoolScenarioLines.AddRange(lines);

            await beasContext.SaveChangesAsync(cancellationToken);

            return ToDto(scenario, lines, userCode, canShare);
        }

        /// <summary>
        /// Renames a scenario, changes who it is shared with or replaces its placements. Anyone with the Share
        /// permission may edit a shared scenario; renaming it or changing who it is shared with stays the owner's.
        /// </summary>
        public async Task<PlanningPoolScenarioDto> UpdateAsync(
            string id,
            PlanningPoolScenarioWriteDto body,
            string userCode,
            bool canShare,
            CancellationToken cancellationToken)
        {
            id = id.Trim();
            userCode = userCode.Trim();

            var scenario = await beasContext.PlanningPoolScenarios.FirstOrDefaultAsync(s => s.Id == id, cancellationToken)
                           ?? throw new EntityNotFoundException("PLANNING_POOL_SCENARIO", id);

            // Stored codes are trimmed before comparing, because the incoming code is trimmed too.
            // The same comparison decides CanManage in ToDto.
            var isOwner = scenario.OwnerCode.Trim() == userCode;

            // The content check runs first, so a non-owner without access to this scenario gets
            // the general refusal rather than the owner-only one.
            if (!CanEditContent(scenario, userCode, canShare))
                throw new RenrizaOperationException("You can only change your own planning scenarios.", (int)HttpStatusCode.Forbidden);

            // Only the owner may rename it or change who it is shared with
            if (!isOwner && (body.Name != null || body.Visibility != null))
                throw new RenrizaOperationException("Only the owner can rename a planning scenario or change who it is shared with.", (int)HttpStatusCode.Forbidden);

            // The header is applied before the lines are touched, so a refused visibility change
            // throws before any placement is staged.
            ApplyHeader(scenario, body, canShare);

            var savedLines = await ReplaceLinesAsync(scenario.Id, body.Lines, cancellationToken);

            // The timestamp is set on every update, even one that changes nothing.
            scenario.ModifiedTimestamp = DateTime.UtcNow;

            // This single save commits the header changes and every placement add, overwrite and
            // removal together.
            await beasContext.SaveChangesAsync(cancellationToken);

            return ToDto(scenario, savedLines, userCode, canShare);
        }

        /// <summary>
        /// Deletes a scenario (its placements go with it), if it's the user's - a shared scenario can't be removed
        /// by anyone but its owner, and there's no "undo" - a deleted one is simply gone.
        /// </summary>
        public async Task DeleteAsync(string id, string userCode, CancellationToken cancellationToken)
        {
            id = id.Trim();
            userCode = userCode.Trim();

            var scenario = await beasContext.PlanningPoolScenarios.FirstOrDefaultAsync(s => s.Id == id, cancellationToken)
                           ?? throw new EntityNotFoundException("PLANNING_POOL_SCENARIO", id);

            // Only the owner may delete, even a shared scenario that others can edit.
            if (scenario.OwnerCode.Trim() != userCode)
                throw new RenrizaOperationException("You can only delete your own planning scenarios.", (int)HttpStatusCode.Forbidden);

            var lines = await beasContext.PlanningPoolScenarioLines
                .Where(l => l.ScenarioId == id)
                .ToListAsync(cancellationToken);

            // Placement rows are removed explicitly in the same save as the scenario, so none are
            // left pointing at a deleted id.
            beasContext.PlanningPoolScenarioLines.RemoveRange(lines);

            beasContext.PlanningPoolScenarios.Remove(scenario);

            await beasContext.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Puts a scenario's own details into the scenario.
        /// </summary>
        private static void ApplyHeader(PlanningPoolScenarioDB scenario, PlanningPoolScenarioWriteDto body, bool canShare)
        {
            if (body.Name != null)
                scenario.Name = NormalizeName(body.Name);

            if (body.Visibility != null)
            {
                // Only a user with the Share permission may publish it to everyone - the client hides the
                // option, but this guards a hand-made request.
                var visibility = NormalizeVisibility(body.Visibility);
                if (visibility == VisibilityShared && !canShare)
                    throw new RenrizaOperationException("You don't have permission to share planning scenarios.", (int)HttpStatusCode.Forbidden);

                scenario.Visibility = visibility;
            }

            if (body.Rule != null)
                scenario.Rule = NormalizeRule(body.Rule);

            // A null value leaves the stored flag unchanged. Only an explicit true or false
            // changes it.
            if (body.IncludeUnconfirmed.HasValue)
                scenario.IncludeUnconfirmed = body.IncludeUnconfirmed.Value ? Yes : No;
        }

        /// <summary>
        /// Makes the scenario's placements exactly the requested set (when one is sent through) - reusing the row
        /// with the same line number and writing the new placement onto it. The change is saved by the
        /// caller, so it happens all together or not at all.
        /// </summary>
        private async Task<List<PlanningPoolScenarioLineDB>> ReplaceLinesAsync(
            string scenarioId,
            List<PlanningPoolScenarioLineDto>? lines,
            CancellationToken cancellationToken)
        {
            // Rows are sorted in memory by line number, so when no placements are sent the caller
            // gets them back in board order.
            var stored = (await beasContext.PlanningPoolScenarioLines
                    .Where(l => l.ScenarioId == scenarioId)
                    .ToListAsync(cancellationToken))
                .OrderBy(l => l.LineNumber)
                .ToList();

            // No placements requested - the ones already there stay as they are
            if (lines == null)
                return stored;

            var replacement = ToLines(scenarioId, lines);

            var saved = new List<PlanningPoolScenarioLineDB>();

            // ToLines numbers the replacement 1..n with no gaps, so row k is written onto the
            // stored row with line number k if there is one. For example, 5 stored rows and 3
            // requested means rows 1-3 are overwritten and rows 4-5 are removed.
            for (int index = 0; index < replacement.Count; index++)
            {
                // A placement the scenario already had - written over in place
                var existing = stored.FirstOrDefault(l => l.LineNumber == replacement[index].LineNumber);

                if (existing == null)
                {
                    beasContext.PlanningPoolScenarioLines.Add(replacement[index]);
                    saved.Add(replacement[index]);
                }
                else
                {
                    existing.DocEntry = replacement[index].DocEntry;
                    existing.Position = replacement[index].Position;
                    existing.Pinned = replacement[index].Pinned;
                    saved.Add(existing);
                }
            }

            // Stored placements beyond the new count are removed
            beasContext.PlanningPoolScenarioLines.RemoveRange(
                stored.Where(l => l.LineNumber > replacement.Count));

            // The returned rows are in line-number order, matching what ToDto would produce after
            // a reload.
            return saved;
        }

        /// <summary>
        /// The placements as they are saved - pinned ones first, each its own row numbered from 1, with any
        /// document position repeated only once.
        /// </summary>
        internal static List<PlanningPoolScenarioLineDB> ToLines(string scenarioId, List<PlanningPoolScenarioLineDto> lines)
            => lines
                .OrderByDescending(l => l.Pinned)
                .DistinctBy(l => (l.DocEntry, l.Position))
                .Select((l, index) => new PlanningPoolScenarioLineDB
                {
                    ScenarioId = scenarioId,
                    LineNumber = index + 1,
                    DocEntry = l.DocEntry,
                    Position = l.Position,
                    Pinned = l.Pinned ? Yes : No
                })
                .ToList();

        private static PlanningPoolScenarioDto ToDto(PlanningPoolScenarioDB scenario, IEnumerable<PlanningPoolScenarioLineDB> lines, string userCode, bool canShare)
            => new PlanningPoolScenarioDto
            {
                Id = scenario.Id,
                Name = scenario.Name.Trim(),
                OwnerCode = scenario.OwnerCode.Trim(),
                Visibility = scenario.Visibility.Trim(),
                Rule = scenario.Rule.Trim(),
                IncludeUnconfirmed = scenario.IncludeUnconfirmed == Yes,
                Modified = scenario.ModifiedTimestamp,
                CanEdit = CanEditContent(scenario, userCode, canShare),
                CanManage = scenario.OwnerCode.Trim() == userCode,
                Lines = lines
                    .OrderBy(l => l.LineNumber)
                    .Select(l => new PlanningPoolScenarioLineDto
                    {
                        DocEntry = l.DocEntry,
                        Position = l.Position,
                        Pinned = l.Pinned == Yes
                    })
                    .ToList()
            };

        /// <summary>
        /// Changing a scenario's placements - the owner's own, or anyone's shared one they hold the Share
        /// permission for.
        /// </summary>
        private static bool CanEditContent(PlanningPoolScenarioDB scenario, string userCode, bool canShare)
            => scenario.OwnerCode.Trim() == userCode || (canShare && scenario.Visibility.Trim() == VisibilityShared);

        // ---------------- Normalizing the input

        /// <summary>
        /// Validates the typed name - it's how a scenario is told apart in the scenario list, so a blank one is
        /// refused - trimmed and capped to fit the column.
        /// </summary>
        internal static string NormalizeName(string? name)
        {
            var trimmed = (name ?? "").Trim();

            if (trimmed.Length == 0)
                throw new ValidationException("A scenario name is required.");

            // For example, a 120-character name keeps its first 100 characters. Trimming happens
            // before the length check, so surrounding spaces never count towards the limit.
            return trimmed.Length <= NameMaxLength ? trimmed : trimmed[..NameMaxLength];
        }

        /// <summary>
        /// The ordering rule a scenario remembers - anything else falls back to the drag-and-drop board, so an
        /// old client or a hand-made request can't store something the board doesn't know how to show.
        /// </summary>
        internal static string NormalizeRule(string? rule)
        {
            // Matching ignores case and surrounding spaces, so " Due " is stored as "due". Null,
            // blank or unknown values become "manual".
            var value = (rule ?? "").Trim().ToLowerInvariant();

            return Rules.Contains(value) ? value : DefaultRule;
        }

        /// <summary>
        /// Only "Shared" compared without case yields Shared. Null, blank or any other text gives
        /// Personal.
        /// </summary>
        private static string NormalizeVisibility(string? visibility)
            => string.Equals(visibility?.Trim(), VisibilityShared, StringComparison.OrdinalIgnoreCase)
                ? VisibilityShared
                : VisibilityPersonal;
    }
}
